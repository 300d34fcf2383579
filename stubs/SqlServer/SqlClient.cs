// Stand-in for SQL Server's client System.Data.SqlClient: only the members that COSystemLib and
// HumanResourceLib call. "Data Source=<folder>;Initial Catalog=<name>" is the SQLite file
// <folder>/<name>.db, and each command's T-SQL runs through TSqlBatch.
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public sealed class SqlConnection : IDisposable
    {
        readonly string folder, catalog;
        readonly HashSet<string> attached = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        internal SqliteConnection Sqlite;

        public SqlConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            folder = (string)builder["Data Source"];
            catalog = (string)builder["Initial Catalog"];
        }

        public void Open()
        {
            // Opening an already open connection starts a new SQLite connection here, unlike
            // SqlConnection, which throws.
            Sqlite = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Path.Combine(folder, catalog + ".db"), Pooling = false }.ToString());
            Sqlite.Open();
            // GETDATE returns text here, unlike SQL Server, where it returns a datetime.
            Sqlite.CreateFunction("getdate", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            Sqlite.CreateFunction("quotename", (string name) => name == null ? null : "[" + name.Replace("]", "]]") + "]");
            attached.Clear();
        }

        public void Close()
        {
            Sqlite?.Dispose();
            Sqlite = null;
        }

        public void Dispose() => Close();

        /// <summary>The schema under which SQLite reaches database <paramref name="name"/> (Name..Table).</summary>
        internal string Schema(string name)
        {
            if (string.Equals(name, catalog, StringComparison.OrdinalIgnoreCase))
                return "main";
            if (attached.Add(name))
            {
                SqliteCommand attach = new SqliteCommand("ATTACH DATABASE @file AS [" + name + "]", Sqlite);
                attach.Parameters.AddWithValue("@file", Path.Combine(folder, name + ".db"));
                attach.ExecuteNonQuery();
            }
            return "[" + name + "]";
        }
    }

    public sealed class SqlParameter
    {
        internal readonly string ParameterName;

        /// <summary>
        /// The type and size are dropped here, so Value reaches SQLite unconverted, unlike
        /// SqlClient, which converts it to the SqlDbType.
        /// </summary>
        public SqlParameter(string parameterName, SqlDbType dbType, int size)
        {
            ParameterName = parameterName;
        }

        public object Value { get; set; }
    }

    public sealed class SqlCommand
    {
        readonly string text;
        readonly SqlConnection connection;

        public SqlCommand(string cmdText, SqlConnection connection)
        {
            text = cmdText;
            this.connection = connection;
        }

        public CommandType CommandType { get; set; } = CommandType.Text;

        public List<SqlParameter> Parameters { get; } = new List<SqlParameter>();

        public int ExecuteNonQuery() => Run(null);

        internal int Run(DataSet results)
        {
            // Failures throw InvalidOperationException or SqliteException here, never
            // SqlException.
            if (connection.Sqlite == null)
                throw new InvalidOperationException("ExecuteNonQuery requires an open and available Connection.");
            TSqlBatch batch = new TSqlBatch(connection, results);
            Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (SqlParameter p in Parameters)
                values[p.ParameterName] = p.Value ?? DBNull.Value;
            if (CommandType == CommandType.StoredProcedure)
                batch.RunProcedure(text, values);
            else
                batch.Run(text, values);
            return batch.RowsAffected;
        }
    }

    public sealed class SqlDataAdapter
    {
        readonly SqlCommand command;

        public SqlDataAdapter(SqlCommand selectCommand)
        {
            command = selectCommand;
        }

        /// <summary>Each result set of the batch becomes one table of the DataSet.</summary>
        public int Fill(DataSet dataSet)
        {
            int before = dataSet.Tables.Count;
            command.Run(dataSet);
            return dataSet.Tables.Count - before;
        }

        /// <summary>The first result set of the batch fills the table.</summary>
        public int Fill(DataTable dataTable)
        {
            DataSet results = new DataSet();
            command.Run(results);
            if (results.Tables.Count > 0)
                dataTable.Merge(results.Tables[0]);
            return dataTable.Rows.Count;
        }
    }
}
