/*
 * Turns database values into strings, numbers or formatted dates, giving a fixed fallback instead
 * of throwing. Every converter goes through CNullToStr first, so null and DBNull become "" and
 * then 0 or "". For example, CNullToInt("12") gives 12, while "12.5", "abc" and DBNull all give 0.
 * CNullToDate parses with the current culture.
 */
using System;

namespace COSystemLib.Base
{
    /// <summary>
    /// 值转换
    /// </summary>
    public static class PublicFuction
    {
        /// <summary>
        /// null或DBNull为空
        /// </summary>
        public static string CNullToStr(object Value)
        {
            return Value == null || Value == DBNull.Value ? "" : Value.ToString();
        }

        /// <summary>
        /// 非整数为0
        /// </summary>
        public static int CNullToInt(object Value)
        {
            int result;
            return int.TryParse(CNullToStr(Value), out result) ? result : 0;
        }

        /// <summary>
        /// 非整数为0
        /// </summary>
        public static long CNullToInt64(object Value)
        {
            long result;
            return long.TryParse(CNullToStr(Value), out result) ? result : 0;
        }

        /// <summary>
        /// 按格式输出日期,非日期为空
        /// </summary>
        public static string CNullToDate(object Value, string Format)
        {
            DateTime result;
            return DateTime.TryParse(CNullToStr(Value), out result) ? result.ToString(Format) : "";
        }
    }
}
