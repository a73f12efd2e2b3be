/*
 * Data holder for a login ticket and the QR code text that LoginWindow renders and polls with.
 */
namespace DaltaDor.MvvM.Models
{
    /// <summary>
    /// 扫码登录票据
    /// </summary>
    public class LoginTicketModel
    {
        public string? ticket { get; set; }
        public string? qrcode { get; set; }
    }
}
