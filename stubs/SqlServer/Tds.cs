// Stand-in for SQL Server (SQL Server cannot run on this Linux/Mono machine): the TDS side.
// Serves one client connection of System.Data.SqlClient: PRELOGIN (no encryption), LOGIN7
// (any login accepted), SQL batches and RPCs (sp_executesql and stored procedures by name),
// passes them to SqlEngine and writes its results back as TDS 7.4 tokens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    class TdsConnection
    {
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // LCID 0x0409, CI, sort 52: code page 1252
        static readonly Encoding Ansi = GetAnsi();
        static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1);
        readonly TcpClient client;
        readonly Stream stream;
        readonly SqlEngine engine;
        readonly int spid;
        int packetSize = 4096;

        public TdsConnection(TcpClient client, SqlEngine engine, int spid)
        {
            this.client = client; this.engine = engine; this.spid = spid;
            stream = client.GetStream();
        }

        static Encoding GetAnsi()
        {
            try { return Encoding.GetEncoding(1252); } catch { return Encoding.GetEncoding(28591); }
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] msg;
                while ((msg = ReadMessage(out type)) != null)
                {
                    var w = new TokenWriter();
                    try
                    {
                        switch (type)
                        {
                            case 0x12: PreLogin(w); break;
                            case 0x10: Login(msg, w); break;
                            case 0x01: Batch(msg, w); break;
                            case 0x03: Rpc(msg, w); break;
                            case 0x06: w.Done(0xFD, 0x20, 0, 0); break;
                            default: throw new SqlError(50000, 16, "TDS message type 0x" + type.ToString("X2") + " is not supported by the SQL Server stand-in.");
                        }
                    }
                    catch (Exception e)
                    {
                        var err = e as SqlError ?? new SqlError(50000, 16, "SQL Server stand-in: " + e.Message);
                        if (!(e is SqlError)) Console.Error.WriteLine(e);
                        w = new TokenWriter();
                        w.Error(err);
                        w.Done(0xFD, 0x02, 0, 0);
                    }
                    Send(w.ToArray());
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            finally { client.Close(); }
        }

        // ---- packets ----

        byte[] ReadMessage(out byte type)
        {
            type = 0;
            var ms = new MemoryStream();
            while (true)
            {
                byte[] h = ReadExact(8);
                if (h == null) return null;
                type = h[0];
                byte[] body = ReadExact(((h[2] << 8) | h[3]) - 8);
                if (body == null) return null;
                ms.Write(body, 0, body.Length);
                if ((h[1] & 0x01) != 0) return ms.ToArray(); // end of message; 0x08 (reset) needs nothing here
            }
        }

        byte[] ReadExact(int n)
        {
            var buf = new byte[Math.Max(0, n)];
            for (int got = 0; got < buf.Length; )
            {
                int k = stream.Read(buf, got, buf.Length - got);
                if (k <= 0) return null;
                got += k;
            }
            return buf;
        }

        void Send(byte[] payload)
        {
            int chunk = packetSize - 8, id = 1;
            for (int off = 0; off == 0 || off < payload.Length; off += chunk, id++)
            {
                int len = Math.Min(chunk, payload.Length - off);
                bool last = off + len >= payload.Length;
                var p = new byte[len + 8];
                p[0] = 0x04; p[1] = (byte)(last ? 0x01 : 0x00);
                p[2] = (byte)((len + 8) >> 8); p[3] = (byte)(len + 8);
                p[4] = (byte)(spid >> 8); p[5] = (byte)spid; p[6] = (byte)id;
                Buffer.BlockCopy(payload, off, p, 8, len);
                stream.Write(p, 0, p.Length);
                if (last) break;
            }
            stream.Flush();
        }

        // ---- login ----

        void PreLogin(TokenWriter w)
        {
            // option table: VERSION at 11 (6 bytes), ENCRYPTION at 17 (1 byte), terminator
            w.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 12, 0, 0x07, 0xD0, 0, 0, 0x02 });
        }

        /// <summary>
        /// Any user name and password are accepted, and the requested database name is echoed back
        /// without a check, unlike SQL Server, which fails the login with error 18456 for a bad
        /// login and refuses a database that cannot be opened.
        /// </summary>
        void Login(byte[] m, TokenWriter w)
        {
            int asked = BitConverter.ToInt32(m, 8);
            packetSize = asked >= 512 && asked <= 32767 ? asked : 4096;
            string database = Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, 68), 2 * BitConverter.ToUInt16(m, 70));
            w.EnvChange(1, database.Length > 0 ? database : "HPLDB", "master");
            w.Write((byte)0xE3); w.Write((ushort)8); w.Write((byte)7); w.Write((byte)5); w.Write(Collation); w.Write((byte)0);
            w.EnvChange(4, packetSize.ToString(), "4096");
            string prog = "SQL Server stand-in";
            w.Write((byte)0xAD); w.Write((ushort)(1 + 4 + 1 + 2 * prog.Length + 4));
            w.Write((byte)1); w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }); w.BVarChar(prog);
            w.Write(new byte[] { 12, 0, 0x07, 0xD0 }); // 12.0.2000
            w.Done(0xFD, 0, 0, 0);
        }

        // ---- requests ----

        static int SkipAllHeaders(byte[] m)
        {
            int total = m.Length >= 4 ? BitConverter.ToInt32(m, 0) : 0;
            return total >= 4 && total <= m.Length ? total : 0;
        }

        void Batch(byte[] m, TokenWriter w)
        {
            int start = SkipAllHeaders(m);
            WriteResults(w, engine.RunBatch(Encoding.Unicode.GetString(m, start, m.Length - start)), false, 0);
        }

        void Rpc(byte[] m, TokenWriter w)
        {
            var r = new BinaryReader(new MemoryStream(m));
            r.BaseStream.Position = SkipAllHeaders(m);
            ushort nameLen = r.ReadUInt16();
            int procId = nameLen == 0xFFFF ? r.ReadUInt16() : 0;
            string name = nameLen == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(2 * nameLen));
            r.ReadUInt16(); // option flags
            var ps = new List<Param>();
            while (r.BaseStream.Position < m.Length)
            {
                byte b = m[r.BaseStream.Position];
                // A further RPC in the same request is ignored here, unlike SQL Server, which runs
                // each RPC of a batched call in turn.
                if (b == 0x80 || b == 0xFF) break; // next RPC of a batched call: not used by SqlClient here
                ps.Add(ReadParam(r));
            }
            // Of the procedure ids SQL Server defines, only sp_executesql (id 10) is handled here;
            // any other id, such as sp_prepare or sp_execute, ends in error 2812 instead of
            // running.
            if (name != null)
                WriteResults(w, engine.RunProcedure(name, ps), true, 0);
            else if (procId == 10 && ps.Count >= 1)
                WriteResults(w, engine.RunExecuteSql(ps[0].Value as string ?? "", ps.Count > 1 ? ps[1].Value as string ?? "" : "",
                                                     ps.GetRange(Math.Min(2, ps.Count), ps.Count - Math.Min(2, ps.Count))), true, 0);
            else
                throw new SqlError(2812, 16, "Could not find stored procedure with id " + procId + " (the stand-in knows only sp_executesql).");
        }

        static Param ReadParam(BinaryReader r)
        {
            var p = new Param { Name = Encoding.Unicode.GetString(r.ReadBytes(2 * r.ReadByte())) };
            p.Default = (r.ReadByte() & 0x02) != 0;
            byte t = r.ReadByte();
            switch (t)
            {
                case 0x26: case 0x6D: case 0x6F: case 0x68: // INTN, FLTN, DATETIMN, BITN: max length, value length + bytes
                    r.ReadByte();
                    FixedValue(p, t, r.ReadBytes(r.ReadByte()));
                    break;
                case 0x30: FixedValue(p, 0x26, r.ReadBytes(1)); break; // fixed INT1, INT2, INT4, INT8, BIT, FLT8, DATETIME
                case 0x34: FixedValue(p, 0x26, r.ReadBytes(2)); break;
                case 0x38: FixedValue(p, 0x26, r.ReadBytes(4)); break;
                case 0x7F: FixedValue(p, 0x26, r.ReadBytes(8)); break;
                case 0x32: FixedValue(p, 0x68, r.ReadBytes(1)); break;
                case 0x3E: FixedValue(p, 0x6D, r.ReadBytes(8)); break;
                case 0x3D: FixedValue(p, 0x6F, r.ReadBytes(8)); break;
                case 0x28: // DATE
                    p.Type = "date";
                    byte[] d = r.ReadBytes(r.ReadByte());
                    if (d.Length == 3) p.Value = DateTime.MinValue.AddDays(d[0] | d[1] << 8 | d[2] << 16);
                    break;
                case 0xA7: case 0xAF: case 0xE7: case 0xEF: // BIGVARCHR, BIGCHAR, NVARCHAR, NCHAR
                    bool uni = t == 0xE7 || t == 0xEF;
                    ushort max = r.ReadUInt16();
                    r.ReadBytes(5);
                    byte[] s = max == 0xFFFF ? ReadPlp(r) : ReadShortLen(r);
                    p.Type = uni ? "nvarchar" : "varchar";
                    if (s != null) p.Value = (uni ? Encoding.Unicode : Ansi).GetString(s);
                    break;
                case 0x23: case 0x63: // TEXT, NTEXT
                    r.ReadUInt32(); r.ReadBytes(5);
                    uint len = r.ReadUInt32();
                    p.Type = t == 0x63 ? "nvarchar" : "varchar";
                    if (len != 0xFFFFFFFF) p.Value = (t == 0x63 ? Encoding.Unicode : Ansi).GetString(r.ReadBytes((int)len));
                    break;
                // Parameters of other TDS types, such as DECIMAL, VARBINARY, UNIQUEIDENTIFIER or
                // DATETIME2, are refused here, while SQL Server accepts them.
                default:
                    throw new SqlError(50000, 16, "Parameter " + p.Name + ": TDS type 0x" + t.ToString("X2") + " is not supported by the SQL Server stand-in.");
            }
            return p;
        }

        static byte[] ReadShortLen(BinaryReader r)
        {
            ushort n = r.ReadUInt16();
            return n == 0xFFFF ? null : r.ReadBytes(n);
        }

        static byte[] ReadPlp(BinaryReader r)
        {
            if (r.ReadUInt64() == ulong.MaxValue) return null;
            var ms = new MemoryStream();
            for (uint n; (n = r.ReadUInt32()) != 0; ) ms.Write(r.ReadBytes((int)n), 0, (int)n);
            return ms.ToArray();
        }

        static void FixedValue(Param p, byte t, byte[] v)
        {
            p.Type = t == 0x26 ? "int" : t == 0x6D ? "float" : t == 0x6F ? "datetime" : "bit";
            if (v.Length == 0) return;
            if (t == 0x26) p.Value = v.Length == 1 ? v[0] : v.Length == 2 ? BitConverter.ToInt16(v, 0) : v.Length == 4 ? BitConverter.ToInt32(v, 0) : BitConverter.ToInt64(v, 0);
            else if (t == 0x6D) p.Value = v.Length == 4 ? BitConverter.ToSingle(v, 0) : BitConverter.ToDouble(v, 0);
            else if (t == 0x68) p.Value = v[0] != 0;
            else if (v.Length == 4) p.Value = Epoch1900.AddDays(BitConverter.ToUInt16(v, 0)).AddMinutes(BitConverter.ToUInt16(v, 2));
            else p.Value = Epoch1900.AddDays(BitConverter.ToInt32(v, 0)).AddTicks((long)Math.Round(BitConverter.ToUInt32(v, 4) * 10 / 3.0) * TimeSpan.TicksPerMillisecond);
            if (p.Value is byte || p.Value is short || p.Value is int) p.Value = Convert.ToInt64(p.Value);
            if (p.Value is float) p.Value = (double)(float)p.Value;
        }

        // ---- replies ----

        // Batch: each statement ends with DONE. RPC: DONEINPROC each, then RETURNSTATUS + DONEPROC.
        static void WriteResults(TokenWriter w, List<Result> results, bool rpc, int returnStatus)
        {
            for (int i = 0; i < results.Count; i++)
            {
                Result r = results[i];
                if (r.Error != null)
                {
                    w.Error(r.Error);
                    w.Done((byte)(rpc ? 0xFE : 0xFD), 0x02, (ushort)(rpc ? 0xE0 : 0), 0);
                    return;
                }
                if (r.Columns != null) w.ResultSet(r);
                bool more = rpc || i < results.Count - 1;
                w.Done((byte)(rpc ? 0xFF : 0xFD), (ushort)((more ? 0x01 : 0) | (r.Count >= 0 ? 0x10 : 0)), r.Command, Math.Max(0, r.Count));
            }
            if (rpc)
            {
                // The return status written is the 0 that every caller passes in, whereas SQL
                // Server sends the value the procedure actually returned.
                w.Write((byte)0x79); w.Write(returnStatus);
                w.Done(0xFE, 0, 0xE0, 0);
            }
            else if (results.Count == 0) w.Done(0xFD, 0, 0, 0);
        }

        class TokenWriter : BinaryWriter
        {
            public TokenWriter() : base(new MemoryStream()) { }
            public byte[] ToArray() { return ((MemoryStream)BaseStream).ToArray(); }

            public void BVarChar(string s) { Write((byte)s.Length); Write(Encoding.Unicode.GetBytes(s)); }

            public void Done(byte token, ushort status, ushort cmd, long count)
            {
                Write(token); Write(status); Write(cmd); Write(count);
            }

            public void EnvChange(byte type, string now, string old)
            {
                Write((byte)0xE3); Write((ushort)(3 + 2 * (now.Length + old.Length))); Write(type); BVarChar(now); BVarChar(old);
            }

            public void Error(SqlError e)
            {
                string server = "HPLSQLSRV", proc = e.Procedure ?? "";
                Write((byte)0xAA);
                Write((ushort)(4 + 1 + 1 + 2 + 2 * e.Message.Length + 1 + 2 * server.Length + 1 + 2 * proc.Length + 4));
                Write(e.Number); Write((byte)1); Write(e.Class);
                Write((ushort)e.Message.Length); Write(Encoding.Unicode.GetBytes(e.Message));
                BVarChar(server); BVarChar(proc); Write(1);
            }

            public void ResultSet(Result r)
            {
                Write((byte)0x81); Write((ushort)r.Columns.Count);
                foreach (Column c in r.Columns)
                {
                    // Every column is described as nullable with user type 0, whereas SQL Server
                    // reports each column's real nullability and flags such as identity or
                    // computed.
                    Write(0u); Write((ushort)0x0001); // user type, flags: nullable
                    switch (c.Kind)
                    {
                        case ColKind.VarChar: case ColKind.NVarChar:
                            Write((byte)(c.Kind == ColKind.VarChar ? 0xA7 : 0xE7)); Write((ushort)(c.MaxBytes < 0 ? 0xFFFF : c.MaxBytes)); Write(Collation); break;
                        case ColKind.Int: Write(new byte[] { 0x26, 4 }); break;
                        case ColKind.BigInt: Write(new byte[] { 0x26, 8 }); break;
                        case ColKind.Float: Write(new byte[] { 0x6D, 8 }); break;
                        case ColKind.DateTime: Write(new byte[] { 0x6F, 8 }); break;
                        case ColKind.Date: Write((byte)0x28); break;
                        case ColKind.Bit: Write(new byte[] { 0x68, 1 }); break;
                    }
                    BVarChar(c.Name);
                }
                foreach (object[] row in r.Rows)
                {
                    Write((byte)0xD1);
                    for (int i = 0; i < row.Length; i++) Value(r.Columns[i], row[i]);
                }
            }

            void Value(Column c, object v)
            {
                bool text = c.Kind == ColKind.VarChar || c.Kind == ColKind.NVarChar;
                if (v == null)
                {
                    if (!text) Write((byte)0);
                    else if (c.MaxBytes < 0) Write(ulong.MaxValue);
                    else Write((ushort)0xFFFF);
                    return;
                }
                switch (c.Kind)
                {
                    case ColKind.VarChar: case ColKind.NVarChar:
                        byte[] b = (c.Kind == ColKind.VarChar ? Ansi : Encoding.Unicode).GetBytes((string)v);
                        if (c.MaxBytes < 0) { Write((ulong)b.Length); if (b.Length > 0) { Write(b.Length); Write(b); } Write(0); }
                        else { Write((ushort)b.Length); Write(b); }
                        break;
                    case ColKind.Int: Write((byte)4); Write((int)(long)v); break;
                    case ColKind.BigInt: Write((byte)8); Write((long)v); break;
                    case ColKind.Float: Write((byte)8); Write((double)v); break;
                    case ColKind.Bit: Write((byte)1); Write((byte)((bool)v ? 1 : 0)); break;
                    case ColKind.Date:
                        int days = (int)(((DateTime)v).Date - DateTime.MinValue).TotalDays;
                        Write((byte)3); Write((byte)days); Write((byte)(days >> 8)); Write((byte)(days >> 16));
                        break;
                    case ColKind.DateTime:
                        DateTime dt = (DateTime)v;
                        int d = (int)(dt.Date - Epoch1900).TotalDays;
                        long ticks = (long)Math.Round(Math.Round(dt.TimeOfDay.TotalMilliseconds) * 0.3);
                        if (ticks >= 300L * 86400) { d++; ticks = 0; }
                        Write((byte)8); Write(d); Write((uint)ticks);
                        break;
                }
            }
        }
    }
}
