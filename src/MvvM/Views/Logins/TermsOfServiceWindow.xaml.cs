/*
 * Terms window that closes on its close button and can be dragged by its border.
 */
using System.Windows;
using System.Windows.Input;

namespace DaltaDor.MvvM.Views.Logins
{
    /// <summary>
    /// 会员服务协议
    /// </summary>
    public partial class TermsOfServiceWindow : Window
    {
        public TermsOfServiceWindow()
        {
            InitializeComponent();
        }

        private void BtnShutdown_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The ignored exception covers DragMove when the left button is not pressed.
                DragMove();
            }
            catch { }
        }
    }
}
