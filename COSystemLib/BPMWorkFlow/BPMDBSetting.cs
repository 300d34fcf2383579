namespace COSystemLib.BPMWorkFlow
{
    /// <summary>
    /// BPM流程库设置,由宿主程序设置
    /// </summary>
    public static class BPMDBSetting
    {
        /// <summary>
        /// BPM库名,以 DBName..表名 访问
        /// </summary>
        public static string DBName;
    }
}
