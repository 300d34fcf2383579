/*
 * A process-wide current user shared by every caller: UserID is 0 and UserHostAddress null until
 * the host sets them.
 */
namespace COSystemLib.Ado
{
    /// <summary>
    /// 当前登录用户,由宿主程序设置
    /// </summary>
    public static class SystemUsers
    {
        public static long UserID;

        public static string UserHostAddress;
    }
}
