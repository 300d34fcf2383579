// Stand-in for SQL Server: runs a T-SQL batch on SQLite. It knows the T-SQL that HumanResourceLib,
// COSystemLib and db/ send, and nothing beyond: statements without semicolons, @variables, IF/ELSE,
// BEGIN...END, EXEC('...'), sp_executesql, sp_rename, stored procedures kept in the database file,
// and the rewrites that SQLite needs (WITH(NOLOCK), dbo., Name..Table, CONVERT, TOP, IDENTITY, + on strings).
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    internal sealed class TSqlBatch
    {
        /// <summary>Kind: w word, v @variable, s string (Text unquoted), n number, b [name], p punctuation.</summary>
        readonly record struct Token(char Kind, string Text);

        static readonly HashSet<string> Starters = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "SET", "IF", "ELSE", "BEGIN", "END", "EXEC", "CREATE", "ALTER"
        };

        /// <summary>
        /// SCOPE_IDENTITY becomes last_insert_rowid here, which covers the whole connection and
        /// gives 0 when nothing was inserted. SQL Server's SCOPE_IDENTITY covers only the current
        /// scope and gives NULL instead.
        /// </summary>
        static readonly Dictionary<string, string> Words = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["ISNULL"] = "IFNULL",
            ["SCOPE_IDENTITY"] = "last_insert_rowid",
            // SQLite keeps no named constraints: a column's default has no object, so object_name(cdefault) is NULL
            ["object_name"] = "",
            ["sysobjects"] = "(SELECT name AS id,name FROM main.sqlite_master WHERE type='table')",
            ["syscolumns"] = "(SELECT m.name AS id,c.name AS name,NULL AS cdefault FROM main.sqlite_master m JOIN pragma_table_info(m.name) c WHERE m.type='table')",
        };

        readonly SqlConnection connection;
        readonly DataSet results;
        readonly Dictionary<string, object> vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public int RowsAffected;

        public TSqlBatch(SqlConnection connection, DataSet results)
        {
            this.connection = connection;
            this.results = results;
        }

        public void Run(string sql, Dictionary<string, object> values)
        {
            foreach (KeyValuePair<string, object> v in values)
                vars[v.Key] = v.Value;
            List<Token> t = Tokenize(sql);
            if (t.Count > 2 && Is(t[0], "CREATE") && (Is(t[1], "PROC") || Is(t[1], "PROCEDURE")))
            {
                Sqlite("CREATE TABLE IF NOT EXISTS sys_procedures(Name TEXT PRIMARY KEY COLLATE NOCASE,Definition TEXT)", null, null);
                Sqlite("INSERT INTO sys_procedures(Name,Definition) VALUES(@name,@definition)", t[2].Text, sql);
                return;
            }
            for (int i = 0; i < t.Count;)
                Statement(t, ref i, true);
        }

        /// <summary>Runs a procedure kept by CREATE PROCEDURE with the values passed and its parameters' defaults.</summary>
        public void RunProcedure(string name, Dictionary<string, object> values)
        {
            string definition = null;
            try { definition = Sqlite("SELECT Definition FROM sys_procedures WHERE Name=@name", name, null) as string; }
            catch (SqliteException) { }
            if (definition == null)
                throw new InvalidOperationException("Could not find stored procedure '" + name + "'.");
            List<Token> t = Tokenize(definition);
            int body = IndexAt0(t, "AS", 3, t.Count);
            // OUTPUT parameters are never copied back to the caller here, unlike SQL Server.
            foreach (List<Token> p in Split(t, 3, body))
            {
                int eq = p.FindIndex(k => k.Text == "=");
                if (values.TryGetValue(p[0].Text, out object value))
                    vars[p[0].Text] = value;
                else if (eq > 0)
                    vars[p[0].Text] = Eval(p.GetRange(eq + 1, p.Count - eq - 1));
                else
                    throw new InvalidOperationException("Procedure or function '" + name + "' expects parameter '" + p[0].Text + "', which was not supplied.");
            }
            foreach (string given in values.Keys)
                if (!vars.ContainsKey(given))
                    throw new InvalidOperationException(given + " is not a parameter for procedure " + name + ".");
            for (int i = body + 1; i < t.Count;)
                Statement(t, ref i, true);
        }

        #region 语句
        void Statement(List<Token> t, ref int i, bool run)
        {
            if (Is(t[i], "BEGIN"))
            {
                for (i++; !Is(t[i], "END");)
                    Statement(t, ref i, run);
                i++;
            }
            else if (Is(t[i], "IF"))
            {
                int end = End(t, i);
                bool yes = run && Convert.ToInt64(Eval(Concat(Word("CASE WHEN"), t.GetRange(i + 1, end - i - 1), Word("THEN 1 ELSE 0 END")))) == 1;
                i = end;
                Statement(t, ref i, yes);
                if (i < t.Count && Is(t[i], "ELSE"))
                {
                    i++;
                    Statement(t, ref i, run && !yes);
                }
            }
            else
            {
                int end = End(t, i);
                if (run)
                    Simple(t.GetRange(i, end - i));
                i = end;
            }
        }

        /// <summary>Where the statement that starts at s ends: the next statement's first word at depth 0.</summary>
        static int End(List<Token> t, int s)
        {
            string kind = t[s].Text.ToUpperInvariant();
            bool open = kind == "INSERT" || kind == "UPDATE"; // INSERT awaits its SELECT or VALUES, UPDATE its SET
            int depth = 0, cases = 0;
            for (int j = s + 1; j < t.Count; j++)
            {
                Token k = t[j];
                if (k.Kind == 'p')
                    depth += k.Text == "(" ? 1 : k.Text == ")" ? -1 : 0;
                if (k.Kind != 'w' || depth > 0)
                    continue;
                if (Is(k, "CASE"))
                    cases++;
                else if (cases > 0 && Is(k, "END"))
                    cases--;
                else if (cases > 0 && Is(k, "ELSE"))
                    continue;
                else if (open && (Is(k, kind == "UPDATE" ? "SET" : "SELECT") || Is(k, "VALUES")))
                    open = false;
                else if (Starters.Contains(k.Text))
                    return j;
            }
            return t.Count;
        }

        void Simple(List<Token> s)
        {
            switch (s[0].Text.ToUpperInvariant())
            {
                // An initial value, as in DECLARE @a int = 1, is ignored here and the variable
                // stays NULL, unlike SQL Server.
                case "DECLARE":
                    foreach (Token k in s.Where(k => k.Kind == 'v'))
                        vars[k.Text] = DBNull.Value;
                    break;
                // Only SET @variable = value works here; SET options such as NOCOUNT fail, unlike
                // SQL Server.
                case "SET":
                    vars[Known(s[1].Text)] = Eval(s.GetRange(3, s.Count - 3));
                    break;
                case "SELECT" when s.Count > 2 && s[1].Kind == 'v' && s[2].Text == "=":
                    Assign(s);
                    break;
                case "SELECT":
                    Query(s);
                    break;
                case "EXEC":
                    Exec(s);
                    break;
                case "UPDATE" when IndexAt0(s, "FROM", 0, s.Count) < s.Count:
                    // UPDATE a SET ... FROM T a WHERE ...  ->  UPDATE T AS a SET ... WHERE ...
                    int from = IndexAt0(s, "FROM", 0, s.Count), where = IndexAt0(s, "WHERE", from, s.Count);
                    // Only FROM Table alias is kept here; joins or further tables before WHERE are
                    // dropped, unlike SQL Server.
                    Simple(Concat(new List<Token> { s[0], s[from + 1], new Token('w', "AS"), s[from + 2] }, s.GetRange(2, from - 2), s.GetRange(where, s.Count - where)));
                    break;
                default:
                    using (SqliteCommand cmd = Command(s))
                        RowsAffected += Math.Max(0, cmd.ExecuteNonQuery());
                    break;
            }
        }

        /// <summary>SELECT @a=x,@b=y FROM ...: each row assigns, the last one stays.</summary>
        void Assign(List<Token> s)
        {
            int from = IndexAt0(s, "FROM", 0, s.Count);
            List<string> names = new List<string>();
            List<Token> select = new List<Token> { s[0] };
            foreach (List<Token> item in Split(s, 1, from))
            {
                names.Add(Known(item[0].Text));
                if (select.Count > 1)
                    select.Add(new Token('p', ","));
                select.AddRange(item.Skip(2));
            }
            select.AddRange(s.Skip(from));
            using SqliteCommand cmd = Command(select);
            using SqliteDataReader r = cmd.ExecuteReader();
            while (r.Read())
                for (int c = 0; c < names.Count; c++)
                    vars[names[c]] = r.GetValue(c);
        }

        /// <summary>A SELECT that returns rows: one result set.</summary>
        void Query(List<Token> s)
        {
            using SqliteCommand cmd = Command(s);
            using SqliteDataReader r = cmd.ExecuteReader();
            // Every column is typed object here and holds what SQLite gives (long, double, string,
            // byte[]). SQL Server's columns come typed, such as int or datetime.
            DataTable table = new DataTable();
            for (int c = 0; c < r.FieldCount; c++)
            {
                string name = r.GetName(c), unique = name;
                for (int n = 1; unique != "" && table.Columns.Contains(unique); n++)
                    unique = name + n;
                table.Columns.Add(unique, typeof(object));
            }
            object[] row = new object[r.FieldCount];
            while (r.Read())
            {
                r.GetValues(row);
                table.Rows.Add(row);
            }
            results?.Tables.Add(table);
        }

        void Exec(List<Token> s)
        {
            TSqlBatch inner = new TSqlBatch(connection, results);
            Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (s[1].Text == "(")
            {
                inner.Run((string)Eval(s.GetRange(2, s.Count - 3)), values);
                RowsAffected += inner.RowsAffected;
                return;
            }
            // A procedure kept by CREATE PROCEDURE cannot be run by EXEC inside a batch here, only
            // through CommandType.StoredProcedure, unlike SQL Server.
            List<List<Token>> args = Split(s, 2, s.Count);
            if (Is(s[1], "sp_rename"))
            {
                // Only column renames given as 'Table.[Column]' are handled here; SQL Server's
                // sp_rename also renames tables and other objects.
                string[] column = ((string)Eval(args[0])).Split('.', 2);
                Sqlite("ALTER TABLE [" + column[0] + "] RENAME COLUMN " + Quote(column[1][1..^1]) + " TO " + Quote((string)Eval(args[1])), null, null);
            }
            else if (Is(s[1], "sp_executesql"))
            {
                // The parameter declarations in the second argument are not read here; each later
                // @name=value is passed untyped.
                foreach (List<Token> a in args.Skip(2))
                    values[a[0].Text] = Eval(a.GetRange(2, a.Count - 2));
                inner.Run((string)Eval(args[0]), values);
                RowsAffected += inner.RowsAffected;
            }
            else
                throw new InvalidOperationException("Could not find stored procedure '" + s[1].Text + "'.");
        }
        #endregion

        #region SQLite
        object Eval(List<Token> expression)
        {
            using SqliteCommand cmd = Command(Concat(Word("SELECT"), expression));
            return cmd.ExecuteScalar() ?? DBNull.Value;
        }

        object Sqlite(string sql, object name, object definition)
        {
            using SqliteCommand cmd = new SqliteCommand(sql, connection.Sqlite);
            cmd.Parameters.AddWithValue("@name", name ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@definition", definition ?? DBNull.Value);
            return cmd.ExecuteScalar();
        }

        SqliteCommand Command(List<Token> s)
        {
            SqliteCommand cmd = connection.Sqlite.CreateCommand();
            cmd.CommandText = Translate(s, cmd);
            return cmd;
        }

        /// <summary>The statement as SQLite takes it; its @variables become the command's parameters.</summary>
        string Translate(List<Token> s, SqliteCommand cmd)
        {
            StringBuilder sql = new StringBuilder();
            string limit = null;
            for (int j = 0; j < s.Count; j++)
            {
                Token k = s[j];
                Token next = j + 1 < s.Count ? s[j + 1] : default;
                if (Is(k, "WITH") && next.Text == "(" && Is(s[j + 2], "NOLOCK"))
                    j += 3;
                else if (Is(k, "dbo") && next.Text == ".")
                    j++;
                else if (k.Kind == 'w' && next.Text == "." && j + 2 < s.Count && s[j + 2].Text == ".")
                    sql.Append(connection.Schema(k.Text)).Append(s[j += 2].Text); // Name..Table -> [Name].
                else if (j == 1 && Is(k, "TOP"))
                    limit = s[++j].Text;
                else if (Is(k, "CONVERT"))
                {
                    // The style argument is ignored here, and any type without CHAR in its name
                    // becomes INTEGER. So CONVERT to datetime or decimal gives a whole number,
                    // unlike SQL Server.
                    int close = Close(s, j + 1);
                    List<List<Token>> args = Split(s, j + 2, close);
                    sql.Append("CAST(").Append(Translate(args[1], cmd)).Append(" AS ")
                       .Append(args[0][0].Text.ToUpperInvariant().Contains("CHAR") ? "TEXT" : "INTEGER").Append(") ");
                    j = close;
                }
                else if (k.Kind == 'w' && Is(next, "IDENTITY"))
                {
                    // IDENTITY's seed and step are skipped here, so keys start at 1 and rise by 1,
                    // unlike SQL Server.
                    sql.Append("INTEGER PRIMARY KEY AUTOINCREMENT "); // every IDENTITY in db/ is its table's PRIMARY KEY
                    j = Close(s, j + 2) + 2;
                }
                else
                {
                    switch (k.Kind)
                    {
                        case 's':
                            sql.Append('\'').Append(k.Text.Replace("'", "''")).Append('\'');
                            break;
                        case 'b':
                            sql.Append(Quote(k.Text[1..^1]));
                            break;
                        case 'v':
                            string name = Known(k.Text).ToLowerInvariant();
                            if (!cmd.Parameters.Contains(name))
                                cmd.Parameters.AddWithValue(name, vars[name]);
                            sql.Append(name);
                            break;
                        // Only a + beside a string literal becomes || here. A + between text
                        // columns or variables adds them as numbers in SQLite, while SQL Server
                        // joins them.
                        case 'p' when k.Text == "+" && (j > 0 && s[j - 1].Kind == 's' || next.Kind == 's'):
                            sql.Append("||");
                            break;
                        case 'w' when Words.TryGetValue(k.Text, out string word):
                            sql.Append(word);
                            break;
                        default:
                            sql.Append(k.Text);
                            break;
                    }
                    sql.Append(' ');
                }
            }
            if (limit != null)
                sql.Append(" LIMIT ").Append(limit);
            return sql.ToString();
        }
        #endregion

        #region 词法
        static List<Token> Tokenize(string sql)
        {
            List<Token> tokens = new List<Token>();
            for (int i = 0; i < sql.Length;)
            {
                char c = sql[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                    i++;
                else if (c == '-' && At(sql, i + 1) == '-')
                    i = sql.IndexOf('\n', i) < 0 ? sql.Length : sql.IndexOf('\n', i);
                else if (c == '\'' || (c == 'N' || c == 'n') && At(sql, i + 1) == '\'')
                {
                    StringBuilder text = new StringBuilder();
                    for (i = sql.IndexOf('\'', i) + 1; ; i++)
                    {
                        if (i >= sql.Length)
                            throw new InvalidOperationException("Unclosed quotation mark after the character string '" + text + "'.");
                        if (sql[i] != '\'')
                            text.Append(sql[i]);
                        else if (At(sql, i + 1) == '\'')
                            text.Append(sql[i++]);
                        else
                            break;
                    }
                    i++;
                    tokens.Add(new Token('s', text.ToString()));
                }
                else if (c == '[')
                {
                    for (i++; i < sql.Length && (sql[i] != ']' || At(sql, ++i) == ']'); i++) { } // ]] is a ] inside the name
                    tokens.Add(new Token('b', sql[start..i]));
                }
                else if (c == '@' || c == '_' || char.IsLetter(c))
                {
                    for (i++; i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_'); i++) { }
                    tokens.Add(new Token(c == '@' ? 'v' : 'w', sql[start..i]));
                }
                else if (char.IsDigit(c))
                {
                    for (i++; i < sql.Length && (char.IsDigit(sql[i]) || sql[i] == '.' && char.IsDigit(At(sql, i + 1))); i++) { }
                    tokens.Add(new Token('n', sql[start..i]));
                }
                else
                {
                    i += i + 1 < sql.Length && sql.Substring(i, 2) is "<>" or "!=" or ">=" or "<=" ? 2 : 1;
                    tokens.Add(new Token('p', sql[start..i]));
                }
            }
            return tokens;
        }

        static char At(string s, int i) => i < s.Length ? s[i] : '\0';

        /// <summary>A name as SQLite quotes it: [a]]b] reads a]b, which SQLite's [...] cannot hold.</summary>
        static string Quote(string name) => "\"" + name.Replace("]]", "]").Replace("\"", "\"\"") + "\"";

        static bool Is(Token t, string word) => t.Kind == 'w' && string.Equals(t.Text, word, StringComparison.OrdinalIgnoreCase);

        static List<Token> Word(string words) => words.Split(' ').Select(w => new Token('w', w)).ToList();

        static List<Token> Concat(params List<Token>[] parts) => parts.SelectMany(p => p).ToList();

        string Known(string name) => vars.ContainsKey(name) ? name : throw new InvalidOperationException("Must declare the scalar variable \"" + name + "\".");

        /// <summary>The ")" that closes the "(" at open.</summary>
        static int Close(List<Token> t, int open)
        {
            for (int j = open, depth = 0; ; j++)
                if (t[j].Kind == 'p' && (depth += t[j].Text == "(" ? 1 : t[j].Text == ")" ? -1 : 0) == 0)
                    return j;
        }

        /// <summary>The first word at depth 0 in [from, to), or to.</summary>
        static int IndexAt0(List<Token> t, string word, int from, int to)
        {
            for (int j = from, depth = 0; j < to; j++)
            {
                if (t[j].Kind == 'p')
                    depth += t[j].Text == "(" ? 1 : t[j].Text == ")" ? -1 : 0;
                else if (depth == 0 && Is(t[j], word))
                    return j;
            }
            return to;
        }

        /// <summary>The items of [from, to) between commas at depth 0.</summary>
        static List<List<Token>> Split(List<Token> t, int from, int to)
        {
            List<List<Token>> items = new List<List<Token>>();
            for (int j = from, depth = 0, start = from; j <= to; j++)
            {
                if (j < to && t[j].Kind == 'p')
                    depth += t[j].Text == "(" ? 1 : t[j].Text == ")" ? -1 : 0;
                if ((j == to || depth == 0 && t[j].Kind == 'p' && t[j].Text == ",") && j > start)
                {
                    items.Add(t.GetRange(start, j - start));
                    start = j + 1;
                }
            }
            return items;
        }
        #endregion
    }
}
