/*
 * Modal notice showing the expiry date; renew sets DialogResult true and close sets it false,
 * which is what ShowDialog returns to the caller.
 */
using System.Windows;
using System.Windows.Input;

namespace DaltaDor.MvvM.Views.Logins
{
    /// <summary>
    /// 会员到期提示
    /// </summary>
    public partial class VIPExpiredWindow : Window
    {
        public VIPExpiredWindow(string expireDate)
        {
            InitializeComponent();
            // expireDate is inserted as given, without parsing or formatting.
            tbkMsg.Text = $"您的会员已于{expireDate}到期，续费后可继续畅享全部功能特权。";
        }

        private void btnRenew_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void BtnShutdown_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove's exception when the button is already up is ignored.
                DragMove();
            }
            catch { }
        }
    }
}
