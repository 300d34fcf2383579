/*
 * Builds INSERT and UPDATE text from a Hashtable of column name to value, writing every value as a
 * quoted literal through Literal. It also parses the ξ/η save string into such a Hashtable. Each
 * statement ends in a newline, so several stay apart when they are joined into one batch.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;

namespace COSystemLib.Base
{
    /// <summary>
    /// SQL生成
    /// </summary>
    public static class PublicFunction
    {
        /// <summary>
        /// 新增语句
        /// </summary>
        public static string GetInsertSql1(Hashtable ht, string TableName)
        {
            StringBuilder fields = new StringBuilder();
            StringBuilder values = new StringBuilder();
            // Names and values come from the same pass over the Hashtable, so they line up even
            // though its order is not defined.
            foreach (DictionaryEntry de in ht)
            {
                fields.Append(fields.Length > 0 ? "," : "").Append("[" + de.Key + "]");
                values.Append(values.Length > 0 ? "," : "").Append(Literal(de.Value));
            }
            return " INSERT INTO " + TableName + "(" + fields + ") VALUES(" + values + ") \n";
        }

        /// <summary>
        /// 新增语句,@ID为新记录的ID
        /// </summary>
        public static string GetInsertSql(Hashtable ht, string TableName)
        {
            // @ID is declared inside the same text, so statements appended after this one in the
            // batch can read the new row's identity.
            return " Declare @ID bigint \n" + GetInsertSql1(ht, TableName) + " SET @ID=SCOPE_IDENTITY() \n";
        }

        /// <summary>
        /// 修改语句
        /// </summary>
        public static string GetUpdateSql(Hashtable ht, string TableName, long ID)
        {
            StringBuilder sets = new StringBuilder();
            foreach (DictionaryEntry de in ht)
            {
                sets.Append(sets.Length > 0 ? "," : "").Append("[" + de.Key + "]=" + Literal(de.Value));
            }
            // ID is a number and goes in unquoted, so ID 7 gives WHERE ID=7.
            return " UPDATE " + TableName + " SET " + sets + " WHERE ID=" + ID + " \n";
        }

        /// <summary>
        /// 每项为一个@参数
        /// </summary>
        public static ParameterList Hashtable2Pl(Hashtable ht)
        {
            ParameterList pl = new ParameterList();
            foreach (DictionaryEntry de in ht)
            {
                // Every parameter is declared VarChar whatever the type of its value, and is named
                // @ plus its key, so key Name gives @Name.
                pl.addParameter("@" + de.Key, SqlDbType.VarChar, 0, de.Value);
            }
            return pl;
        }

        /// <summary>
        /// 保存字符串转Hashtable:字段间以ξ分隔,字段名与值以η分隔
        /// </summary>
        public static Hashtable Str2HashTable(string SaveString)
        {
            Hashtable ht = new Hashtable();
            // "AηxξBηξηzξCηpηq" gives A=x and B="". "ηz" has no name and "Cηpηq" has two η, so
            // both are dropped. A repeated name keeps its last value.
            foreach (string field in SaveString.Split('ξ'))
            {
                string[] pair = field.Split('η');
                if (pair.Length == 2 && pair[0] != "")
                {
                    ht[pair[0]] = pair[1];
                }
            }
            return ht;
        }

        private static string Literal(object Value)
        {
            // null and DBNull become a bare NULL. Anything else is quoted, numbers too (5 gives
            // N'5'), dates are written as yyyy-MM-dd HH:mm:ss, and each ' is doubled, so a'b gives
            // N'a''b'.
            if (Value == null || Value == DBNull.Value)
            {
                return "NULL";
            }
            string text = Value is DateTime ? ((DateTime)Value).ToString("yyyy-MM-dd HH:mm:ss") : Value.ToString();
            return "N'" + text.Replace("'", "''") + "'";
        }
    }
}
