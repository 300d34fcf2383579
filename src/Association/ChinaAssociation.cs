/*
 * Looks up WEB_Resource rows by resource kind and returns them as JSON text, or an empty string
 * when nothing matches. Each public method splices its argument into SQL after EscapeSql doubles
 * single quotes, fills a DataTable through DataSource.Query, then serializes either the whole
 * table or a list of NewsList objects.
 */
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;
using COSystemLib;

namespace HumanResourceLib.Association
{
    public class ChinaAssociation
    {

        /// <summary>
        /// Lay danh sach base tren kindCode (Tim nhung resource co kindId nam trong resourceKind co parent=kindCode)
        /// </summary>
        public string GetNewsListByKindCode(string kindCode)
        {
            // Matches resources whose kind has Parent equal to kindCode, newest CreateDate first.
            string querySql = "select KindId,ResourceId,Title,URL from WEB_Resource where KindId in (select KindId from WEB_ResourceKind where Parent='" + EscapeSql(kindCode) + "') order by CreateDate desc";

            DataTable res = new DataTable();
            DataSource.Query(querySql, null, res);

            if (res.Rows.Count > 0)
            {
                return JsonConvert.SerializeObject(res);
            }
            else
            {
                return string.Empty;
            }
        }

        public string GetNewsListByKindId(string kindId)
        {
            // Sorts by PublicDate newest first, then by TopPoint and OrderID, with nulls counted
            // as 0.
            string querySql = "select KindId,ResourceId,Title,URL from WEB_Resource where KindId in (select KindId from WEB_ResourceKind where KindId='" + EscapeSql(kindId) + "') order by PublicDate desc,ISNULL(TopPoint,0) asc,ISNULL(OrderID,0) asc";

            DataTable res = new DataTable();
            DataSource.Query(querySql, null, res);

            if (res.Rows.Count > 0)
            {
                // Only Title, URL and ResourceId are copied, so KindId is left out of the JSON.
                List<NewsList> listNewsList = new List<NewsList>();
                for (var i = 0; i < res.Rows.Count; i++)
                {
                    NewsList newsList = new NewsList();
                    newsList.Title = res.Rows[i]["Title"].ToString();
                    newsList.URL = res.Rows[i]["URL"].ToString();
                    newsList.ResourceId = res.Rows[i]["ResourceId"].ToString();

                    listNewsList.Add(newsList);
                }
                
                return JsonConvert.SerializeObject(listNewsList);
            }
            else
            {
                return string.Empty;
            }
        }

        private static string EscapeSql(string value)
        {
            // O'Brien becomes O''Brien; a null input concatenates as nothing, giving ''.
            return value == null ? null : value.Replace("'", "''");
        }
    }

    public class NewsList
    {
        public string Title { get; set; }
        public string URL { get; set; }
        public string ResourceId { get; set; }
    }
}
