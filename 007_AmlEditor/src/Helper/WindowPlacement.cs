using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Xml.Serialization;
using Aml.Editor.ViewModels;

namespace Aml.Editor.Helper
{
    // WINDOWPLACEMENT stores the position, size, and state of a window
    [Serializable]
    public struct WINDOWPLACEMENT
    {
        /// <summary>
        /// Field order and int widths follow the Win32 WINDOWPLACEMENT layout. Reordering them
        /// changes the marshalled shape.
        /// </summary>
        public int length;
        public int flags;
        public int showCmd;
        public POINT minPosition;
        public POINT maxPosition;
        public RECT normalPosition;
    }

    // RECT structure required by WINDOWPLACEMENT structure
    [Serializable]
    public struct RECT
    {
        /// <summary>
        /// Holds edges, not a size. For example, Left 100 and Right 900 give a width of 800.
        /// </summary>
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public RECT(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }

    // POINT structure required by WINDOWPLACEMENT structure
    [Serializable]
    public struct POINT
    {
        public int X;
        public int Y;

        public POINT(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// Keeps the position, size and state of a window as XML text, so that a window opens where
    /// it was closed. A minimized window comes back in its normal state.
    /// </summary>
    public class WindowPlacement
    {
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;

        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(WINDOWPLACEMENT));

        [DllImport("user32.dll")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        /// <summary>
        /// Places the window as the text from <see cref="GetPlacement"/> says; an empty or
        /// unreadable text leaves the window where it is.
        /// </summary>
        public void SetPlacement(Window window, string placementXml)
        {
            if (string.IsNullOrEmpty(placementXml))
            {
                return;
            }

            WINDOWPLACEMENT placement;
            try
            {
                using var reader = new StringReader(placementXml);
                placement = (WINDOWPLACEMENT)Serializer.Deserialize(reader);
            }
            catch (InvalidOperationException)
            {
                return;
            }

            placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
            placement.flags = 0;
            placement.showCmd = placement.showCmd == SW_SHOWMINIMIZED ? SW_SHOWNORMAL : placement.showCmd;
            SetWindowPlacement(new WindowInteropHelper(window).Handle, ref placement);
        }

        public string GetPlacement(Window window)
        {
            var placement = new WINDOWPLACEMENT { length = Marshal.SizeOf(typeof(WINDOWPLACEMENT)) };
            GetWindowPlacement(new WindowInteropHelper(window).Handle, ref placement);
            using var writer = new StringWriter();
            Serializer.Serialize(writer, placement);
            return writer.ToString();
        }
    }
}
