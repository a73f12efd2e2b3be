using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace DaltaDor
{
    public static class Win32_WindowHandle
    {
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// 还原、显示并置前窗口
        /// </summary>
        public static void ShowWindow(Window window)
        {
            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }
            window.Show();
            window.Activate();
            // Toggling Topmost brings the window above others even when Activate is refused.
            window.Topmost = true;
            window.Topmost = false;
            SetForegroundWindow(new WindowInteropHelper(window).Handle);
        }

        /// <summary>
        /// 居中到所有者窗口（没有则主窗口），offsetY 为垂直偏移
        /// </summary>
        public static void CenterWindowToTarget(Window window, int offsetY)
        {
            Window? target = window.Owner ?? Application.Current?.MainWindow;
            if (target == null || target == window || !target.IsVisible || target.WindowState == WindowState.Minimized)
            {
                return;
            }
            // A maximised window reports its restore position in Left/Top, so the work area is used.
            Rect area = target.WindowState == WindowState.Maximized
                ? SystemParameters.WorkArea
                : new Rect(target.Left, target.Top, target.ActualWidth, target.ActualHeight);
            window.Left = area.Left + (area.Width - window.ActualWidth) / 2;
            window.Top = area.Top + (area.Height - window.ActualHeight) / 2 + offsetY;
        }
    }
}
