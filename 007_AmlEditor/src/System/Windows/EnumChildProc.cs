namespace System.Windows;

/// <summary>
/// The EnumChildProc function is an application-defined callback function that receives child window handles. The WS_EX_CONTROLPARENT extended style is used to iterate the child windows. An application uses this function with the EnumChildWindows function.
/// https://msdn.microsoft.com/en-us/library/windows/desktop/ms633494(v=vs.85).aspx
/// </summary>
/// <param name="hWnd">A handle to a child window of the parent window specified in EnumChildWindows.</param>
/// <param name="lParam">LParam</param>
/// <returns>To continue enumeration, the callback function must return TRUE; to stop enumeration, it must return FALSE.</returns>
internal delegate bool EnumChildProc(nint hWnd, nint lParam);
