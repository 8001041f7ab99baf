/*
 * Builds a window hosting the MSTSC ActiveX remote desktop control, configures it from a
 * positional argument array, and starts connecting before the window is returned for display. The
 * connecting handler maximizes the window, and the disconnected handler closes it and reports the
 * server. The window's closed handler then disconnects and disposes a control that is still
 * connected. The fields hold the control and window of the latest call, so each call to
 * CreateAxMsRdpClient replaces them.
 */
using AxMSTSCLib;
using System;
using System.IO;
using System.Windows.Forms;

namespace WinRemoteDesktop
{
    /// <summary>
    /// 远程访问类
    /// </summary>
    public class RemoteConnector
    {
        private AxMsRdpClient7NotSafeForScripting axMsRdpc;
        private bool isFullScreen;
        private Form axMsRdpcForm;

        /// <summary>
        /// 创建远程连接实例
        /// </summary>
        /// <param name="args">远程连接参数：IP:Port、账号、密码、VD IP、VD名称、VD地域、VD系统信息</param>
        /// <returns>返回创建实例窗体</returns>
        public Form CreateAxMsRdpClient(String[] args)
        {
            String[] ip_port = args[0].Split(':');

            axMsRdpcForm = new Form();
            axMsRdpcForm.ShowIcon = true;

            //窗体命名不能有特殊字符
            axMsRdpcForm.Name = String.Format("Form_{0}", ip_port[0].Replace(".", ""));
            // Sizing the form to the primary screen's working area before connecting lets
            // DesktopWidth and DesktopHeight below take its client area as the remote resolution.
            axMsRdpcForm.Size = new System.Drawing.Size(Screen.PrimaryScreen.WorkingArea.Width, Screen.PrimaryScreen.WorkingArea.Height);
            axMsRdpcForm.FormClosed += axMsRdpcForm_Closed;

            //远程桌面初始化 
            String RemoteName = String.Format("axMsRdpc_{0}", ip_port[0].Replace(".", ""));
            axMsRdpc = new AxMsRdpClient7NotSafeForScripting();
            ((System.ComponentModel.ISupportInitialize)(axMsRdpc)).BeginInit();
            axMsRdpc.Dock = DockStyle.Fill;
            axMsRdpc.Enabled = true;
            axMsRdpc.OnConnecting += new EventHandler(axMsRdpc_OnConnecting);
            axMsRdpc.OnDisconnected += new IMsTscAxEvents_OnDisconnectedEventHandler(axMsRdpc_OnDisconnected);
            axMsRdpcForm.Controls.Add(axMsRdpc);
            ((System.ComponentModel.ISupportInitialize)(axMsRdpc)).EndInit();

            axMsRdpc.Name = RemoteName;

            //设置远程桌面的主机IP地址
            axMsRdpc.Server = ip_port[0];

            //设置远程桌面的主机登录用户名
            axMsRdpc.UserName = args[1];

            //设置远程桌面端口号，默认3389
            axMsRdpc.AdvancedSettings7.RDPPort = (ip_port.Length == 1) ? 3389 : Convert.ToInt32(ip_port[1]);

            axMsRdpc.AdvancedSettings7.EnableCredSspSupport = true;
            //设置远程桌面的主机管理员登录加密密码，在demo中暂不使用加密策略
            axMsRdpc.AdvancedSettings7.ClearTextPassword = args[2];
            axMsRdpc.ColorDepth = 32;
            axMsRdpc.FullScreen = false;
            axMsRdpc.DesktopWidth = axMsRdpcForm.ClientRectangle.Width;
            axMsRdpc.DesktopHeight = axMsRdpcForm.ClientRectangle.Height;
            //如果参数不少于7个，则设置连接信息显示
            if (args.Length >= 7)
            {
                // The title is set only when VD IP, name, region and system info are all
                // non-empty; otherwise the form keeps its default empty title.
                if (!string.IsNullOrEmpty(args[3])&&
                    !string.IsNullOrEmpty(args[4])&&
                    !string.IsNullOrEmpty(args[5])&&
                    !string.IsNullOrEmpty(args[6]))
                      
                    axMsRdpcForm.Text = "VD：" + args[4] + "   地域：" + args[5] + "   系统信息：" + args[6] +"   IP：" + args[3];
          
            }
          
            // The icon file is optional and is looked up relative to the executable's folder.
            if (File.Exists(Application.StartupPath + "/Icon/browser.ico"))
            {
                axMsRdpcForm.Icon = new System.Drawing.Icon(Application.StartupPath + "/Icon/browser.ico");
            }
            //启动远程连接
            axMsRdpc.Connect();

            // The connection's progress is reported through the OnConnecting and OnDisconnected
            // handlers wired above.
            return axMsRdpcForm;
        }

        private void FormMain_Load(Object sender, EventArgs e)
        {
        }

        private void FormMain_SizeChanged(Object sender, EventArgs e)
        {
        }

        /// <summary>
        /// 远程连接显示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void axMsRdpc_OnConnecting(System.Object sender, EventArgs e)
        {
            (sender as AxMsRdpClient7NotSafeForScripting).ConnectingText = (sender as AxMsRdpClient7NotSafeForScripting).GetStatusText(Convert.ToUInt32((sender as AxMsRdpClient7NotSafeForScripting).Connected));
            (sender as AxMsRdpClient7NotSafeForScripting).FindForm().WindowState = FormWindowState.Maximized;
        }

        /// <summary>
        /// 远程连接关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void axMsRdpc_OnDisconnected(System.Object sender, IMsTscAxEvents_OnDisconnectedEvent e)
        {
            // Closing the form raises FormClosed, so axMsRdpcForm_Closed runs before the message
            // box is shown. Because this form is the one passed to Application.Run, closing it
            // also ends the program's message loop.
            var rdpc = sender as AxMsRdpClient7NotSafeForScripting;
            String disconnMsg = String.Format("远程桌面 {0} 连接已断开！", rdpc.Server);
            rdpc.DisconnectedText = disconnMsg;
            rdpc.FindForm().Close();
            Global.WinMessage(disconnMsg, "远程连接");
        }

        /// <summary>
        /// 远程窗体关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void axMsRdpcForm_Closed(Object sender, FormClosedEventArgs e)
        {
            // Finds RDP controls by comparing the full type name string, so any other control on
            // the form is skipped.
            foreach (Control item in (sender as Form).Controls)
            {
                if (item.GetType().ToString() == "AxMSTSCLib.AxMsRdpClient7NotSafeForScripting")
                {
                    AxMsRdpClient7NotSafeForScripting currentAxMsRdpc7 = (item as AxMsRdpClient7NotSafeForScripting);
                    // Only a control whose Connected value is non-zero is disconnected and
                    // disposed. The finally block disposes it even when Disconnect throws, though
                    // that exception still propagates.
                    if (currentAxMsRdpc7.Connected != 0)
                    {
                        try
                        {
                            currentAxMsRdpc7.Disconnect();
                        }
                        finally
                        {
                            currentAxMsRdpc7.Dispose();
                        }
                    }
                }
            }
        }
    }
}
