/*
 * Data holder for a created order: its id, polled for payment state, and the QR code text shown to
 * pay.
 */
namespace DaltaDor.MvvM.Models
{
    /// <summary>
    /// 支付订单
    /// </summary>
    public class PayOrderModel
    {
        public string? orderid { get; set; }
        public string? qrcode { get; set; }
    }
}
