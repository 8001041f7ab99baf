namespace WinRemoteDesktop
{
    /// <summary>
    /// 远程连接数据，字段名与传入的 JSON 一致
    /// </summary>
    public class ConnectData
    {
        /// <summary>
        /// 远程桌面主机IP
        /// </summary>
        public string ip { get; set; }
        /// <summary>
        /// 远程桌面端口号
        /// </summary>
        public string port { get; set; }
        /// <summary>
        /// 远程桌面主机登录用户名
        /// </summary>
        public string account { get; set; }
        /// <summary>
        /// 远程桌面主机登录用户密码
        /// </summary>
        public string password { get; set; }
        /// <summary>
        /// VD IP
        /// </summary>
        public string readl_ip { get; set; }
        /// <summary>
        /// VD名称
        /// </summary>
        public string vd_name { get; set; }
        /// <summary>
        /// VD地域
        /// </summary>
        public string region { get; set; }
        /// <summary>
        /// VD系统信息
        /// </summary>
        public string system_info { get; set; }
    }
}
