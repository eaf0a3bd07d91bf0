using System.Runtime.InteropServices;

namespace Aml.Editor.Util
{
    /// <summary>
    /// Windows functions that the editor calls directly.
    /// </summary>
    internal static class UnsafeNativeMethods
    {
        /// <summary>
        /// Closes the clipboard if this thread holds it open.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool CloseClipboard();
    }
}
