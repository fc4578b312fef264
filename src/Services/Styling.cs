/*
 * Positions windows: the first one goes in the bottom-right corner of the work area, and each
 * later one takes the top-left position of the window it replaces, so switching keeps the view in
 * place.
 */
using System.Windows;

namespace ConConnect.Services
{
    public static class Styling
    {
        public static void SetStartPosition(Window newWindow, Window previousWindow)
        {
            if(previousWindow == null)
            {
                SetInitialPosition(newWindow);
                return;
            }
            SetCurrentWindowPosition(newWindow, previousWindow);
        }

        private static void SetCurrentWindowPosition(Window newWindow, Window previousWindow)
        {
            newWindow.Left = previousWindow.Left;
            newWindow.Top = previousWindow.Top;
        }

        private static void SetInitialPosition(Window window)
        {
            Rect screenDimensions = SystemParameters.WorkArea;
            // Relies on Width and Height being set to numbers; an unset WPF size is NaN.
            window.Left = screenDimensions.Right - window.Width;
            window.Top = screenDimensions.Bottom - window.Height;
        }
    }
}
