using System;
using System.Windows;

namespace Tobii.Cx.HWConfigurationTool.Utils
{
    public static class ScreenUtils
    {
        /// <summary>
        /// Shrinks the window to the work area of the primary screen where it is larger, and moves
        /// it so that it lies wholly inside.
        /// </summary>
        public static void FitWindowToScreen(Window window)
        {
            var workArea = SystemParameters.WorkArea;

            if (window.ActualWidth > workArea.Width)
            {
                window.Width = workArea.Width;
            }
            if (window.ActualHeight > workArea.Height)
            {
                window.Height = workArea.Height;
            }

            var width = Math.Min(window.ActualWidth, workArea.Width);
            var height = Math.Min(window.ActualHeight, workArea.Height);
            window.Left = Math.Max(workArea.Left, Math.Min(window.Left, workArea.Right - width));
            window.Top = Math.Max(workArea.Top, Math.Min(window.Top, workArea.Bottom - height));
        }
    }
}
