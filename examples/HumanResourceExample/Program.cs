// Example: makes the HR and history databases in a folder from db/ (on the SQL Server stand-in), adds a
// department, a user with that department's rights and a few settings rows, signs the user in, and runs
// a few of the library's calls, printing what comes back.
//   dotnet run --project examples/HumanResourceExample -- <folder>
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using COSystemLib;
using COSystemLib.Ado;
using COSystemLib.Base;
using HumanResourceLib.Salary;

// Without an argument, the folder is hr-example under the current directory.
string folder = Path.GetFullPath(args.Length > 0 ? args[0] : "hr-example");
Directory.CreateDirectory(folder);
foreach (string name in new[] { "HumanResource", "HumanResourceHistory" })
{
    // Old database files are removed first, so the schema scripts always run on empty databases.
    // The folder already exists by this point, so deleting a missing file does nothing.
    File.Delete(Path.Combine(folder, name + ".db"));
    SqlConnection cnn = new SqlConnection("Data Source=" + folder + ";Initial Catalog=" + name);
    cnn.Open();
    // Scripts split on lines that hold only GO. The pattern is case-sensitive, so only an
    // upper-case GO separates batches, and each piece runs as its own command.
    foreach (string batch in Regex.Split(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "db", name + ".sql")), @"^\s*GO\s*$", RegexOptions.Multiline))
        new SqlCommand(batch, cnn).ExecuteNonQuery();
    cnn.Close();
}
// These must be set before any library call, since every DataSource call reads
// SysConfig.ConnectionString.
SysConfig.ConnectionString = "Data Source=" + folder + ";Initial Catalog=HumanResource";
SysConfig.HistoryConnectionString = "Data Source=" + folder + ";Initial Catalog=HumanResourceHistory";
// All seed rows go in one batch. The ID 1 used for the department and the user assumes these are
// the first rows in the fresh tables.
Print("Rows", DataSource.Execute(@"INSERT INTO System_Department(DepartmentName,AncestorName,OrderStr,OrderID) VALUES(N'财务部',N'总部/财务部','01',1)
INSERT INTO System_Users(UserName,DepartmentID,Business,Post,OAID) VALUES(N'张三',1,'1','1','A001'),(N'李四',1,'1','2','A002')
INSERT INTO System_UserDepartmentRight(UserID,DepartmentID) VALUES(1,1)
INSERT INTO System_ParamValue(ParamTypeID,ParamValue,ParamValueName,OrderID) VALUES('30','1',N'会计',1),('30','2',N'出纳',2),('10400501','1',N'财务',1)"));
// Signing in means setting SystemUsers; later log and audit rows record these values.
SystemUsers.UserID = 1;
SystemUsers.UserHostAddress = "127.0.0.1";

SalaryMonthAdditional additional = new SalaryMonthAdditional();
// The save strings use the format that PublicFunction.Str2HashTable reads: name, η, value, with ξ
// between fields.
Print("Save 绩效奖金", additional.Save("AdditionalSetNameη绩效奖金ξOrderIDη1"));
Print("Save 餐补", additional.Save("AdditionalSetNameη餐补ξOrderIDη2"));
Print("Stop 餐补", additional.Stop(2, 1));
Print("QueryAdditional", additional.QueryAdditional(""));
// The out argument declares total here, and cost.Query below reuses it.
Print("Employees of 2026-05 (none yet: all employees)", additional.Query(" AND A.SalaryMonth='2026-05'", "", "2026-05", 10, 0, "", out int total), total);

SalaryOverallCost cost = new SalaryOverallCost();
Print("Save 社保", cost.Save("OverallCostNameη社保ξOrderIDη1ξStatusη1"));
Print("SaveDep 2026-01-01", cost.SaveDep(new Hashtable { ["DepartmentID"] = 1, ["StartDate"] = "2026-01-01", ["社保"] = 1200 }));
Print("SaveDep 2026-06-01", cost.SaveDep(new Hashtable { ["DepartmentID"] = 1, ["StartDate"] = "2026-06-01", ["社保"] = 1350 }));
Print("Departments' overall cost", cost.Query("", 10, 0, "", out total), total);

static void Print(string title, object result, int total = -1)
{
    // A total below 0, the default, prints no total. result must be a ReturnCode or a DataTable,
    // and NULL columns are left out of each printed row.
    Console.WriteLine("== " + title + (total < 0 ? "" : " (total " + total + ")"));
    if (result is ReturnCode code)
        Console.WriteLine("   Code " + code.Code + " " + code.Summary);
    else
        foreach (DataRow row in ((DataTable)result).Rows)
            Console.WriteLine("   " + string.Join(", ", row.Table.Columns.Cast<DataColumn>().Where(c => row[c] != DBNull.Value).Select(c => c.ColumnName + "=" + row[c])));
}
