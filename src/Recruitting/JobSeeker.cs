using COSystemLib.Base;
using HumanResourceLib.HumanInfo;

namespace HumanResourceLib.Recruitting
{
    /// <summary>
    /// 应聘者
    /// </summary>
    public class JobSeeker
    {
        /// <summary>
        /// 记录EHR操作日志
        /// </summary>
        /// <param name="BusinessID"></param>
        /// <param name="Summary"></param>
        /// <param name="TypeID"></param>
        /// <returns></returns>
        public ReturnCode InsertEHRLog(string BusinessID, string Summary, string TypeID)
        {
            return new SystemEHRLog().add(Summary, TypeID, BusinessID, "");
        }
    }
}
