/*
 * Runs the launcher path end to end: decrypt a fixed argument, parse it into ConnectData, build
 * the seven-entry array and create the remote connection window. The window's port points at a
 * loopback TcpListener, so the control's TCP connect can be observed. Window code runs on a
 * private STA thread through OnUiThread, which rethrows any failure on the test thread. Launch
 * starts accepting before the form exists because creating the form is expected to start
 * connecting. Two further tests call the encryption helpers directly.
 */
using AxMSTSCLib;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using WinRemoteDesktop;
using Xunit;

namespace PriteVia.Tests
{
    /// <summary>
    /// 按 Program.Main 的方式串起解密、JSON 与远程连接窗体；测试不得触发 Global.WinMessage
    /// </summary>
    public class LauncherTests
    {
        /// <summary>
        /// 用 README 的 openssl 示例生成，JSON：{"ip":"127.0.0.1","port":3389,"account":"admin","password":"p@ss","readl_ip":"10.0.0.8","vd_name":"vd-01","region":"华东","system_info":"Windows 10"}
        /// </summary>
        private const string Argument = "07dfd2bda584be7686f58b98d137cf29.qH9kMcNS9DZu5cYqOWHaY7PzIdl0FEOLQOdcSRxRDYwUlbIghGGDJbn+xUnySAjLc/fwY7+bGLumLiDj1UPL10229V/G3N+9ZOa3aUic0L4P3AykRVQ1UlxPO8grbWB/XwHCmQolt8C04neqDSSDh9SCd1bQFWWICrsjbwoddcM9ZiBDT+fkfEl4y6paQu6EPQ+8tr6Qtu5yPf1BDD7QLw==";

        /// <summary>
        /// 在独立的 STA 线程上运行窗体代码；该线程结束后，未处理的断开通知不会再被派发
        /// </summary>
        private static void OnUiThread(Action body)
        {
            // Exceptions are caught on the worker thread because an unhandled exception there
            // would end the whole test process instead of failing one test.
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    body();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
            {
                // Rethrows the original exception with its stack trace intact, so xUnit reports
                // the failing assert itself rather than a wrapper.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        /// <summary>
        /// 解密固定参数，端口换成本机监听端口，按 Program 的数组创建窗体，并等到监听端接受连接
        /// </summary>
        private static Form Launch(TcpListener listener, out TcpClient host)
        {
            ConnectData connectData = JsonConvert.DeserializeObject<ConnectData>(new EncryDecry().Decrypt_Custom(Argument, ""));
            // The JSON holds the number 3389, and the string property is expected to receive it as
            // "3389" before it is overwritten below.
            Assert.Equal("3389", connectData.port);
            connectData.port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            string[] strArray = new string[7] { connectData.ip + ":" + connectData.port, connectData.account, connectData.password, connectData.readl_ip, connectData.vd_name, connectData.region, connectData.system_info };
            // Accept must be pending before the form is created, since creation already starts the
            // connect. If nothing connects within 10 seconds, the Wait below fails the test with
            // its message.
            Task<TcpClient> accept = listener.AcceptTcpClientAsync();
            Form form = new RemoteConnector().CreateAxMsRdpClient(strArray);
            Assert.True(accept.Wait(10000), "远程桌面控件没有连接到监听端");
            host = accept.Result;
            return form;
        }

        [Fact]
        public void ArgumentOpensTitledWindowConnectedToHost()
        {
            OnUiThread(() =>
            {
                TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                TcpClient host;
                using (Form form = Launch(listener, out host))
                {
                    AxMsRdpClient7NotSafeForScripting rdpc = (AxMsRdpClient7NotSafeForScripting)form.Controls[0];
                    // The title joins vd_name, region, system_info and readl_ip, separated by
                    // three spaces each; ip and port do not appear in it.
                    Assert.Equal("VD：vd-01   地域：华东   系统信息：Windows 10   IP：10.0.0.8", form.Text);
                    Assert.Equal("127.0.0.1", rdpc.Server);
                    Assert.Equal("admin", rdpc.UserName);
                    // The port split off the "ip:port" entry is expected to reach RDPPort as an
                    // int.
                    Assert.Equal(((IPEndPoint)listener.LocalEndpoint).Port, rdpc.AdvancedSettings7.RDPPort);
                    Assert.Equal("p@ss", rdpc.AdvancedSettings7.ClearTextPassword);
                }
                host.Close();
                listener.Stop();
            });
        }

        [Fact]
        public void EmptyVdFieldLeavesTitleUnsetAndMissingPortIs3389()
        {
            OnUiThread(() =>
            {
                // The first entry has no colon, so the expected port is the default 3389. An empty
                // vd_name is expected to leave the title empty even though the other fields are
                // filled.
                using (Form form = new RemoteConnector().CreateAxMsRdpClient(new string[7] { "127.0.0.1", "admin", "p@ss", "10.0.0.8", "", "华东", "Windows 10" }))
                {
                    Assert.Equal("", form.Text);
                    Assert.Equal(3389, ((AxMsRdpClient7NotSafeForScripting)form.Controls[0]).AdvancedSettings7.RDPPort);
                }
            });
        }

        [Fact]
        public void ClosingShownWindowDisconnectsAndDisposesControl()
        {
            OnUiThread(() =>
            {
                TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                TcpClient host;
                Form form = Launch(listener, out host);
                AxMsRdpClient7NotSafeForScripting rdpc = (AxMsRdpClient7NotSafeForScripting)form.Controls[0];
                // Closing from Shown makes Application.Run return right after the window first
                // appears. Closing is expected to dispose the control and reset Connected to 0.
                form.Shown += (sender, e) => form.Close();
                Application.Run(form);

                Assert.True(rdpc.IsDisposed);
                Assert.Equal(0, rdpc.Connected);
                // Once the control's socket is closed, Read returns 0 at end of stream. The
                // 10-second timeout turns a close that never happens into an IOException instead
                // of a hang.
                host.ReceiveTimeout = 10000;
                Assert.Equal(0, host.GetStream().Read(new byte[1], 0, 1));
                host.Close();
                listener.Stop();
            });
        }

        [Fact]
        public void DecryptCustomThrowsWithoutDot()
        {
            // An input with no dot is expected to fail with IndexOutOfRangeException rather than
            // return text.
            Assert.Throws<IndexOutOfRangeException>(() => new EncryDecry().Decrypt_Custom("0123456789abcdef0123456789abcdef", ""));
        }

        [Fact]
        public void EncryptThenDecryptGivesTextBack()
        {
            EncryDecry encryDecry = new EncryDecry();
            string key = "0123456789abcdef0123456789abcdef";
            // Decrypting with the same key must give back exactly the text that was encrypted.
            Assert.Equal("{\"ip\":\"10.0.0.8\"}", encryDecry.Decrypt(encryDecry.Encrypt("{\"ip\":\"10.0.0.8\"}", key), key));
        }
    }
}
