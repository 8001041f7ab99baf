/*
 * Shows a message box on its own STA thread and blocks the calling thread until the user closes
 * the box.
 */
using System.Threading;
using System.Windows.Forms;

namespace WinRemoteDesktop
{
    /// <summary>
    /// 全局公共方法
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// 弹出提示消息框
        /// </summary>
        /// <param name="message">提示内容</param>
        /// <param name="title">提示标题</param>
        public static void WinMessage(string message, string title)
        {
            //在单独线程中弹出：主窗体刚关闭时，本线程的退出消息（Mono 下）会让消息框立即关闭
            Thread thread = new Thread(() => MessageBox.Show(message, title));
            // Windows Forms expects its UI to run on STA threads, and a new thread would otherwise
            // start as MTA.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
        }
    }
}
