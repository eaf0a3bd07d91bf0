using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using forms = System.Windows.Forms;
using Point = System.Windows.Point;

namespace Aml.Editor.Views.Dialogs
{
    public static class ScreenOperations
    {
        /// <summary>
        /// Transforms a point in devices dependent pixels to WPF pixels
        /// </summary>
        private static Point RealPixelsToWpf(Visual w, Point p)
        {
            PresentationSource source = PresentationSource.FromVisual(w);

            if (source?.CompositionTarget is null)
            {
                return p;
            }

            Matrix m = source.CompositionTarget.TransformFromDevice;

            return m.Transform(p);
        }

        //Gets the screen where the window is displayed on
        private static forms.Screen GetScreen(Window window)
        {
            return forms.Screen.FromHandle(new WindowInteropHelper(window).Handle);
        }

        //Will place the targetWindow window's bottom left corner
        //at sourceWindow's screen bottom left corner.
        private static void SetPositionBottomLeftCorner(Window sourceWindow, Window targetWindow)
        {
            Rectangle bounds = GetScreen(sourceWindow).WorkingArea;
            Point destLowerLeft = RealPixelsToWpf(sourceWindow, new Point(bounds.Left, bounds.Bottom));

            targetWindow.Left = destLowerLeft.X;
            // ActualHeight is 0 until the target window is laid out, so call this after it is
            // shown.
            targetWindow.Top = destLowerLeft.Y - targetWindow.ActualHeight;
        }

        /// <summary>
        /// Determins whether the wpf window is showing on any physical screen.
        /// </summary>
        /// <param name="window">Wpf window which position should be checked.</param>
        /// <param name="windowSizeX">size in along X of wpf window which position should be checked.</param>
        /// <param name="windowSizeY">size in along Y of wpf window which position should be checked.</param>
        /// <param name="autoAdjustWindow">if true then auto adjust window position to be within the current screen if window is outside of the current screen </param>
        /// <returns>True if the Wpf window is inside any physical screen</returns>
        public static bool IsWindowOnAnyScreen(Window window, double windowSizeX, double windowSizeY, bool autoAdjustWindow)
        {
            // Bounds come from the screen holding most of the window, converted from that screen's
            // own pixels to WPF units so they match Left and Top.
            forms.Screen activeScreen = forms.Screen.FromHandle(new WindowInteropHelper(window).Handle);
            Rectangle bounds = activeScreen.WorkingArea;
            Rect workingArea = new Rect(RealPixelsToWpf(window, new Point(bounds.Left, bounds.Top)), RealPixelsToWpf(window, new Point(bounds.Right, bounds.Bottom)));

            bool isLeftOnScreen = false;
            bool isTopOnScreen = false;
            bool isBottomOnScreen = false;
            bool isRigthOnScreen = false;


            if (window.Left >= workingArea.Left)
            {
                isLeftOnScreen = true;
            }

            if (window.Top >= workingArea.Top)
            {
                isTopOnScreen = true;
            }

            if (window.Top + windowSizeY <= workingArea.Bottom)
            {
                isBottomOnScreen = true;
            }

            if (window.Left + windowSizeX <= workingArea.Right)
            {
                isRigthOnScreen = true;
            }

            if (isLeftOnScreen && isTopOnScreen && isBottomOnScreen && isRigthOnScreen)
            {
                return true;
            }
            else if (autoAdjustWindow)
            {
                if (!isLeftOnScreen)
                {
                    // move to within the screen by the amount we are off
                    window.Left -= window.Left - workingArea.Left;
                }

                if (!isTopOnScreen)
                {
                    window.Top -= window.Top - workingArea.Top;
                }

                if (!isBottomOnScreen)
                {
                    // Moves up by the amount the bottom sticks out past the working area.
                    window.Top -= (window.Top + windowSizeY) - workingArea.Bottom;

                    // if the window is taller than the working area, keep its top on the screen.
                    if (window.Top < workingArea.Top)
                    {
                        // don't exactly cling to the top. move it down just a bit.
                        window.Top = workingArea.Top + 10;
                    }
                }

                if (!isRigthOnScreen)
                {
                    window.Left -= (window.Left + windowSizeX) - workingArea.Right;
                }
            }

            // Still false after adjusting, so callers see that the window was off screen.
            return false;
        }
    }
}
