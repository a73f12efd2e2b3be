/*
 * Offer window selling product productId at 48 minus the coupon. The constructor primes the view
 * model, the Loaded handler checks the first payment option, whose Checked handler places the
 * order and starts polling, and Closed stops the poll. On payment success, raised off the UI
 * thread, it logs in a guest buyer, marks the user as a member, refreshes the main window and
 * closes.
 */
using DaltaDor.MvvM.VM;
using DaltaDor.MvvM.Views.Logins;
using System;
using System.Windows;
using System.Windows.Input;

namespace DaltaDor.StaticForm
{
    /// <summary>
    /// 关闭时的限时特惠
    /// </summary>
    public partial class OpenVIPWindow2 : Window
    {
        /// <summary>
        /// 特惠价格
        /// </summary>
        private const double OfferPrice = 48;

        public event Action? ShutdownChange;

        public OpenVIPWindow2(bool isShutdown, double coupon, string productId)
        {
            InitializeComponent();
            btnExit.Visibility = isShutdown ? Visibility.Visible : Visibility.Collapsed;
            VM.Coupon = coupon;
            // int.Parse throws if productId is not an integer.
            VM.ProductId = int.Parse(productId);
            // Coupon is set before this call because the price entries copy it when built.
            VM.executePersonageChange("Loaded");
            // A coupon of 10 gives Amount 38 and ActualAmount 48.
            VM.QrCodePayment = new QrCodePaymentViewModel(VM.ProductId, OfferPrice - coupon, OfferPrice, coupon);
            // 选中微信即下单显示二维码
            this.Loaded += (s, e) => rabWxPay.IsChecked = true;
            this.Closed += (s, e) => VM.StopPolling();
            VM.PaymentSuccessChange += () =>
            {
                // The event comes from the polling task, so UI work is invoked on this window's
                // dispatcher.
                this.Dispatcher.Invoke(() =>
                {
                    // 游客付款后先登录以绑定会员，与 OpenVIPWindow 相同
                    if (AssemblyInfoHelpBase.UserConfig?.logintype == "4")
                    {
                        // Hidden so the login dialog stands alone; saving the paying id lets
                        // LoginWindow send it with each login poll to bind the membership.
                        this.Hide();
                        OpenVipGuidHelperBase.SetOpenVipGuidData(VM.OpenVipGuid);
                        SettingsDefaultHelpBase.OpenVipGuid = VM.OpenVipGuid;
                        var login = new LoginWindow();
                        try
                        {
                            login.Owner = MainWindow.Pub_Initialize;
                        }
                        catch { }
                        // Blocks until login ends; a successful LoginWindow.SignedIn replaces
                        // UserConfig and clears the guest id.
                        login.ShowDialog();
                    }
                    if (AssemblyInfoHelpBase.UserConfig != null)
                    {
                        // Set whether or not login succeeded, so the UI shows member status at
                        // once.
                        AssemblyInfoHelpBase.UserConfig.isreg = 1;
                    }
                    MainWindow.Pub_Initialize?.SetLoginUIViewItem();
                    this.Close();
                });
            };
        }

        private void RabWxPay_Checked(object sender, RoutedEventArgs e)
        {
            VM.PayMentModel = 0;
            // Each method switch goes through QRPayCode, which cancels the previous poll and
            // places a new order.
            VM.QRPayCode();
        }

        private void RabZfbPay_Checked(object sender, RoutedEventArgs e)
        {
            VM.PayMentModel = 1;
            VM.QRPayCode();
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // Only raises ShutdownChange; the window stays open unless a subscriber closes it.
            ShutdownChange?.Invoke();
        }

        private void BtnShutdown_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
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
