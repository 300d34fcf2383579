/*
 * Checks that SyncWorkClassInfo sends an attendance audit to EhrServer listening on loopback.
 * Pushing answers at once with an in-progress code and finishes in the background. The test
 * therefore polls the audit log before checking what the server received and the step log.
 */
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using HumanResourceLib.WorkClass;
using KayangEhr;
using Xunit;

namespace HumanResourceLib.Tests
{
    public class WorkClassTests : DbTest
    {
        [Fact]
        public void PushesAnAttendanceAuditToTheEHR()
        {
            // Binding to port 0 makes the system pick a free port, which is read and released for
            // EhrServer to listen on.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            using EhrServer ehr = new EhrServer(port, "hr", "secret");
            // The parameter rows hold the server address and the credentials EhrServer expects.
            // Audit 7 has two shift rows, two check rows and two total rows, while audit 6's check
            // row must not be sent.
            Sql($@"INSERT INTO System_ParamValue(ParamTypeID,ParamValue,ParamValueName) VALUES('1040051374','1','http://127.0.0.1:{port}'),('1040051374','2','hr'),('1040051374','3','secret')
INSERT INTO HR_WorkClass(AuditID,UserID,Term,IS_Plan,aShift,ashiftcode) VALUES(7,1,'2026-05-01',1,N'早班','Z'),(7,2,'2026-05-01',0,N'晚班','W')
INSERT INTO HR_WorkCheck(AuditID,UserID,Term,aType,Amount,atypecode) VALUES(7,1,'2026-05-02',N'事假',4,'SJ'),(7,2,'2026-05-03',N'病假',8,'BJ'),(6,3,'2026-05-03',N'病假',8,'BJ')
INSERT INTO HR_WorkCheckTotal(AuditID,UserID,Term,Objname,objcode,xvalue) VALUES(7,1,'2026-05-31',N'迟到','CD',2),(7,2,'2026-05-31',N'早退','ZT',1)");

            var result = new SyncWorkClassInfo().PushWorkCheckInfo("7");

            Assert.Equal("2:考勤数据同步中...", result.Code + ":" + result.Summary);
            // The background push writes its success entry after the in-progress one, so a count
            // of 2 marks completion.
            Until(() => Rows("SELECT ID FROM HR_WorkCheckAuditLog").Rows.Count == 2);
            Assert.Equal(new[] { "7:2:考勤数据同步中...", "7:1:同步成功！" }, Rows("SELECT * FROM HR_WorkCheckAuditLog ORDER BY ID").Rows.Cast<DataRow>().Select(r => r["AuditID"] + ":" + r["Code"] + ":" + r["Summary"]));
            // Each of the three keys received exactly two rows, which shows audit 6's row was left
            // out.
            Assert.Equal(new[] { 2, 2, 2 }, new[] { "13", "14", "15" }.Select(f => ehr.Rows[f].Count));
            Assert.Equal("A002:李四:2026-05-03:病假", string.Join(":", new[] { "OAID", "Name", "Term", "aType" }.Select(k => (string)ehr.Rows["15"][1][k])));
            Assert.Equal("晚班:0", ehr.Rows["14"][1]["aShift"] + ":" + ehr.Rows["14"][1]["IS_Plan"]);
            var steps = Column(Rows("SELECT Summary FROM System_EHR_OperationLog WHERE BusinessID='7' ORDER BY ID"), "Summary");
            Assert.Equal(new[] { "考勤数据同步中...", "同步考勤信息,查询数据" }, steps.Take(2));
            Assert.Equal("同步成功！", steps.Last());
        }

        [Fact]
        public void ReportsAnAuditWithoutAttendance()
        {
            Sql("INSERT INTO HR_WorkClass(AuditID,UserID,Term,IS_Plan,aShift) VALUES(8,1,'2026-05-01',1,N'早班')");

            // Audit 8 has a shift row but no check rows, so the call fails with -100 and logs that
            // result once.
            var result = new SyncWorkClassInfo().SyncWorkCheckInfo("8");

            Assert.Equal("-100:考勤信息不存在!", result.Code + ":" + result.Summary);
            Assert.Equal(new[] { "8:-100:考勤信息不存在!" }, Rows("SELECT * FROM HR_WorkCheckAuditLog").Rows.Cast<DataRow>().Select(r => r["AuditID"] + ":" + r["Code"] + ":" + r["Summary"]));
        }
    }
}
