/*
 * Launches a single remote desktop session from one encrypted command-line argument. The argument
 * is decrypted with EncryDecry.Decrypt_Custom, parsed as JSON into ConnectData, flattened into a
 * seven-item string array and passed to RemoteConnector, whose form then runs as the main window.
 * Each stage that fails shows a message and ends the program.
 */
using Newtonsoft.Json;
using System;
using System.Windows.Forms;
using WinRemoteDesktop;

namespace WinRemoteDesktop
{
    /// <summary>
    /// 启动器，通过加密参数启动远程桌面连接。
    /// </summary>
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            string encryConnectionData = null;
            // 参数为一个加密字符串，包含连接信息
            if (args.Length != 1)
            {
                Global.WinMessage($"传入的参数不正确！{args.Length}", "操作提示");
                return;
            }
            else
            {
                encryConnectionData = args[0];
            }

            string decryConnectionData = null;
            try
            {
                decryConnectionData = new EncryDecry().Decrypt_Custom(encryConnectionData, "");
            }
            catch (Exception ex)
            {
                Global.WinMessage(ex.Message, "操作提示");
                Application.Exit();
                return;
            }
            ConnectData connectData = null;
            try
            {
                connectData = JsonConvert.DeserializeObject<ConnectData>(decryConnectionData);
            }
            catch (Exception ex)
            {
                Global.WinMessage(ex.Message, "操作提示");
                Application.Exit();
                return;
            }
            // Set before the connection form is created, since WinForms rejects this call once a
            // window exists.
            Application.SetCompatibleTextRenderingDefault(false);
            try
            {
                string[] strArray = new string[7] {
                    //IP:Port
                    connectData.ip+":"+connectData.port,
                    //远程桌面主机登录用户名
                    connectData.account,
                    //远程桌面主机登录用户密码
                    connectData.password,
                    //VD IP
                    connectData.readl_ip,
                    //VD名称
                    connectData.vd_name,
                    //VD地域
                    connectData.region,
                    //VD系统信息
                    connectData.system_info
                };

                Form mainForm = new RemoteConnector().CreateAxMsRdpClient(strArray);
                mainForm.WindowState = FormWindowState.Maximized;

                // Blocks until the form closes, including the close triggered by a disconnect.
                Application.Run(mainForm);
            }
            catch (Exception)
            {
                Global.WinMessage($"远程主机连接异常！", "操作提示");
                Application.Exit();
            }
        }
    }
}
