using System;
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
}
