namespace COSystemLib
{
    /// <summary>
    /// 业务类基类
    /// </summary>
    public class BusinessBase
    {
        /// <param name="tableName">业务主表</param>
        public BusinessBase(string tableName) { }
    }
}
