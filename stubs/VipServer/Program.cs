// A plain stand-in for the membership, sign-in, payment and ad-conversion server: not the real
// server, for development and tests only. Everything is kept in memory. It signs in whoever asks
// (the openid is derived from the device code), and no order is ever paid except by the tests'
// own POST /test/pay/{orderid}, which makes the order's openid or guest id a member.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;

var app = WebApplication.Create(args);
var tickets = new ConcurrentDictionary<string, string>();    // ticket -> device code
var orders = new ConcurrentDictionary<string, Order>();
var members = new ConcurrentDictionary<string, DateTime?>(); // openid or guest id -> expiry, null for lifetime
var devices = new ConcurrentDictionary<string, string>();    // openid -> device that signed it in last

bool Active(string id) => members.TryGetValue(id, out var e) && (e == null || e > DateTime.Now);
string? Expire(string id) => members.TryGetValue(id, out var e) ? e?.ToString("yyyy-MM-dd HH:mm:ss") : null;
object State(string id) => new { isreg = Active(id) ? 1 : 0, expiretime = Expire(id) };

app.MapPost("/api/oc", () => "ok");
app.MapGet("/api/vip", (string openid) => State(openid));
app.MapGet("/api/userinfo", (string openid) => State(openid));
app.MapGet("/api/isoccupy", (string openid, string devicecode) => devices.TryGetValue(openid, out var d) && d != devicecode ? "1" : "0");
app.MapGet("/api/expiredate", (string openid) => !Active(openid) && Expire(openid) is string date ? date : "pdf360_null");

app.MapPost("/api/login/ticket", (Device device) =>
{
    var ticket = Guid.NewGuid().ToString("N");
    tickets[ticket] = device.devicecode ?? "";
    return new { ticket, qrcode = "img360-login:" + ticket };
});
app.MapGet("/api/login/state", (string ticket, string? openvipguid) =>
{
    if (!tickets.TryGetValue(ticket, out var device))
    {
        return Results.NotFound();
    }
    var openid = "o_" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(device)))[..16].ToLower();
    // A guest id's active membership moves to the account; the account keeps the longer one.
    if (!string.IsNullOrWhiteSpace(openvipguid) && Active(openvipguid) && members.TryRemove(openvipguid, out var guest))
    {
        members[openid] = Active(openid) && (members[openid] == null || guest != null && members[openid] > guest) ? members[openid] : guest;
    }
    devices[openid] = device;
    return Results.Ok(new { username = "用户" + openid[2..8], logintype = "2", openid, code = ticket, isreg = Active(openid) ? 1 : 0, expiretime = Expire(openid) });
});

app.MapPost("/api/pay/order", (Order order) =>
{
    var orderid = Guid.NewGuid().ToString("N");
    orders[orderid] = order;
    return new { orderid, qrcode = "img360-pay:" + orderid };
});
app.MapGet("/api/pay/state", (string orderid) => orders.TryGetValue(orderid, out var o) && o.paid ? "1" : "0");

// Tests only: marks an order paid. 5005 and 5010 are lifetime, 5001 30 days, 5002 90 days, others 365 days.
app.MapPost("/test/pay/{orderid}", (string orderid) =>
{
    if (!orders.TryGetValue(orderid, out var o))
    {
        return Results.NotFound();
    }
    if (!o.paid && !(members.TryGetValue(o.openid, out var e) && e == null))
    {
        var from = Active(o.openid) ? e!.Value : DateTime.Now;
        members[o.openid] = o.productid is 5005 or 5010 ? null : from.AddDays(o.productid == 5001 ? 30 : o.productid == 5002 ? 90 : 365);
    }
    o.paid = true;
    return Results.Ok();
});

app.Run();

record Device(string? devicecode);

class Order
{
    public string openid { get; set; } = "";
    public int productid { get; set; }
    public int paymentmodel { get; set; }
    public double amount { get; set; }
    public bool paid;
}
