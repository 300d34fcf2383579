/*
 * Each test gets its own temporary folder of databases built from the db scripts, static config
 * pointed at them, a signed-in user, and seed rows for departments, users and parameters. Helpers
 * run SQL, read tables, pull a column as strings and poll for background work.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using COSystemLib;
using COSystemLib.Ado;
using COSystemLib.BPMWorkFlow;
using Xunit;

// SysConfig and SystemUsers are static: every test runs in one collection, one at a time.
[assembly: CollectionBehavior(CollectionBehavior.CollectionPerAssembly)]

namespace HumanResourceLib.Tests
{
    /// <summary>Each test gets new databases made from db/ in a temporary folder, with user 1 signed in.</summary>
    public abstract class DbTest
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a fresh folder and sees no
        /// other test's data.
        /// </summary>
        protected readonly string Folder = Directory.CreateTempSubdirectory("hr").FullName;

        protected DbTest()
        {
            SysConfig.ConnectionString = "Data Source=" + Folder + ";Initial Catalog=HumanResource";
            SysConfig.HistoryConnectionString = "Data Source=" + Folder + ";Initial Catalog=HumanResourceHistory";
            BPMDBSetting.DBName = "BPM";
            // Each script is split on lines holding only GO, a batch separator that SQL itself
            // does not accept, and each batch runs alone; the split is case-sensitive.
            foreach (string name in new[] { "HumanResource", "HumanResourceHistory", "BPM" })
                foreach (string batch in Regex.Split(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "db", name + ".sql")), @"^\s*GO\s*$", RegexOptions.Multiline))
                    Sql(batch, name);
            // The code under test records this user as creator and this address in its logs, as
            // the EHR log test checks.
            SystemUsers.UserID = 1;
            SystemUsers.UserHostAddress = "127.0.0.1";
            // Departments get IDs 1 and 2; users 1 and 3 are in department 1 and user 2 is in
            // department 2. User 1 holds a right on department 1 only, and the second parameter
            // row names business value 1, which every seeded user holds.
            Sql(@"INSERT INTO System_Department(DepartmentName,AncestorName,OrderStr) VALUES(N'财务部',N'总部/财务部','01'),(N'人事部',N'总部/人事部','02')
INSERT INTO System_Users(UserName,DepartmentID,Workdate,Business,Post,PostTitle,CertificateName,OAID) VALUES
 (N'张三',1,'2020-01-01','1','1',N'会计',N'身份证','A001'),(N'李四',2,'2021-01-01','1','1',N'专员',N'身份证','A002'),(N'王五',1,'2022-01-01','1','1',N'出纳',N'护照','A003')
INSERT INTO System_UserDepartmentRight(UserID,DepartmentID) VALUES(1,1)
INSERT INTO System_ParamValue(ParamTypeID,ParamValue,ParamValueName,OrderID) VALUES('30','1',N'会计岗',1),('10400501','1',N'财务',1)");
        }

        /// <summary>Runs a batch on the HR database, or on the database named.</summary>
        protected void Sql(string sql, string database = "HumanResource")
        {
            // Each call opens its own connection, so calls share no transaction.
            SqlConnection cnn = new SqlConnection("Data Source=" + Folder + ";Initial Catalog=" + database);
            cnn.Open();
            new SqlCommand(sql, cnn).ExecuteNonQuery();
            cnn.Close();
        }

        protected DataTable Rows(string sql, string database = "HumanResource")
        {
            SqlConnection cnn = new SqlConnection("Data Source=" + Folder + ";Initial Catalog=" + database);
            cnn.Open();
            DataTable dt = new DataTable();
            new SqlDataAdapter(new SqlCommand(sql, cnn)).Fill(dt);
            cnn.Close();
            return dt;
        }

        /// <summary>
        /// Convert.ToString turns DBNull into an empty string, so NULL cells compare equal to "".
        /// </summary>
        protected static string[] Column(DataTable dt, string name) =>
            dt.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[name])).ToArray();

        /// <summary>Waits for a background task's result.</summary>
        protected static void Until(Func<bool> done)
        {
            // Polls every 100 ms, up to 300 times (about 30 seconds); the final Assert fails the
            // test if the condition never became true.
            for (int i = 0; i < 300 && !done(); i++)
                Thread.Sleep(100);
            Assert.True(done());
        }
    }
}
