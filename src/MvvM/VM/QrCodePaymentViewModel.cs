/*
 * Holds one payment's amounts and its bindable QR image; CreateQrCodeImage turns text into a
 * frozen PNG bitmap, used for both payment and login codes.
 */
using Component;
using QRCoder;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DaltaDor.MvvM.VM
{
    /// <summary>
    /// 扫码支付信息
    /// </summary>
    public class QrCodePaymentViewModel : ObservableObject
    {
        public QrCodePaymentViewModel(int ids, double amount, double actualAmount, double couponAmount)
        {
            Ids = ids;
            // Amount is what QRPayCode sends with the order; OpenVIPWindow2 passes 48 minus the
            // coupon, so a coupon of 10 gives Amount 38 with ActualAmount 48.
            Amount = amount;
            ActualAmount = actualAmount;
            CouponAmout = couponAmount;
        }

        public int Ids { get; }

        /// <summary>
        /// 应付金额
        /// </summary>
        public double Amount { get; }

        public double ActualAmount { get; }

        public double CouponAmout { get; }

        private ImageSource? _qrCodeImage;
        public ImageSource? QrCodeImage
        {
            get => _qrCodeImage;
            set => SetProperty(ref _qrCodeImage, value);
        }

        /// <summary>
        /// 生成二维码图片（已冻结，可跨线程使用）
        /// </summary>
        internal static BitmapImage? CreateQrCodeImage(string? text)
        {
            // Blank or null text yields no image, which callers treat as failure.
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            var image = new BitmapImage();
            image.BeginInit();
            // OnLoad decodes the whole stream during EndInit, so the bitmap no longer needs the
            // stream and can be frozen.
            image.CacheOption = BitmapCacheOption.OnLoad;
            // QRCoder encodes the text as PNG bytes with error correction level Q and 10 pixels
            // per module.
            image.StreamSource = new MemoryStream(PngByteQRCodeHelper.GetQRCode(text!, QRCodeGenerator.ECCLevel.Q, 10));
            image.EndInit();
            image.Freeze();
            return image;
        }
    }
}
