/*
 * Runs the VIP purchase dialog. The selected price item drives the QR payment model, the accent
 * brushes and the coupon display, and the chosen payment channel regenerates the QR code through
 * the view model. A payment-success event from the view model either closes the dialog directly or
 * first runs a login dialog, then refreshes the main window's login UI and clears its mask layer.
 * Closing the dialog without success, a stored guid or a registered user opens the follow-up
 * OpenVIPWindow2.
 */
using Newtonsoft.Json;
using DaltaDor.MvvM.VM;
using DaltaDor.MvvM.Views.Logins;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DaltaDor.StaticForm
{
    /// <summary>
    /// OpenVIPWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OpenVIPWindow : Window
    {
        /// <summary>
        /// 刷新倒计时（秒）
        /// </summary>
        private int RefreshCountdown = 180;

        /// <summary>
        /// 开通VIP窗口
        /// </summary>
        public OpenVIPWindow(double coupon = 0.0)
        {
            // Named XAML controls and VM are only usable after InitializeComponent, so it must run
            // before anything below.
            InitializeComponent();
            try
            {
                // Any exception from assigning the owner is swallowed, so the window still opens,
                // just without an owner.
                this.Owner = MainWindow.Pub_Initialize;
            }
            catch { }
            VM.Coupon = coupon;
            VM.executePersonageChange("Loaded");
            this.Loaded += OpenVIPWindow_Loaded;
            this.Closed += OpenVIPWindow_Closed;
            // The WeChat radio is checked before its Checked handler is attached, so this initial
            // selection does not call QRPayCode.
            rabWxPay.IsChecked = true;
            rabWxPay.Checked += RabWxPay_Checked;
            rabZfbPay.Checked += RabZfbPay_Checked;
            VM.PaymentSuccessChange += () =>
            {
                // The handler is marshalled onto this window's dispatcher because it closes the
                // window and updates controls.
                this.Dispatcher.Invoke(() =>
                {
                    // With logintype "4", the OpenVipGuid is saved through the helper and the
                    // settings before the modal login runs. The rest of the handler continues only
                    // after that dialog closes.
                    if (AssemblyInfoHelpBase.UserConfig?.logintype == "4")
                    {
                        this.Hide();
                        OpenVipGuidHelperBase.SetOpenVipGuidData(VM.OpenVipGuid);
                        SettingsDefaultHelpBase.OpenVipGuid = VM.OpenVipGuid;
                        var login = new MvvM.Views.Logins.LoginWindow();
                        try
                        {
                            login.Owner = MainWindow.Pub_Initialize;
                        }
                        catch
                        {
                        }
                        login.ShowDialog();
                    }
                    // isreg is set before Close, so OpenVIPWindow_Closed sees a registered user
                    // and does not open OpenVIPWindow2.
                    AssemblyInfoHelpBase.UserConfig.isreg = 1;
                    MainWindow.Pub_Initialize.SetLoginUIViewItem();    
                    this.Close();
                    MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                });
            };

            VM.SelectVipPriceItemChange += () =>
            {
                GetSelectVipPriceItem();
            };
        }
        /// <summary>
        /// 显示选择那个会员类型
        /// </summary>
        public void GetSelectVipPriceItem()
        {
            // The whole refresh runs through the application dispatcher, so it can be reached from
            // the view model's event as well as from Loaded.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (VM.SelectVipPriceItem == null)
                {
                    return;
                }
                vipIcon.Fill = VM.SelectVipPriceItem.SelectBrush;
                vipIcon.Stroke = VM.SelectVipPriceItem.SelectBrush;
                itemsControl.Foreground = VM.SelectVipPriceItem.SelectBrush;
                tbkTitle.Foreground = VM.SelectVipPriceItem.SelectBrush;
                tbkScanCodeMsg.Text = VM.SelectVipPriceItem.ScanCodeMsg;
                BubbleBoxPath.Fill = VM.SelectVipPriceItem.SelectBrush;
                // Only items with Ids 5005 or 5010 use FontSecondary2Brush for the scan message;
                // every other item uses BackgroundBrush.
                if (VM.SelectVipPriceItem.Ids == 5005 || VM.SelectVipPriceItem.Ids == 5010)
                {
                    pathScanCodeMsg.Fill = Application.Current.FindResource("FontSecondary2Brush") as Brush;
                    tbkScanCodeMsg.Foreground = Application.Current.FindResource("FontSecondary2Brush") as Brush;
                }
                else
                {
                    pathScanCodeMsg.Fill = Application.Current.FindResource("BackgroundBrush") as Brush;
                    tbkScanCodeMsg.Foreground = Application.Current.FindResource("BackgroundBrush") as Brush;
                }
                // The payable amount is the actual amount minus the coupon; for example,
                // ActualAmount 100 with CouponAmout 20 gives 80.
                VM.QrCodePayment = new QrCodePaymentViewModel(VM.SelectVipPriceItem.Ids, VM.SelectVipPriceItem.ActualAmount - VM.SelectVipPriceItem.CouponAmout, VM.SelectVipPriceItem.ActualAmount, VM.SelectVipPriceItem.CouponAmout);
                if (VM.SelectVipPriceItem?.Ids == 5010)
                {
                    VM.SetItemsContro5010Add();
                }
                else if (VM.SelectVipPriceItem?.Ids == 5005)
                {
                    VM.SetItemsContro5005Add();
                }
                else
                {
                    VM.SetItemsControAdd();
                }
                // A positive coupon amount shows gridCoupon and hides tbkCoupon; zero or a
                // negative amount does the opposite.
                if (VM.QrCodePayment.CouponAmout > 0)
                {
                    tbkCoupon.Visibility = Visibility.Collapsed;
                    gridCoupon.Visibility = Visibility.Visible;
                }
                else
                {
                    tbkCoupon.Visibility = Visibility.Visible;
                    gridCoupon.Visibility = Visibility.Collapsed;
                }
            });
        }
        private void RabZfbPay_Checked(object sender, RoutedEventArgs e)
        {
            // PayMentModel 1 selects Alipay and 0 selects WeChat, and the QR code is rebuilt
            // immediately for the new channel.
            VM.PayMentModel = 1;
            VM.QRPayCode();
        }

        private void RabWxPay_Checked(object sender, RoutedEventArgs e)
        {
            VM.PayMentModel = 0;
            VM.QRPayCode();
        }
        /// <summary>
        /// 关闭
        /// </summary>
        private void OpenVIPWindow_Closed(object sender, EventArgs e)
        {
            // Polling is stopped and the DataContext is cleared first, so the view model stops
            // driving this closed window.
            VM?.StopPolling();
            this.DataContext = null;
            // OpenVIPWindow2 opens only when three things hold: no OpenVipGuid is stored, the user
            // is missing or unregistered, and the payment did not succeed. In that case the mask
            // stays until OpenVIPWindow2 closes.
            if (string.IsNullOrWhiteSpace(SettingsDefaultHelpBase.OpenVipGuid))
            {
                if (AssemblyInfoHelpBase.UserConfig == null || AssemblyInfoHelpBase.UserConfig?.isreg != 1)
                {
                    // If an unregistered user's payment succeeded, nothing here clears the mask
                    // layer.
                    if (VM.IsPaymentSuccess == false)
                    {
                        OpenVIPWindow2 open = new OpenVIPWindow2(false, 0.0, "5004");
                        try
                        {
                            open.Owner = MainWindow.Pub_Initialize;
                        }
                        catch
                        {
                        }
                        open.Closed += (object s, EventArgs ee) =>
                        {
                            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                        };
                        open.Show();
                        open.Activate();
                    }

                }
                else
                {
                    MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                }
            }
            else
            {
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
            }
        }
        /// <summary>
        /// 加载完成
        /// </summary>
        private void OpenVIPWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The window is centred before the default selection, then the price-item visuals are
            // refreshed.
            Win32_WindowHandle.CenterWindowToTarget(this, 0);
            rad3.IsChecked = true;
            GetSelectVipPriceItem();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is not actually down, so the exception is
                // swallowed.
                this.DragMove();
            }
            catch { }
        }
        /// <summary>
        /// 选择VIp会员类型
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            var radioButton = sender as RadioButton;
            if (radioButton != null)
            {
                // The RadioButton's DataContext is its price item; its Ids become the ProductId
                // before the QR code is regenerated.
                var vip = radioButton.DataContext as VipPriceViewModel;
                VM.ProductId = vip.Ids;
                VM.SelectVipPriceItem = vip;
                VM.QRPayCode();
            }
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Window_PreviewMouseDown tunnels first and closes the popups, so this handler reopens
            // MyPopup afterward.
            MyPopup.IsOpen = true;

        }

        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // This runs on every mouse press anywhere in the window, closing whichever of the two
            // popups is open.
            if (MyPopup.IsOpen)
            {
                MyPopup.IsOpen = false;
            }
            if (MyPopupInvoice.IsOpen)
            {
                MyPopupInvoice.IsOpen = false;
            }
        }

        private void tbkAI_MouseEnter(object sender, MouseEventArgs e)
        {
            MyPopup.IsOpen = true;
        }

        private void tbkAI_MouseLeave(object sender, MouseEventArgs e)
        {
            MyPopup.IsOpen = false;
        }

        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var termsOfService = new TermsOfServiceWindow();
            try
            {
                // The terms window is modal and owned by this dialog, so it stays above it.
                termsOfService.Owner = this;
            }
            catch
            {
            }
            termsOfService.ShowDialog();
        }

        private void BtnShutdown_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void TbkRefresh_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // If the server check returns true, the dialog closes; otherwise the refresh text is
            // disabled for a countdown.
            if (AssemblyInfoHelpBase.GetUserVIPAndSetUserData())
            {
                this.Close();
            }
            else
            {
                RefreshCountdown = 180;

                TbkRefresh.IsEnabled = false;
                Task.Factory.StartNew(() =>
                {
                    // Pre-decrement means that, starting from 180, the text shows 179 down to 1,
                    // once per second; the loop ends at 0 after about 179 seconds.
                    while (--RefreshCountdown > 0)
                    {
                        TbkRefresh.Dispatcher.Invoke(new Action(() =>
                        {
                            TbkRefresh.Text = $"{RefreshCountdown}秒后重新刷新";
                        }));
                        System.Threading.Thread.Sleep(1000);
                    }
                    // After the countdown ends, the text is re-enabled and reset on the UI thread.
                    TbkRefresh.Dispatcher.Invoke(new Action(() =>
                    {
                        TbkRefresh.IsEnabled = true;
                        TbkRefresh.Text = "点击刷新";
                    }));
                });
            }
        }
    }
}
