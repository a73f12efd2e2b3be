/*
 * Wraps the server API. Each public call builds a path with escaped query values, or an anonymous
 * object for a JSON body, and passes it to Send. Send prefixes the ApiUrl from Configuration.ini
 * and blocks on a shared HttpClient. Network errors, timeouts, non-success statuses and bad JSON
 * all become null or a default result, so callers only check return values. The device code from
 * AssemblyInfoHelpBase is attached where the server needs to identify the machine.
 */
using DaltaDor.MvvM.Models;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;

namespace DaltaDor
{
    /// <summary>
    /// 会员、登录、支付服务器接口（地址为 Configuration.ini 的 ApiUrl），失败时不抛异常
    /// </summary>
    public static class HttpHelper
    {
        /// <summary>
        /// One client is shared by all calls. The 5-second timeout bounds how long each call blocks
        /// the calling thread.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

        /// <summary>
        /// 推广转化回传
        /// </summary>
        public static string Post360SEMOcpc()
        {
            // Posts the OC value from the ini together with the device code; returns an empty
            // string on failure.
            return Send("/api/oc", new { oc = AssemblyInfoHelpBase.ConfigurationIni.Read_ini("OC", "Node"), devicecode = AssemblyInfoHelpBase.DeviceCode }) ?? "";
        }

        /// <summary>
        /// 账号是否在其他设备登录，"1"为占用，"0"为未占用，失败为null
        /// </summary>
        public static string? GetIsoccupy(string openid, string username, string logintype)
        {
            // Trimmed so that a trailing newline in the reply still compares equal to "1" or "0".
            return Send($"/api/isoccupy?openid={Escape(openid)}&username={Escape(username)}&logintype={Escape(logintype)}&devicecode={Escape(AssemblyInfoHelpBase.DeviceCode)}")?.Trim();
        }

        /// <summary>
        /// 会员已过期时返回到期时间，否则返回"pdf360_null"
        /// </summary>
        public static string GetExpireDate(string? openid, string ptype)
        {
            var text = Send($"/api/expiredate?openid={Escape(openid)}&ptype={Escape(ptype)}");
            // An empty or failed reply maps to the fixed string "pdf360_null", so callers never
            // receive null.
            return string.IsNullOrWhiteSpace(text) ? "pdf360_null" : text!.Trim();
        }

        public static LoginStateModel? GetVipState(string openid)
        {
            return Send<LoginStateModel>($"/api/vip?openid={Escape(openid)}");
        }

        public static LoginStateModel? GetUserInfo(string openid, string username, string logintype)
        {
            return Send<LoginStateModel>($"/api/userinfo?openid={Escape(openid)}&username={Escape(username)}&logintype={Escape(logintype)}");
        }

        /// <summary>
        /// 获取扫码登录票据
        /// </summary>
        public static LoginTicketModel? GetLoginTicket()
        {
            return Send<LoginTicketModel>("/api/login/ticket", new { devicecode = AssemblyInfoHelpBase.DeviceCode });
        }

        /// <summary>
        /// 票据的登录状态，未登录时为null；传入游客id时服务器先把它的会员绑定到账号
        /// </summary>
        public static UserConfingModel? GetLoginState(string ticket, string? openVipGuid)
        {
            // A null guest id is sent as an empty value.
            return Send<UserConfingModel>($"/api/login/state?ticket={Escape(ticket)}&openvipguid={Escape(openVipGuid)}");
        }

        /// <summary>
        /// 创建支付订单，payMentModel 0 微信 1 支付宝
        /// </summary>
        public static PayOrderModel? CreatePayOrder(string openid, int productId, int payMentModel, double amount)
        {
            return Send<PayOrderModel>("/api/pay/order", new { openid, productid = productId, paymentmodel = payMentModel, amount });
        }

        public static bool GetPayOrderState(string orderid)
        {
            // True only when the trimmed reply is exactly "1"; a failed request reads as unpaid.
            return Send($"/api/pay/state?orderid={Escape(orderid)}")?.Trim() == "1";
        }

        /// <summary>
        /// Escapes a query value, so "a b&amp;c" becomes "a%20b%26c"; null becomes empty.
        /// </summary>
        private static string Escape(string? value) => Uri.EscapeDataString(value ?? "");

        /// <summary>
        /// 有body时POST JSON，否则GET；失败返回null
        /// </summary>
        private static string? Send(string path, object? body = null)
        {
            try
            {
                // Trimming trailing slashes means a base ending in "/" plus a path starting with
                // "/" yields a single slash. An empty ApiUrl leaves a relative address, which the
                // client rejects and the catch turns into null.
                var url = AssemblyInfoHelpBase.ConfigurationIni.Read_ini("ApiUrl", "Node").TrimEnd('/') + path;
                // GetResult blocks until the reply arrives or the timeout expires. The response is
                // disposed only after its body has been read.
                using var response = body == null
                    ? Client.GetAsync(url).GetAwaiter().GetResult()
                    : Client.PostAsync(url, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")).GetAwaiter().GetResult();
                return response.IsSuccessStatusCode ? response.Content.ReadAsStringAsync().GetAwaiter().GetResult() : null;
            }
            catch
            {
                return null;
            }
        }

        private static T? Send<T>(string path, object? body = null) where T : class
        {
            try
            {
                // A null reply becomes "", for which DeserializeObject returns null. Malformed
                // JSON throws and is caught.
                return JsonConvert.DeserializeObject<T>(Send(path, body) ?? "");
            }
            catch
            {
                return null;
            }
        }
    }
}
