namespace COSystemLib
{
    /// <summary>
    /// 系统配置,由宿主程序设置
    /// </summary>
    public static class SysConfig
    {
        /// <summary>
        /// 主库连接字符串
        /// </summary>
        public static string ConnectionString;

        /// <summary>
        /// 历史库连接字符串
        /// </summary>
        public static string HistoryConnectionString;
    }
}
