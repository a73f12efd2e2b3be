/*
 * Notice window with two buttons: one only closes it, the other closes it and then raises
 * OnNewLogChange.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace DaltaDor.MvvM.Views.Logins
{
    /// <summary>
    /// 账号在其他设备登录的提示
    /// </summary>
    public partial class OutLoginWindow : Window
    {
        public OutLoginWindow()
        {
            InitializeComponent();
        }

        public event Action? OnNewLogChange;

        private void btnNewLogin_Click(object sender, RoutedEventArgs e)
        {
            // Closing first means subscribers run after this window is gone.
            this.Close();
            OnNewLogChange?.Invoke();
        }

        private void BtnShutdown_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws if the left button has been released; the exception is ignored.
                DragMove();
            }
            catch { }
        }
    }
}
