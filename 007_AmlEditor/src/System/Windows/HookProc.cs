namespace System.Windows;

/// <summary>
/// A Windows Hook procerdure
/// https://msdn.microsoft.com/en-us/library/windows/desktop/ms644974(v=vs.85).aspx
/// </summary>
/// <param name="nCode">The hook code passed to the current hook procedure. The next hook procedure uses this code to determine how to process the hook information.</param>
/// <param name="wParam">The wParam value passed to the current hook procedure. The meaning of this parameter depends on the type of hook associated with the current hook chain.</param>
/// <param name="lParam">The lParam value passed to the current hook procedure. The meaning of this parameter depends on the type of hook associated with the current hook chain.</param>
/// <returns>Type: LRESULT</returns>
internal delegate nint HookProc(int nCode, nint wParam, nint lParam);
