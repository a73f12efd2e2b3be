/*
 * View model for buying membership with a payment QR code. executePersonageChange("Loaded")
 * chooses the paying id and fills the price list using the current Coupon; the SetItems methods
 * fill the perk list. QRPayCode cancels any earlier poll, creates an order on a background task,
 * posts the QR image to the UI thread and polls every two seconds until paid or stopped.
 * PaymentSucceeded runs once, saves guest or account membership, and raises PaymentSuccessChange
 * on the polling thread, so handlers marshal to the UI themselves.
 */
using Component;
using DaltaDor.MvvM.Models;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace DaltaDor.MvvM.VM
{
    /// <summary>
    /// 开通会员
    /// </summary>
    public class OpenVIPVM : ObservableObject
    {
        /// <summary>
        /// Source of the current poll; replaced on each QRPayCode and cancelled by StopPolling.
        /// </summary>
        private CancellationTokenSource? _polling;
        /// <summary>
        /// 0 until paid, then 1; changed with Interlocked so two polls cannot both report success.
        /// </summary>
        private int _paid;

        public ObservableCollection<VipPriceViewModel> VipPriceList { get; } = new ObservableCollection<VipPriceViewModel>();

        /// <summary>
        /// 当前套餐的会员特权
        /// </summary>
        public ObservableCollection<string> ItemsContro { get; } = new ObservableCollection<string>();

        /// <summary>
        /// 优惠金额
        /// </summary>
        public double Coupon { get; set; }

        public int ProductId { get; set; }

        /// <summary>
        /// 0 微信 1 支付宝
        /// </summary>
        public int PayMentModel { get; set; }

        /// <summary>
        /// 付款开通会员的id（未登录时为本机游客id）
        /// </summary>
        public string OpenVipGuid { get; private set; } = string.Empty;

        /// <summary>
        /// Once true it stays true, and QRPayCode then does nothing.
        /// </summary>
        public bool IsPaymentSuccess => _paid == 1;

        public event Action? SelectVipPriceItemChange;
        public event Action? PaymentSuccessChange;

        private VipPriceViewModel? _selectVipPriceItem;
        public VipPriceViewModel? SelectVipPriceItem
        {
            get => _selectVipPriceItem;
            set
            {
                if (SetProperty(ref _selectVipPriceItem, value))
                {
                    SelectVipPriceItemChange?.Invoke();
                }
            }
        }

        private QrCodePaymentViewModel? _qrCodePayment;
        public QrCodePaymentViewModel? QrCodePayment
        {
            get => _qrCodePayment;
            set => SetProperty(ref _qrCodePayment, value);
        }

        public void executePersonageChange(string parameter)
        {
            // Any other parameter leaves the id and the lists unchanged.
            if (parameter != "Loaded")
            {
                return;
            }
            var openid = AssemblyInfoHelpBase.UserConfig?.openid;
            // A logged-in account pays for itself; otherwise the guest id is used, and
            // PaymentSucceeded compares against it to recognise a guest payment.
            OpenVipGuid = string.IsNullOrWhiteSpace(openid) ? AssemblyInfoHelpBase.GlobaOpenVipGuid : openid!;
            var normal = new SolidColorBrush(Color.FromRgb(0x3A, 0x7A, 0xFE));
            VipPriceList.Clear();
            VipPriceList.Add(NewPrice(5001, "月度会员", 15, normal));
            VipPriceList.Add(NewPrice(5002, "季度会员", 30, normal));
            VipPriceList.Add(NewPrice(5003, "年度会员", 68, normal));
            VipPriceList.Add(NewPrice(5005, "永久会员", 128, new SolidColorBrush(Color.FromRgb(0xE2, 0xA2, 0x4A))));
            VipPriceList.Add(NewPrice(5010, "永久会员+AI", 168, new SolidColorBrush(Color.FromRgb(0xF0, 0xC0, 0x60))));
        }

        /// <summary>
        /// Coupon is read when the entry is built, so it must be set before executePersonageChange;
        /// amount 68 with Coupon 20 gives a message ending 扫码支付48元 and CouponAmout 20.
        /// </summary>
        private VipPriceViewModel NewPrice(int ids, string name, double amount, Brush brush)
        {
            return new VipPriceViewModel()
            {
                Ids = ids,
                ActualAmount = amount,
                CouponAmout = Coupon,
                ScanCodeMsg = $"{name} 扫码支付{amount - Coupon}元",
                SelectBrush = brush
            };
        }

        public void SetItemsControAdd()
        {
            SetItems();
        }

        public void SetItemsContro5005Add()
        {
            SetItems("永久有效，一次开通终身使用");
        }

        public void SetItemsContro5010Add()
        {
            SetItems("永久有效，一次开通终身使用", "AI功能永久使用");
        }

        /// <summary>
        /// Each call clears the list and rebuilds it from four base perks plus the extras, so the
        /// 5005 list has five entries and the 5010 list six.
        /// </summary>
        private void SetItems(params string[] more)
        {
            ItemsContro.Clear();
            foreach (var item in new[] { "图片格式转换不限次数", "批量转换不限数量", "支持RAW、HEIC、LIVP等格式", "自定义尺寸、质量与DPI" })
            {
                ItemsContro.Add(item);
            }
            foreach (var item in more)
            {
                ItemsContro.Add(item);
            }
        }

        /// <summary>
        /// 下单并显示支付二维码，然后轮询支付状态
        /// </summary>
        public void QRPayCode()
        {
            // Cancelling the earlier poll first means switching payment method or product leaves
            // only one loop running.
            StopPolling();
            var payment = QrCodePayment;
            if (payment == null || IsPaymentSuccess)
            {
                return;
            }
            // Values are copied here so later changes on the UI thread do not affect the order
            // being placed.
            var cts = _polling = new CancellationTokenSource();
            // The selected price entry wins; ProductId is the fallback when nothing is selected.
            int productId = SelectVipPriceItem?.Ids ?? ProductId;
            int payMentModel = PayMentModel;
            string openid = OpenVipGuid;
            Task.Run(() =>
            {
                PayOrderModel? order = HttpHelper.CreatePayOrder(openid, productId, payMentModel, payment.Amount);
                // A failed order ends silently, leaving no QR image for this attempt.
                if (order == null || string.IsNullOrWhiteSpace(order.orderid))
                {
                    return;
                }
                var image = QrCodePaymentViewModel.CreateQrCodeImage(order.qrcode);
                // 回到UI线程再放图：窗口加载时会重建 QrCodePayment，图放到当时的那个上
                Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Cancelled requests are dropped, so a stale image never replaces the QR code
                    // of a newer order.
                    if (!cts.IsCancellationRequested && QrCodePayment != null)
                    {
                        QrCodePayment.QrCodeImage = image;
                    }
                }));
                // WaitOne returns true as soon as the token is cancelled, ending the loop;
                // otherwise it times out after 2000 ms and the order state is checked.
                while (!cts.Token.WaitHandle.WaitOne(2000))
                {
                    // The cancellation check after the request keeps a stopped poll from
                    // completing the payment.
                    if (HttpHelper.GetPayOrderState(order.orderid!) && !cts.IsCancellationRequested)
                    {
                        PaymentSucceeded();
                        return;
                    }
                }
            });
        }

        private void PaymentSucceeded()
        {
            // Exchange returns the previous value, so only the first caller continues.
            if (Interlocked.Exchange(ref _paid, 1) == 1)
            {
                return;
            }
            //未登录的游客按游客登录保存
            if (string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.UserConfig?.openid) && OpenVipGuid == AssemblyInfoHelpBase.GlobaOpenVipGuid)
            {
                // A guest payment becomes a saved guest login with logintype 4 and isreg 1, which
                // OpenVIPWindow2 checks to ask the buyer to log in and bind the membership.
                UserConfingModel config = AssemblyInfoHelpBase.UserConfig = new UserConfingModel()
                {
                    username = OpenVipGuid,
                    logintype = "4",
                    openid = OpenVipGuid,
                    code = AssemblyInfoHelpBase.DeviceCode,
                    isreg = 1,
                    expiretime = null
                };
                SettingsDefaultHelpBase.IsLogin = true;
                UserConfigHelperBase.SetUserData(EncryptionHelperBase.Encrypt(JsonConvert.SerializeObject(config)));
            }
            else
            {
                //已登录的账号读取并保存新的会员状态与到期时间
                AssemblyInfoHelpBase.GetUserVIPAndSetUserData();
            }
            // Raised after the state is saved, so handlers read the updated UserConfig.
            PaymentSuccessChange?.Invoke();
        }

        public void StopPolling()
        {
            // Does nothing before the first QRPayCode; cancelling also stops any QR image still
            // being posted from being shown.
            _polling?.Cancel();
        }
    }
}
