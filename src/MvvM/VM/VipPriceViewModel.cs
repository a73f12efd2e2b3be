/*
 * One membership plan row: Ids is the product id that QRPayCode orders, ScanCodeMsg the label with
 * the payable price, and SelectBrush the plan's colour.
 */
using System.Windows.Media;

namespace DaltaDor.MvvM.VM
{
    /// <summary>
    /// 会员套餐
    /// </summary>
    public class VipPriceViewModel
    {
        public int Ids { get; set; }

        /// <summary>
        /// 原价
        /// </summary>
        public double ActualAmount { get; set; }

        /// <summary>
        /// 优惠金额
        /// </summary>
        public double CouponAmout { get; set; }

        public string? ScanCodeMsg { get; set; }

        public Brush? SelectBrush { get; set; }
    }
}
