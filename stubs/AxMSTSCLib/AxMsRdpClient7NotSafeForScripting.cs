// 替身（stand-in）：Windows 远程桌面 ActiveX 控件 AxMSTSCLib 属于 Windows 且依赖 COM，此处无法使用。
// 本文件只提供 RemoteConnector 用到的成员：不实现 RDP 协议，也不显示远程画面，
// 只向 Server:RDPPort 建立一条普通 TCP 连接，并以文字画出连接信息。
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace AxMSTSCLib
{
    /// <summary>
    /// 断开连接事件的委托
    /// </summary>
    public delegate void IMsTscAxEvents_OnDisconnectedEventHandler(object sender, IMsTscAxEvents_OnDisconnectedEvent e);

    /// <summary>
    /// 断开连接事件参数，discReason 为断开原因代码
    /// </summary>
    public class IMsTscAxEvents_OnDisconnectedEvent
    {
        public int discReason;

        public IMsTscAxEvents_OnDisconnectedEvent(int discReason)
        {
            this.discReason = discReason;
        }
    }

    /// <summary>
    /// 远程桌面高级设置
    /// </summary>
    public class AdvancedSettings
    {
        public int RDPPort { get; set; }
        public bool EnableCredSspSupport { get; set; }
        /// <summary>
        /// ClearTextPassword and EnableCredSspSupport are only stored here and never sent, while
        /// the real control uses them to log on to the host.
        /// </summary>
        public string ClearTextPassword { get; set; }
    }

    /// <summary>
    /// 远程桌面控件替身
    /// </summary>
    public class AxMsRdpClient7NotSafeForScripting : Control, ISupportInitialize
    {
        private TcpClient client;

        public string Server { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// ColorDepth, FullScreen, DesktopWidth and DesktopHeight are only stored and change
        /// nothing here, while the real control applies them to the session.
        /// </summary>
        public int ColorDepth { get; set; }
        public bool FullScreen { get; set; }
        public int DesktopWidth { get; set; }
        public int DesktopHeight { get; set; }
        public string ConnectingText { get; set; }
        public string DisconnectedText { get; set; }
        public AdvancedSettings AdvancedSettings7 { get; } = new AdvancedSettings();

        /// <summary>
        /// 连接状态：0 未连接，1 已连接，2 正在连接
        /// </summary>
        public short Connected { get; private set; }

        public event EventHandler OnConnecting;
        public event IMsTscAxEvents_OnDisconnectedEventHandler OnDisconnected;

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        /// <summary>
        /// 连接状态的文字说明
        /// </summary>
        public string GetStatusText(uint statusCode)
        {
            switch (statusCode)
            {
                case 1: return "已连接";
                case 2: return "正在连接...";
                default: return "未连接";
            }
        }

        /// <summary>
        /// 向 Server:RDPPort 建立 TCP 连接，不阻塞窗体；连接被拒绝或被远端关闭时，在调用线程上触发 OnDisconnected
        /// </summary>
        public void Connect()
        {
            SynchronizationContext context = SynchronizationContext.Current as WindowsFormsSynchronizationContext ?? new WindowsFormsSynchronizationContext();
            TcpClient current = new TcpClient();
            client = current;
            Connected = 2;
            OnConnecting?.Invoke(this, EventArgs.Empty);
            Task.Run(async () =>
            {
                // 516：套接字连接失败；3：远端关闭了连接
                int reason = 516;
                try
                {
                    await current.ConnectAsync(Server, AdvancedSettings7.RDPPort);
                    reason = 3;
                    context.Post(_ =>
                    {
                        if (client == current)
                        {
                            Connected = 1;
                        }
                    }, null);
                    byte[] buffer = new byte[4096];
                    while (await current.GetStream().ReadAsync(buffer, 0, buffer.Length) > 0)
                    {
                    }
                }
                catch (Exception)
                {
                }
                context.Post(_ =>
                {
                    if (client == current)
                    {
                        Disconnect();
                        OnDisconnected?.Invoke(this, new IMsTscAxEvents_OnDisconnectedEvent(reason));
                    }
                }, null);
            });
        }

        /// <summary>
        /// 关闭连接，不触发 OnDisconnected
        /// </summary>
        public void Disconnect()
        {
            client?.Close();
            client = null;
            Connected = 0;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // ConnectingText is drawn here in every state, next to the address, port and user,
            // while the real control shows it only while connecting.
            string text = String.Format("{0}:{1}\n{2}\n{3}", Server, AdvancedSettings7.RDPPort, UserName, ConnectingText);
            TextRenderer.DrawText(e.Graphics, text, Font, ClientRectangle, ForeColor);
        }
    }
}
