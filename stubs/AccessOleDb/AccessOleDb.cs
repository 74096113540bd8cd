// Stands in for System.Data.OleDb with the Access (ACE) provider: Mono's OleDb is not
// implemented (every OleDbConnection throws NotImplementedException) and the Access engine
// (Microsoft.ACE.OLEDB.12.0) is Windows-only. The classes live in the global namespace, so code
// with `using System.Data.OleDb;` inside a namespace binds to them unchanged. The file named by
// "Data Source=" is read with Debian's mdbtools (mdb-tables, mdb-schema, mdb-export) into an
// in-memory SQLite database (Mono.Data.Sqlite) and the program's SQL runs there. Columns keep
// the types the Access provider gives (Yes/No Boolean, Date/Time DateTime, Long Int32, ...).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

public class OleDbConnection
{
    // Access column type (plain mdb-schema output) -> declared SQLite type that Mono.Data.Sqlite
    // reads back as the .NET type of the Access provider. Other types keep SQLite's own.
    static readonly Dictionary<string, string> AccessTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
        { "Boolean", "BIT" }, { "Byte", "TINYINT" }, { "Integer", "SMALLINT" }, { "Long Integer", "INT" },
        { "Currency", "MONEY" }, { "Single", "REAL" }, { "Double", "DOUBLE" }, { "DateTime", "DATETIME" },
        { "Numeric", "DECIMAL" }, { "Text", "TEXT" }, { "Memo/Hyperlink", "TEXT" } };
    const string DateFormat = "%Y-%m-%d %H:%M:%S";

    readonly string file;
    SqliteConnection db;
    List<string> unloaded;   // tables of the file not yet copied into db

    public OleDbConnection(string connectionString)
    {
        var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
        object source;
        file = builder.TryGetValue("Data Source", out source) ? Convert.ToString(source) : "";
    }

    // Reads the table list (this fails for a missing file or one that is not an Access database);
    // each table's data is copied in when a query first names it.
    public void Open()
    {
        if (db != null) throw new InvalidOperationException("The connection is already open.");
        if (!File.Exists(file)) throw new DataException("Could not find file '" + file + "'.");
        string tables;
        try { tables = Mdb("mdb-tables", "-1", file); }
        catch (DataException e) { throw new DataException("Unrecognized database format '" + file + "'.", e); }
        unloaded = new List<string>();
        foreach (string name in tables.Split('\n'))
            if (name.Trim().Length > 0) unloaded.Add(name.TrimEnd('\r'));
        db = new SqliteConnection("Data Source=:memory:");
        db.Open();
    }

    public void Close()
    {
        if (db != null) db.Dispose();
        db = null;
    }

    internal bool IsOpen { get { return db != null; } }

    // Copies every table the SQL names into SQLite and runs the SQL there through fill.
    internal T Run<T>(string sql, Func<SqliteCommand, T> fill)
    {
        if (db == null)
            throw new InvalidOperationException("ExecuteReader requires an open and available Connection. The connection's current state is closed.");
        foreach (string table in unloaded.ToArray())
            if (Regex.IsMatch(sql, @"(?<!\w)" + Regex.Escape(table) + @"(?!\w)", RegexOptions.IgnoreCase))
            {
                Load(table);
                unloaded.Remove(table);
            }
        try
        {
            using (var command = new SqliteCommand(sql, db)) return fill(command);
        }
        catch (SqliteException e)
        {
            Match missing = Regex.Match(e.Message, @"no such table: (\S+)");
            throw new DataException(missing.Success
                ? "The Microsoft Access database engine cannot find the input table or query '" + missing.Groups[1].Value + "'. Make sure it exists and that its name is spelled correctly."
                : e.Message.Replace("SQLite error\n", ""), e);
        }
    }

    void Load(string table)
    {
        string schema = Mdb("mdb-schema", "--no-indexes", "--no-relations", "--no-not-null", "--no-default-values", "-T", table, file, "access");
        var columns = new List<string>();
        foreach (Match m in Regex.Matches(schema, @"^\s*\[([^\]]+)\]\s+([^(,\r\n]+?)\s*(?:\(\d+\))?\s*,?\s*$", RegexOptions.Multiline))
        {
            string type;
            columns.Add("[" + m.Groups[1].Value + "] " + (AccessTypes.TryGetValue(m.Groups[2].Value, out type) ? type : ""));
        }
        if (columns.Count == 0) throw new DataException("mdb-schema gave no columns for table '" + table + "' in '" + file + "'.");
        // One INSERT per table (-S), strings in single quotes, dates as yyyy-MM-dd HH:mm:ss.
        string inserts = Mdb("mdb-export", "-I", "sqlite", "-q", "'", "-b", "hex", "-S", "2000000000",
                             "-D", DateFormat, "-T", DateFormat, file, table);
        using (var command = new SqliteCommand("CREATE TABLE [" + table + "] (" + string.Join(", ", columns) + ")", db))
        {
            command.ExecuteNonQuery();
            if (inserts.Trim().Length == 0) return;
            command.CommandText = inserts;
            command.ExecuteNonQuery();
        }
    }

    // Runs an mdbtools command and returns its output; a non-zero exit code throws.
    static string Mdb(string tool, params string[] args)
    {
        var quoted = new StringBuilder();
        foreach (string a in args)
            quoted.Append(" \"").Append(a.Replace("\\", "\\\\").Replace("\"", "\\\"")).Append('"');
        var info = new ProcessStartInfo(tool, quoted.ToString()) {
            UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
            StandardOutputEncoding = Encoding.UTF8, StandardErrorEncoding = Encoding.UTF8 };
        info.EnvironmentVariables["LC_ALL"] = "C.UTF-8";
        using (Process p = Process.Start(info))
        {
            var error = p.StandardError.ReadToEndAsync();
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            if (p.ExitCode != 0)
                throw new DataException(tool + " failed (exit code " + p.ExitCode + "): " + error.Result.Trim());
            return output;
        }
    }
}

public class OleDbCommand
{
    readonly string commandText;
    readonly OleDbConnection connection;

    public OleDbCommand(string commandText, OleDbConnection connection)
    {
        this.commandText = commandText;
        this.connection = connection;
    }

    // The forms open a reader only to learn that the query runs (the table is there), so the
    // query runs here, and the reader keeps nothing: closing the connection afterwards is safe.
    public OleDbDataReader ExecuteReader()
    {
        connection.Run(commandText, command => { command.ExecuteReader().Dispose(); return 0; });
        return new OleDbDataReader();
    }

    internal int Fill(Func<SqliteCommand, int> fill)
    {
        bool opened = !connection.IsOpen;   // like the real adapter, open and close when closed
        if (opened) connection.Open();
        try { return connection.Run(commandText, fill); }
        finally { if (opened) connection.Close(); }
    }
}

public class OleDbDataReader
{
    internal OleDbDataReader() { }
}

// DbDataAdapter gives Fill's semantics: new or existing table, a repeated column named X1.
public class OleDbDataAdapter : DbDataAdapter
{
    readonly OleDbCommand select;

    public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
    {
        select = new OleDbCommand(selectCommandText, selectConnection);
    }

    public new int Fill(DataSet dataSet, string srcTable)
    {
        return select.Fill(command => FillFrom(command, dataSet, srcTable));
    }

    int FillFrom(SqliteCommand command, DataSet dataSet, string srcTable)
    {
        SelectCommand = command;
        try { return base.Fill(dataSet, srcTable); }
        finally { SelectCommand = null; }
    }
}
