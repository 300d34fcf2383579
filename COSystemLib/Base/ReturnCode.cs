/*
 * Code stays 0 and Summary null until they are set; after a success, Database.Run leaves Summary
 * null.
 */
namespace COSystemLib.Base
{
    /// <summary>
    /// 返回结果:成功Code为1,数据库错误Code为负数,Summary为信息
    /// </summary>
    public class ReturnCode
    {
        public int Code;

        public string Summary;
    }
}
