/*
 * Dialog for QR code login. Loading starts GetTicket, which fetches a ticket on a background task,
 * shows its QR code on the UI thread and polls the login state every two seconds; closing cancels
 * the shared token, ending the poll. SignedIn stores and saves the returned config, clears a bound
 * guest id and closes the dialog with DialogResult true.
 */
using DaltaDor.MvvM.Models;
using DaltaDor.MvvM.VM;
using Newtonsoft.Json;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace DaltaDor.MvvM.Views.Logins
{
    /// <summary>
    /// 扫码登录
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// One token for the window's whole life, shared by every GetTicket poll.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        public LoginWindow()
        {
            InitializeComponent();
            this.Loaded += (s, e) => GetTicket();
            this.Closed += (s, e) => _cts.Cancel();
        }

        /// <summary>
        /// 获取登录二维码并轮询登录状态
        /// </summary>
        private void GetTicket()
        {
            tbkMsg.Text = "正在获取登录二维码...";
            btnRetry.Visibility = Visibility.Collapsed;
            // 游客已开通的会员在登录时绑定到账号
            string? guid = string.IsNullOrWhiteSpace(SettingsDefaultHelpBase.OpenVipGuid) ? null : SettingsDefaultHelpBase.OpenVipGuid;
            Task.Run(() =>
            {
                LoginTicketModel? ticket = HttpHelper.GetLoginTicket();
                var image = QrCodePaymentViewModel.CreateQrCodeImage(ticket?.qrcode);
                // Invoke waits for the UI update; on failure the retry button is shown and no poll
                // starts.
                Dispatcher.Invoke(() =>
                {
                    imgQrCode.Source = image;
                    tbkMsg.Text = image == null ? "获取登录二维码失败，请重试" : "请使用微信扫描二维码登录";
                    btnRetry.Visibility = image == null ? Visibility.Visible : Visibility.Collapsed;
                });
                if (image == null || string.IsNullOrWhiteSpace(ticket?.ticket))
                {
                    return;
                }
                // The wait returns true once the window closes, ending the loop; otherwise the
                // state is checked every 2000 ms.
                while (!_cts.Token.WaitHandle.WaitOne(2000))
                {
                    UserConfingModel? config = HttpHelper.GetLoginState(ticket!.ticket!, guid);
                    if (config != null && !string.IsNullOrWhiteSpace(config.openid))
                    {
                        Dispatcher.Invoke(() => SignedIn(config, guid));
                        return;
                    }
                }
            });
        }

        private void SignedIn(UserConfingModel config, string? guid)
        {
            // A poll that finishes after the window closed is ignored, so nothing is stored and
            // DialogResult is not set on a closed window.
            if (_cts.IsCancellationRequested)
            {
                return;
            }
            AssemblyInfoHelpBase.UserConfig = config;
            SettingsDefaultHelpBase.IsLogin = true;
            //保存登录信息
            UserConfigHelperBase.SetUserData(EncryptionHelperBase.Encrypt(JsonConvert.SerializeObject(config)));
            //游客会员已绑定到账号，清除游客id
            if (guid != null)
            {
                OpenVipGuidHelperBase.SetOpenVipGuidData("");
                SettingsDefaultHelpBase.OpenVipGuid = "";
            }
            // Setting DialogResult closes the dialog, and ShowDialog returns true to the caller.
            this.DialogResult = true;
        }

        private void btnRetry_Click(object sender, RoutedEventArgs e)
        {
            // Retry is only visible after a failed fetch, when the previous task has already
            // returned.
            GetTicket();
        }

        private void BtnShutdown_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer pressed; that case is ignored.
                DragMove();
            }
            catch { }
        }
    }
}
