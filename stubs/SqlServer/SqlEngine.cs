// Stand-in for SQL Server (SQL Server cannot run on this Linux/Mono machine): the database side.
// Keeps all data in one SQLite file (Mono.Data.Sqlite), creates it from the schema script,
// stores CREATE PROCEDURE batches in the table __procedures and runs their bodies on call,
// runs statements with their @parameters bound, types result columns from the stored
// columns' declared types and turns SQLite errors into SQL Server error numbers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    enum ColKind { VarChar, NVarChar, Int, BigInt, Float, DateTime, Date, Bit }

    class Column { public string Name; public ColKind Kind; public int MaxBytes; } // MaxBytes -1 = (max)

    // A request parameter. Type: varchar, nvarchar, int, float, datetime, date or bit.
    // Value: string, long, double, DateTime, bool or null. Default: sent with status 0x02.
    class Param { public string Name, Type, Decl; public object Value; public bool Default; }

    // One statement's outcome: a result set (Columns/Rows), a DONE count, or an error.
    class Result
    {
        public List<Column> Columns; public List<object[]> Rows;
        public byte Command; public long Count = -1; // -1: no row count
        public SqlError Error;
    }

    class SqlError : Exception
    {
        public int Number; public byte Class; public string Procedure = "";
        public SqlError(int number, int cls, string message) : base(message) { Number = number; Class = (byte)cls; }
    }

    class SqlEngine
    {
        const RegexOptions RX = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly string[] DateFormats = { "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm", "yyyy-MM-dd",
            "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm" };
        readonly SqliteConnection db;
        readonly object gate = new object(); // one SQLite connection, one request at a time

        public SqlEngine(string dataFile, string schemaFile)
        {
            bool create = !File.Exists(dataFile);
            if (create && !File.Exists(schemaFile)) throw new Exception("schema script not found: " + schemaFile);
            db = new SqliteConnection("Data Source=" + dataFile);
            db.Open();
            // Procedures are kept as text in __procedures, an ordinary table that queries can read
            // or change like any other. SQL Server keeps them in its system catalog instead.
            NonQuery("CREATE TABLE IF NOT EXISTS __procedures (Name varchar(128) NOT NULL PRIMARY KEY COLLATE NOCASE, " +
                     "Params varchar(4000) NULL, Body varchar(8000) NULL)");
            if (!create) return;
            try
            {
                NonQuery("BEGIN");
                foreach (string batch in SplitGo(File.ReadAllText(schemaFile)))
                {
                    Result err = RunBatch(batch).FirstOrDefault(r => r.Error != null);
                    if (err != null) throw new Exception("schema batch failed: " + err.Error.Message + "\n" + batch);
                }
                NonQuery("COMMIT");
            }
            catch
            {
                db.Close();
                File.Delete(dataFile);
                throw;
            }
        }

        // ---- entry points (one at a time) ----

        public List<Result> RunBatch(string sql) { return Guarded(res => Run(sql, new List<Param>(), null, res)); }

        public List<Result> RunExecuteSql(string stmt, string decls, List<Param> ps)
        {
            return Guarded(res => Run(stmt, ps, "(" + decls + ")" + stmt, res));
        }

        public List<Result> RunProcedure(string name, List<Param> args) { return Guarded(res => Procedure(name, args, res)); }

        List<Result> Guarded(Action<List<Result>> work)
        {
            var res = new List<Result>();
            // Only one request runs at a time across all connections, because they share a single
            // SQLite connection; SQL Server runs requests from different connections in parallel.
            lock (gate)
            {
                try { work(res); }
                catch (SqlError e) { res.Add(new Result { Error = e }); }
            }
            return res;
        }

        // ---- batches, procedures ----

        static IEnumerable<string> SplitGo(string script)
        {
            var sb = new StringBuilder();
            foreach (string line in script.Replace("\r\n", "\n").Split('\n'))
            {
                if (line.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase)) { yield return sb.ToString(); sb.Clear(); }
                else sb.Append(line).Append('\n');
            }
            if (StripComments(sb.ToString()).Length > 0) yield return sb.ToString();
        }

        void Run(string sql, List<Param> ps, string paramQuery, List<Result> res)
        {
            string head = StripComments(sql);
            if (Regex.IsMatch(head, @"^CREATE\s+PROC(EDURE)?\b", RX)) { CreateProcedure(head); res.Add(new Result()); return; }
            foreach (string part in SplitTop(sql, ';'))
            {
                string s = StripComments(part);
                if (s.Length > 0) Statement(s, ps, paramQuery, res);
            }
        }

        void CreateProcedure(string text)
        {
            Match m = Regex.Match(text, @"^CREATE\s+PROC(?:EDURE)?\s+([\w\.\[\]]+)\s*(.*?)\s*\bAS\b\s*(.*)$", RX);
            if (!m.Success) throw new SqlError(102, 15, "Incorrect syntax near 'PROCEDURE'.");
            string name = Unbracket(m.Groups[1].Value), pars = m.Groups[2].Value.Trim(), body = m.Groups[3].Value.Trim();
            if (pars.StartsWith("(") && pars.EndsWith(")")) pars = pars.Substring(1, pars.Length - 2);
            Match be = Regex.Match(body, @"^BEGIN\b(.*)\bEND\s*;?$", RX);
            if (be.Success) body = be.Groups[1].Value.Trim();
            if (FindProcedure(name) != null) throw new SqlError(2714, 16, "There is already an object named '" + name + "' in the database.");
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = "INSERT INTO __procedures (Name, Params, Body) VALUES (@n, @p, @b)";
                cmd.Parameters.Add(new SqliteParameter("@n", name));
                cmd.Parameters.Add(new SqliteParameter("@p", pars));
                cmd.Parameters.Add(new SqliteParameter("@b", body));
                cmd.ExecuteNonQuery();
            }
        }

        string[] FindProcedure(string name)
        {
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = "SELECT Name, Params, Body FROM __procedures WHERE Name = @n";
                cmd.Parameters.Add(new SqliteParameter("@n", name));
                using (var r = cmd.ExecuteReader())
                    return r.Read() ? new[] { r.GetString(0), r.GetString(1), r.GetString(2) } : null;
            }
        }

        // Binds the call's arguments by name, case-insensitive, to the declared parameters and
        // runs the body's statements with them.
        void Procedure(string callName, List<Param> args, List<Result> res)
        {
            string[] proc = FindProcedure(Unbracket(callName));
            if (proc == null) throw new SqlError(2812, 16, "Could not find stored procedure '" + callName + "'.");
            var decls = new List<Param>();
            foreach (string d in SplitTop(proc[1], ','))
            {
                Match m = Regex.Match(d.Trim(), @"^(@\w+)\s+(.*)$", RX);
                if (m.Success) decls.Add(new Param { Name = m.Groups[1].Value, Decl = m.Groups[2].Value.Trim(), Default = true });
            }
            foreach (Param a in args)
            {
                string an = a.Name.StartsWith("@") ? a.Name : "@" + a.Name;
                Param d = decls.FirstOrDefault(x => x.Name.Equals(an, StringComparison.OrdinalIgnoreCase));
                if (d == null) throw new SqlError(8145, 16, an + " is not a parameter for procedure " + proc[0] + ".");
                if (!a.Default) { d.Value = a.Value; d.Type = a.Type; d.Default = false; }
            }
            // Every declared parameter counts as required here, even one declared with "= value".
            // SQL Server lets a caller leave out a parameter that has a default in its
            // declaration.
            Param missing = decls.FirstOrDefault(d => d.Default);
            if (missing != null)
                throw new SqlError(201, 16, "Procedure or function '" + proc[0] + "' expects parameter '" + missing.Name + "', which was not supplied.") { Procedure = proc[0] };
            try
            {
                foreach (string part in SplitTop(proc[2], ';'))
                    if (StripComments(part).Length > 0) Statement(StripComments(part), decls, null, res);
            }
            catch (SqlError e) { e.Procedure = proc[0]; throw; }
        }

        // ---- one statement ----

        void Statement(string s, List<Param> ps, string paramQuery, List<Result> res)
        {
            string table = TableOf(s);
            Dictionary<string, string> cols = table == null ? new Dictionary<string, string>() : ColumnTypes(table);
            Dictionary<string, string> target = TargetColumns(s, cols); // parameter -> column
            string verb = Regex.Match(s, @"^\w+").Value.ToUpperInvariant();
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = s;
                foreach (string name in UsedParameters(s))
                {
                    Param p = ps.FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
                    if (p == null) throw new SqlError(137, 15, "Must declare the scalar variable \"" + name + "\".");
                    if (p.Default)
                        throw new SqlError(8178, 16, "The parameterized query '" + paramQuery + "' expects the parameter '" + p.Name + "', which was not supplied.");
                    string col, decl = null;
                    if (target.TryGetValue(name, out col)) decl = cols[col];
                    cmd.Parameters.Add(new SqliteParameter(name, ToSqlite(p, decl ?? p.Decl)));
                }
                try
                {
                    using (var r = cmd.ExecuteReader())
                    {
                        if (r.FieldCount > 0) { res.Add(ReadResult(r)); return; }
                        r.Close();
                        byte c = (byte)(verb == "INSERT" ? 0xC3 : verb == "DELETE" ? 0xC4 : verb == "UPDATE" ? 0xC5 : 0);
                        res.Add(new Result { Command = c, Count = c != 0 ? Math.Max(0, r.RecordsAffected) : -1 });
                    }
                }
                catch (SqliteException e) { throw MapError(e, verb, target, ps); }
            }
        }

        static object ToSqlite(Param p, string decl)
        {
            if (p.Value == null) return DBNull.Value;
            if (p.Value is bool) return (bool)p.Value ? 1L : 0L;
            if (!(p.Value is DateTime)) return p.Value;
            string d = (decl ?? "").Trim().ToLowerInvariant();
            bool dateOnly = d == "date" || (!d.Contains("date") && !d.Contains("time") && p.Type == "date");
            // DateTime values are stored truncated to whole milliseconds. SQL Server's datetime
            // type rounds to steps of about 1/300 second instead.
            return ((DateTime)p.Value).ToString(dateOnly ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss.fff", Inv);
        }

        SqlError MapError(SqliteException e, string verb, Dictionary<string, string> target, List<Param> ps)
        {
            string msg = e.Message.Replace("\r", "").Split('\n').Last().Trim();
            Match m;
            if ((m = Regex.Match(msg, @"UNIQUE constraint failed: (\w+)\.(\w+)")).Success)
            {
                string t = m.Groups[1].Value, col = m.Groups[2].Value;
                object pkv = Scalar("SELECT pk FROM pragma_table_info('" + t + "') WHERE name = '" + col + "'");
                bool pk = pkv is long && (long)pkv > 0;
                string pname = target.Where(kv => kv.Value.Equals(col, StringComparison.OrdinalIgnoreCase)).Select(kv => kv.Key).FirstOrDefault();
                Param p = pname == null ? null : ps.FirstOrDefault(x => x.Name.Equals(pname, StringComparison.OrdinalIgnoreCase));
                string val = p == null ? "" : " The duplicate key value is (" + (p.Value == null ? "<NULL>" : ToSqlite(p, null).ToString()) + ").";
                // The constraint name is built as PK_ or UQ_ plus the table name. SQL Server
                // reports the constraint's actual name.
                return new SqlError(2627, 14, "Violation of " + (pk ? "PRIMARY KEY constraint 'PK_" : "UNIQUE KEY constraint 'UQ_") + t +
                    "'. Cannot insert duplicate key in object 'dbo." + t + "'." + val);
            }
            // The database name HPLDB is fixed in this message. SQL Server names the database the
            // statement actually ran in.
            if ((m = Regex.Match(msg, @"NOT NULL constraint failed: (\w+)\.(\w+)")).Success)
                return new SqlError(515, 16, "Cannot insert the value NULL into column '" + m.Groups[2].Value + "', table 'HPLDB.dbo." +
                    m.Groups[1].Value + "'; column does not allow nulls. " + (verb == "UPDATE" ? "UPDATE" : "INSERT") + " fails.");
            if ((m = Regex.Match(msg, @"no such table: (\S+)")).Success) return new SqlError(208, 16, "Invalid object name '" + m.Groups[1].Value + "'.");
            if ((m = Regex.Match(msg, @"no such column: (\S+)")).Success) return new SqlError(207, 16, "Invalid column name '" + m.Groups[1].Value + "'.");
            if ((m = Regex.Match(msg, "near \"(.*)\": syntax error")).Success) return new SqlError(102, 15, "Incorrect syntax near '" + m.Groups[1].Value + "'.");
            if ((m = Regex.Match(msg, @"table (\S+) already exists")).Success) return new SqlError(2714, 16, "There is already an object named '" + m.Groups[1].Value + "' in the database.");
            // Any other SQLite error becomes number 50000 with SQLite's own text. SQL Server uses
            // that number for ad hoc RAISERROR messages, not for its engine errors.
            return new SqlError(50000, 16, msg);
        }

        // ---- reading results: raw SQLite values converted by the column's declared type ----

        Result ReadResult(SqliteDataReader r)
        {
            int n = r.FieldCount;
            var rows = new List<object[]>();
            var hint = new int[n];
            while (r.Read())
            {
                var row = new object[n];
                for (int i = 0; i < n; i++) row[i] = Raw(r, i, ref hint[i]);
                rows.Add(row);
            }
            var columns = new List<Column>();
            for (int i = 0; i < n; i++)
            {
                string decl = (r.GetDataTypeName(i) ?? "").Trim().ToLowerInvariant(), name = r.GetName(i);
                if (decl == "" && !Regex.IsMatch(name, @"^[A-Za-z_][\w@#$]*$")) name = ""; // unnamed expression
                var c = new Column { Name = name };
                bool typed = DeclaredKind(decl, c);
                if (!typed) c.Kind = KindFromValues(rows, i);
                int declLen = typed ? DeclaredLength(decl) : 0;
                int longest = 0;
                foreach (object[] row in rows)
                {
                    row[i] = Convert(row[i], c.Kind);
                    if (row[i] is string) longest = Math.Max(longest, ((string)row[i]).Length * (c.Kind == ColKind.NVarChar ? 2 : 1));
                    // An int column holding a value outside the Int32 range is reported as bigint.
                    // SQL Server rejects such a value on insert with an arithmetic overflow error.
                    if (c.Kind == ColKind.Int && row[i] != null && ((long)row[i] > int.MaxValue || (long)row[i] < int.MinValue)) c.Kind = ColKind.BigInt;
                }
                if (c.Kind == ColKind.NVarChar && declLen > 0) declLen *= 2;
                int max = declLen < 0 ? -1 : Math.Max(declLen, longest);
                c.MaxBytes = max == 0 ? 8000 : max > 8000 ? -1 : max;
                columns.Add(c);
            }
            return new Result { Columns = columns, Rows = rows, Command = 0xC1, Count = rows.Count };
        }

        // The value as SQLite stores it (text, integer, real, blob), not as Mono.Data.Sqlite would convert it.
        static object Raw(SqliteDataReader r, int i, ref int hint)
        {
            if (r.IsDBNull(i)) return null;
            for (int k = 0; k < 3; k++, hint = (hint + 1) % 3)
            {
                try
                {
                    if (hint == 0) return r.GetString(i);
                    if (hint == 1) return r.GetInt64(i);
                    return r.GetDouble(i);
                }
                catch (InvalidCastException) { }
            }
            object v = r.GetValue(i);
            return v is byte[] ? Encoding.UTF8.GetString((byte[])v) : v;
        }

        static bool DeclaredKind(string d, Column c)
        {
            // Decimal, numeric and money columns come back as float. SQL Server returns them as
            // exact decimal or money values.
            if (d.Contains("char") || d.Contains("text") || d.Contains("clob")) c.Kind = d.StartsWith("n") ? ColKind.NVarChar : ColKind.VarChar;
            else if (d.StartsWith("datetime") || d == "smalldatetime") c.Kind = ColKind.DateTime;
            else if (d == "date") c.Kind = ColKind.Date;
            else if (d == "bit" || d == "boolean") c.Kind = ColKind.Bit;
            else if (d.Contains("int")) c.Kind = d.StartsWith("bigint") ? ColKind.BigInt : ColKind.Int;
            else if (Regex.IsMatch(d, "^(float|real|double|decimal|numeric|money)")) c.Kind = ColKind.Float;
            else return false;
            return true;
        }

        static int DeclaredLength(string d)
        {
            Match m = Regex.Match(d, @"\(\s*(\d+|max)\s*\)");
            return !m.Success ? 0 : m.Groups[1].Value == "max" ? -1 : Math.Min(int.Parse(m.Groups[1].Value), 8001);
        }

        static ColKind KindFromValues(List<object[]> rows, int i)
        {
            var vals = rows.Select(row => row[i]).Where(v => v != null).ToList();
            if (vals.All(v => v is long)) return ColKind.Int;
            if (vals.All(v => v is long || v is double)) return ColKind.Float;
            return ColKind.NVarChar;
        }

        static object Convert(object v, ColKind k)
        {
            if (v == null) return null;
            string s = v as string;
            switch (k)
            {
                case ColKind.VarChar:
                case ColKind.NVarChar:
                    return s ?? (v is double ? ((double)v).ToString("R", Inv) : System.Convert.ToString(v, Inv));
                case ColKind.Int:
                case ColKind.BigInt:
                    long l;
                    if (s == null) return v is double ? (long)(double)v : (long)v;
                    if (long.TryParse(s.Trim(), NumberStyles.Integer, Inv, out l)) return l;
                    // A non-numeric string in an int column is stored without complaint and fails
                    // only here, when it is read. SQL Server raises the conversion error at the
                    // INSERT or UPDATE itself.
                    throw new SqlError(245, 16, "Conversion failed when converting the varchar value '" + s + "' to data type int.");
                case ColKind.Float:
                    double d;
                    if (s == null) return System.Convert.ToDouble(v, Inv);
                    if (double.TryParse(s.Trim(), NumberStyles.Float, Inv, out d)) return d;
                    throw new SqlError(8114, 16, "Error converting data type varchar to float.");
                case ColKind.Bit:
                    if (s == null) return System.Convert.ToDouble(v, Inv) != 0;
                    if (s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase)) return true;
                    if (s == "0" || s.Equals("false", StringComparison.OrdinalIgnoreCase)) return false;
                    throw new SqlError(245, 16, "Conversion failed when converting the varchar value '" + s + "' to data type bit.");
                default:
                    DateTime dt;
                    if (s == null || !DateTime.TryParseExact(s.Trim(), DateFormats, Inv, DateTimeStyles.None, out dt))
                        throw new SqlError(241, 16, "Conversion failed when converting date and/or time from character string.");
                    return k == ColKind.Date ? dt.Date : dt;
            }
        }

        // ---- small SQL text helpers ----

        // Splits at sep outside quotes, brackets, comments and parentheses.
        static List<string> SplitTop(string s, char sep)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                int skip = SkipQuoted(s, i);
                if (skip > i) { i = skip - 1; continue; }
                if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (c == sep && depth <= 0) { parts.Add(s.Substring(start, i - start)); start = i + 1; }
            }
            parts.Add(s.Substring(start));
            return parts;
        }

        // If a quoted string, [name], "name" or comment starts at i, the index just after it; else i.
        static int SkipQuoted(string s, int i)
        {
            char c = s[i];
            if (c == '-' && i + 1 < s.Length && s[i + 1] == '-') { int e = s.IndexOf('\n', i); return e < 0 ? s.Length : e + 1; }
            if (c == '/' && i + 1 < s.Length && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2); return e < 0 ? s.Length : e + 2; }
            char close = c == '\'' ? '\'' : c == '"' ? '"' : c == '[' ? ']' : '\0';
            if (close == '\0') return i;
            int end = s.IndexOf(close, i + 1);
            return end < 0 ? s.Length : end + 1; // '' inside a string is two adjacent strings: same result
        }

        static string StripComments(string s)
        {
            s = s.Trim();
            while (s.StartsWith("--") || s.StartsWith("/*")) s = s.Substring(SkipQuoted(s, 0)).Trim();
            return s;
        }

        static List<string> UsedParameters(string s)
        {
            var names = new List<string>();
            for (int i = 0; i < s.Length; i++)
            {
                int skip = SkipQuoted(s, i);
                if (skip > i) { i = skip - 1; continue; }
                if (s[i] != '@' || (i > 0 && (char.IsLetterOrDigit(s[i - 1]) || s[i - 1] == '_' || s[i - 1] == '@'))) continue;
                int j = i + 1;
                while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] == '_')) j++;
                if (j > i + 1 && !names.Contains(s.Substring(i, j - i))) names.Add(s.Substring(i, j - i));
                i = j - 1;
            }
            return names;
        }

        static string Unbracket(string name)
        {
            string n = name.Replace("[", "").Replace("]", "");
            return n.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase) ? n.Substring(4) : n;
        }

        static string TableOf(string s)
        {
            Match m = Regex.Match(s, @"\b(?:INTO|UPDATE|FROM)\s+([\w\.\[\]]+)", RX);
            return m.Success ? Unbracket(m.Groups[1].Value) : null;
        }

        Dictionary<string, string> ColumnTypes(string table)
        {
            var cols = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = "SELECT name, type FROM pragma_table_info(@t)";
                cmd.Parameters.Add(new SqliteParameter("@t", table));
                using (var r = cmd.ExecuteReader())
                    while (r.Read()) cols[r.GetString(0)] = r.GetString(1);
            }
            return cols;
        }

        // Which column each parameter goes to or is compared with, so dates are stored as the column's type.
        static Dictionary<string, string> TargetColumns(string s, Dictionary<string, string> cols)
        {
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Match m = Regex.Match(s, @"^INSERT\s+INTO\s+[\w\.\[\]]+\s*\(([^)]*)\)\s*VALUES\s*\((.*)\)\s*$", RX);
            if (m.Success)
            {
                List<string> names = SplitTop(m.Groups[1].Value, ','), vals = SplitTop(m.Groups[2].Value, ',');
                for (int i = 0; i < Math.Min(names.Count, vals.Count); i++)
                {
                    string col = Unbracket(names[i].Trim()), v = vals[i].Trim();
                    if (Regex.IsMatch(v, @"^@\w+$") && cols.ContainsKey(col)) map[v] = col;
                }
            }
            foreach (Match a in Regex.Matches(s, @"([\w\[\]]+)\s*(?:=|<>|!=|<=|>=|<|>)\s*(@\w+)"))
            {
                string col = Unbracket(a.Groups[1].Value);
                if (cols.ContainsKey(col) && !map.ContainsKey(a.Groups[2].Value)) map[a.Groups[2].Value] = col;
            }
            return map;
        }

        void NonQuery(string sql) { using (var cmd = db.CreateCommand()) { cmd.CommandText = sql; cmd.ExecuteNonQuery(); } }

        object Scalar(string sql) { using (var cmd = db.CreateCommand()) { cmd.CommandText = sql; return cmd.ExecuteScalar(); } }
    }
}
