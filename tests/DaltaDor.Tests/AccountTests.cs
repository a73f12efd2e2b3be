using DaltaDor.MvvM.Models;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Xunit;

namespace DaltaDor.Tests
{
    /// <summary>
    /// Starts the stand-in server (stubs/VipServer) on a free loopback port and points ApiUrl at it.
    /// </summary>
    public sealed class VipServerFixture : IDisposable
    {
        public static readonly HttpClient Http = new HttpClient();
        /// <summary>
        /// The port is chosen once per fixture, and the server is told to listen there through
        /// --urls.
        /// </summary>
        public readonly string Url = "http://127.0.0.1:" + FreePort();
        private readonly Process server;

        // The per-user folder is a fresh folder beside the tests, set before anything uses it.
        [ModuleInitializer]
        internal static void UseTempUserFolder()
        {
            // Deleting the previous run's folder is what lets
            // NewUserIsNoMemberAndTrialCountsUpFromZero read a trial count of 0.
            var dir = Path.Combine(AppContext.BaseDirectory, "UserData");
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
        }

        public VipServerFixture()
        {
            // The server DLL path comes from the assembly metadata keyed VipServerDll; First
            // throws if that entry is absent.
            var dll = typeof(VipServerFixture).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "VipServerDll").Value;
            // DOTNET_HOST_PATH, when set, names the dotnet host running the tests; otherwise
            // dotnet is looked up on PATH.
            var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet", $"\"{dll}\" --urls {Url}") { UseShellExecute = false };
            // Raises the server's log threshold so its information logs stay out of the test
            // output.
            info.Environment["Logging__LogLevel__Default"] = "Warning";
            server = Process.Start(info)!;
            // This must be written before the wait loop, because the loop polls through the
            // helpers and so reads ApiUrl.
            AssemblyInfoHelpBase.ConfigurationIni.Write_ini("ApiUrl", Url, "Node");
            // Polls up to 150 times at 200 ms each, about 30 seconds, until GetIsVIP returns any
            // answer rather than null. The id need not be a member. On timeout the loop ends
            // quietly.
            for (int i = 0; i < 150 && AssemblyInfoHelpBase.GetIsVIP("-") == null; i++)
            {
                Thread.Sleep(200);
            }
        }

        public static int FreePort()
        {
            // Port 0 lets the OS pick a free port, and stopping the listener releases it for the
            // caller.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public string Call(string path, string? json = null)
        {
            var content = new StringContent(json ?? "", Encoding.UTF8, "application/json");
            // GET is used only for calls without a body outside /test/. The /test/ routes are
            // POSTed even without a body, because the server maps them as POST.
            var response = json == null && !path.StartsWith("/test/") ? Http.GetAsync(Url + path).Result : Http.PostAsync(Url + path, content).Result;
            // A non-success status throws, so a 404 for an unknown order or ticket fails the test.
            return response.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result;
        }

        public void Dispose()
        {
            // Kill(true) ends the server's whole process tree.
            server.Kill(true);
            server.Dispose();
        }
    }

    public class AccountTests : IClassFixture<VipServerFixture>
    {
        private readonly VipServerFixture server;

        public AccountTests(VipServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Signs in without the server by setting the in-memory config and storing it encrypted.
        /// </summary>
        private static UserConfingModel Login(string openid, string username = "user")
        {
            var config = new UserConfingModel { username = username, logintype = "2", openid = openid, code = "c" };
            AssemblyInfoHelpBase.UserConfig = config;
            UserConfigHelperBase.SetUserData(EncryptionHelperBase.Encrypt(JsonConvert.SerializeObject(config)));
            return config;
        }

        private static UserConfingModel? Saved() => JsonConvert.DeserializeObject<UserConfingModel>(EncryptionHelperBase.Decrypt(UserConfigHelperBase.GetUserData()));

        /// <summary>
        /// Fresh ids keep tests independent, because the server's members persist for the fixture's
        /// whole life.
        /// </summary>
        private static string NewId(string prefix) => prefix + Guid.NewGuid().ToString("N");

        [Fact]
        public void NewUserIsNoMemberAndTrialCountsUpFromZero()
        {
            // Clearing UserConfig makes the first check run as signed out.
            AssemblyInfoHelpBase.UserConfig = null;
            Assert.False(AssemblyInfoHelpBase.GetUserVIPAndSetUserData());
            Assert.Equal("0", FreeTimesHelperBase.GetFreeTimesData());

            var openid = NewId("u_");
            Assert.Equal(0, AssemblyInfoHelpBase.GetIsVIP(openid)!.isreg);
            Login(openid);
            Assert.False(AssemblyInfoHelpBase.GetUserVIPAndSetUserData());
            Assert.Equal(0, Saved()!.isreg);

            FreeTimesHelperBase.SetFreeTimesData();
            FreeTimesHelperBase.SetFreeTimesData();
            Assert.Equal("2", FreeTimesHelperBase.GetFreeTimesData());
            // A new run starts from the stored count.
            Assert.Equal(2, AssemblyInfoHelpBase.FreeTimesNumBer);
            // A batch's free use counts for ticked rows too.
            FreeTimesHelperBase.SetFreeTimesData();
            Assert.Equal(3, AssemblyInfoHelpBase.FreeTimesNumBer);
        }

        [Fact]
        public void PaidOrderMakesTheLoginAMember()
        {
            var openid = NewId("u_");
            Login(openid);
            // Product 5003 falls into the server's 365-day case, so the membership has an expiry
            // date that gets saved.
            var order = HttpHelper.CreatePayOrder(openid, 5003, 0, 68)!;
            Assert.False(HttpHelper.GetPayOrderState(order.orderid!));
            Assert.False(AssemblyInfoHelpBase.GetUserVIPAndSetUserData());

            server.Call("/test/pay/" + order.orderid);
            Assert.True(HttpHelper.GetPayOrderState(order.orderid!));
            Assert.Equal(1, AssemblyInfoHelpBase.GetIsVIP(openid)!.isreg);
            Assert.True(AssemblyInfoHelpBase.GetUserVIPAndSetUserData());
            Assert.Equal(1, AssemblyInfoHelpBase.UserConfig!.isreg);
            Assert.Equal(1, Saved()!.isreg);
            Assert.NotNull(Saved()!.expiretime);
            // The trial counter reads -1 once the saved user is a member.
            Assert.Equal("-1", FreeTimesHelperBase.GetFreeTimesData());
            // The server sends the expiry date only after membership has lapsed, so an active
            // member gets pdf360_null.
            Assert.Equal("pdf360_null", HttpHelper.GetExpireDate(openid, AssemblyInfoHelpBase.Ptype));
        }

        [Fact]
        public void GuestMembershipMovesToTheAccountAtSignIn()
        {
            var guest = NewId("g_");
            // Product 5005 is lifetime on the server, so the guest's expiry is null.
            server.Call("/test/pay/" + HttpHelper.CreatePayOrder(guest, 5005, 1, 198)!.orderid);
            Assert.Equal(1, AssemblyInfoHelpBase.GetIsVIP(guest)!.isreg);

            var ticket = HttpHelper.GetLoginTicket()!;
            Assert.False(string.IsNullOrWhiteSpace(ticket.qrcode));
            // Passing the guest id as openvipguid makes the server move the guest's membership to
            // the account derived from the ticket's device.
            var user = HttpHelper.GetLoginState(ticket.ticket!, guest)!;
            Assert.Equal("2", user.logintype);
            Assert.False(string.IsNullOrWhiteSpace(user.username));
            Assert.Equal(1, user.isreg);
            // A null expiry shows that the lifetime membership came across, not a dated one.
            Assert.Null(user.expiretime);
            // The server removes the guest id from its members at sign-in, so it now reads as no
            // member.
            Assert.Equal(0, AssemblyInfoHelpBase.GetIsVIP(guest)!.isreg);
            Assert.Equal(1, AssemblyInfoHelpBase.GetIsVIP(user.openid)!.isreg);
        }

        [Fact]
        public void AccountSignedInOnAnotherDeviceIsOccupied()
        {
            // Signs in with the app's own device code, so the occupancy check for this account
            // compares equal and reads 0.
            var mine = HttpHelper.GetLoginState(HttpHelper.GetLoginTicket()!.ticket!, null)!;
            Assert.Equal("0", HttpHelper.GetIsoccupy(mine.openid!, mine.username!, "2"));

            // A second, random device code yields a different openid. The app's device code
            // differs from that one, so the check reports the account as occupied.
            var ticket = JsonConvert.DeserializeObject<LoginTicketModel>(server.Call("/api/login/ticket", "{\"devicecode\":\"" + NewId("d_") + "\"}"))!;
            var other = JsonConvert.DeserializeObject<UserConfingModel>(server.Call("/api/login/state?ticket=" + ticket.ticket))!;
            Assert.NotEqual(mine.openid, other.openid);
            Assert.Equal("1", HttpHelper.GetIsoccupy(other.openid!, other.username!, "2"));
        }

        [Fact]
        public void ServerDownGivesNoAnswerAndNoThrow()
        {
            // Keeps the real address so finally can restore it for the other tests sharing the
            // fixture.
            var url = AssemblyInfoHelpBase.ConfigurationIni.Read_ini("ApiUrl", "Node");
            // A port just released by FreePort has no listener, so every call fails to connect.
            AssemblyInfoHelpBase.ConfigurationIni.Write_ini("ApiUrl", "http://127.0.0.1:" + VipServerFixture.FreePort(), "Node");
            try
            {
                var openid = NewId("u_");
                Login(openid);
                // Each helper absorbs the connection failure and returns its empty answer: null,
                // false, pdf360_null or an empty string.
                Assert.Null(AssemblyInfoHelpBase.GetIsVIP(openid));
                Assert.False(AssemblyInfoHelpBase.GetUserVIPAndSetUserData());
                Assert.Null(HttpHelper.GetIsoccupy(openid, "user", "2"));
                Assert.Null(HttpHelper.GetLoginTicket());
                Assert.Null(HttpHelper.CreatePayOrder(openid, 5001, 0, 1));
                Assert.Equal("pdf360_null", HttpHelper.GetExpireDate(openid, AssemblyInfoHelpBase.Ptype));
                Assert.Equal("", HttpHelper.Post360SEMOcpc());
            }
            finally
            {
                AssemblyInfoHelpBase.ConfigurationIni.Write_ini("ApiUrl", url, "Node");
            }
        }

        [Fact]
        public void SavedLoginReadsBackAndHoldsNoPlainText()
        {
            var openid = NewId("u_");
            var config = Login(openid, "测试用户");
            Assert.Equal(JsonConvert.SerializeObject(config), EncryptionHelperBase.Decrypt(UserConfigHelperBase.GetUserData()));
            // No stored file may hold the openid or the user name in readable form.
            foreach (var file in Directory.GetFiles(AssemblyInfoHelpBase.UserDataPath))
            {
                var text = File.ReadAllText(file);
                Assert.DoesNotContain(openid, text);
                Assert.DoesNotContain("测试用户", text);
            }
            // Decrypt returns an empty string both for text that is not base64 and for base64
            // whose bytes fail to decrypt.
            Assert.Equal("", EncryptionHelperBase.Decrypt("not base64 at all"));
            Assert.Equal("", EncryptionHelperBase.Decrypt(Convert.ToBase64String(new byte[40])));
        }
    }
}
