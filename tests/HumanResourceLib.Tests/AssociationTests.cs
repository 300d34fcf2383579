/*
 * Checks the two JSON news lists. By kind code, it gathers news from a kind's child kinds; by kind
 * ID, it lists one kind's news with only Title, URL and ResourceId. Both return an empty string,
 * not an empty array, when nothing matches.
 */
using System.Linq;
using HumanResourceLib.Association;
using Newtonsoft.Json.Linq;
using Xunit;

namespace HumanResourceLib.Tests
{
    public class AssociationTests : DbTest
    {
        public AssociationTests()
        {
            // Kind o'k has a quote, doubled in the SQL, so the lookups are tried with a quoted ID.
            Sql(@"INSERT INTO WEB_ResourceKind(KindId,Parent,KindName) VALUES('news','',N'新闻'),('notice','news',N'通知'),('o''k','news',N'动态')
INSERT INTO WEB_Resource(KindId,Title,URL,CreateDate,PublicDate,TopPoint,OrderID) VALUES
 ('notice',N'通知一','/n/1','2026-01-01','2026-01-01',NULL,NULL),('o''k',N'动态一','/d/1','2026-03-01','2026-03-01',1,1),
 ('news',N'总览','/a/1','2026-04-01','2026-04-01',NULL,NULL),('notice',N'通知二','/n/2','2026-02-01','2026-01-01',2,1)");
        }

        [Fact]
        public void ListsNewsOfTheChildKinds()
        {
            var json = JArray.Parse(new ChinaAssociation().GetNewsListByKindCode("news"));

            // The 总览 item filed directly under news is left out; the three child-kind items come
            // in creation-date order, newest first.
            Assert.Equal(new[] { "动态一", "通知二", "通知一" }, json.Select(n => (string)n["Title"]));
            Assert.Equal("o'k", (string)json[0]["KindId"]);
            // notice has no child kinds, so the result is empty.
            Assert.Equal("", new ChinaAssociation().GetNewsListByKindCode("notice"));
        }

        [Fact]
        public void ListsNewsOfOneKind()
        {
            var json = JArray.Parse(new ChinaAssociation().GetNewsListByKindId("notice"));

            Assert.Equal(new[] { "通知一", "通知二" }, json.Select(n => (string)n["Title"]));
            Assert.Equal(new[] { "Title", "URL", "ResourceId" }, ((JObject)json[0]).Properties().Select(p => p.Name));
            Assert.Equal("/n/1", (string)json[0]["URL"]);
            Assert.Single(JArray.Parse(new ChinaAssociation().GetNewsListByKindId("o'k")));
            Assert.Equal("", new ChinaAssociation().GetNewsListByKindId("none"));
        }
    }
}
