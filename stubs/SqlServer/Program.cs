// Stand-in for SQL Server, which can't be had on these machines: a small TDS server on the
// loopback address that speaks the part of MS-TDS the SqlClient in Mono uses (PRELOGIN without
// TLS, LOGIN7, SQL batches, sp_executesql RPCs with NVARCHAR, INTN and FLTN parameters) and runs
// every statement it is sent on one SQLite database, made at start from the given T-SQL scripts.
// Statements that set session or database options (SET ..., ALTER DATABASE ...) are accepted and
// change nothing; "dbo." names the same table as no prefix.
// Usage: SqlServer <port> <script.sql>...
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

/// <summary>
/// Answers SqlClient connections with TDS replies computed from one in-memory SQLite database. Main
/// first runs each script's statements, then accepts clients forever, each on its own background
/// thread. Serve reads one whole message at a time through ReadMessage, which joins packets until
/// one carries the end-of-message bit, and answers it with a single reply that Send cuts into
/// packets of at most 4096 bytes. Run holds a lock on Db, so statements from different connections
/// never interleave.
/// </summary>
static class Program
{
    static readonly SqliteConnection Db = new SqliteConnection("Data Source=:memory:");
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS

    static void Main(string[] args)
    {
        Db.Open();
        foreach (string script in args.Skip(1))
            foreach (string statement in Statements(File.ReadAllText(script)))
                using (SqliteCommand command = Command(statement, new List<KeyValuePair<string, object>>()))
                    command.ExecuteNonQuery();

        TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on " + listener.LocalEndpoint);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    static void Serve(TcpClient client)
    {
        using (client)
        using (NetworkStream stream = client.GetStream())
        {
            try
            {
                byte type;
                byte[] message;
                while ((message = ReadMessage(stream, out type)) != null)
                {
                    MemoryStream reply = new MemoryStream();
                    BinaryWriter w = new BinaryWriter(reply);
                    switch (type)
                    {
                        case 0x12: WritePrelogin(w); break;
                        case 0x10: WriteLoginAck(w); break;
                        case 0x01: Run(w, Encoding.Unicode.GetString(message, BitConverter.ToInt32(message, 0), message.Length - BitConverter.ToInt32(message, 0)), new List<KeyValuePair<string, object>>(), false); break;
                        case 0x03: RunRpc(w, message); break;
                        // Unlike SQL Server, which cancels the running request on an attention,
                        // this server handles each message to its end before reading the next, so
                        // an attention only gets its acknowledging DONE.
                        case 0x06: WriteDone(w, 0xFD, 0x20, 0); break; // attention
                        default: throw new NotSupportedException("TDS packet type " + type);
                    }
                    Send(stream, reply.ToArray());
                }
            }
            catch (Exception e) { Console.Error.WriteLine(e.Message); }
        }
    }

    static byte[] ReadMessage(Stream stream, out byte type)
    {
        MemoryStream message = new MemoryStream();
        byte[] header = new byte[8];
        type = 0;
        do
        {
            if (!ReadFully(stream, header, 8)) return null;
            type = header[0];
            byte[] data = new byte[((header[2] << 8) | header[3]) - 8];
            if (!ReadFully(stream, data, data.Length)) return null;
            message.Write(data, 0, data.Length);
        } while ((header[1] & 0x01) == 0);
        return message.ToArray();
    }

    static bool ReadFully(Stream stream, byte[] buffer, int count)
    {
        for (int read = 0, n; read < count; read += n)
            if ((n = stream.Read(buffer, read, count - read)) == 0) return false;
        return true;
    }

    static void Send(Stream stream, byte[] data)
    {
        const int maxData = 4096 - 8;
        byte packetId = 1;
        int offset = 0;
        do
        {
            int size = Math.Min(maxData, data.Length - offset);
            bool last = offset + size == data.Length;
            byte[] packet = new byte[size + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            packet[2] = (byte)((size + 8) >> 8);
            packet[3] = (byte)(size + 8);
            packet[6] = packetId++;
            Array.Copy(data, offset, packet, 8, size);
            stream.Write(packet, 0, packet.Length);
            offset += size;
        } while (offset < data.Length);
    }

    static void WritePrelogin(BinaryWriter w)
    {
        // option table: token, big-endian offset and length; then the data
        byte[][] options = { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            w.Write((byte)i);
            w.Write(new byte[] { (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length });
            offset += options[i].Length;
        }
        w.Write((byte)0xFF);
        foreach (byte[] option in options) w.Write(option);
    }

    static void WriteLoginAck(BinaryWriter w)
    {
        w.Write((byte)0xE3); // ENVCHANGE: SQL collation
        w.Write((ushort)(3 + Collation.Length));
        w.Write((byte)7);
        w.Write((byte)Collation.Length);
        w.Write(Collation);
        w.Write((byte)0);

        byte[] name = Encoding.Unicode.GetBytes("SQL Server stand-in");
        w.Write((byte)0xAD); // LOGINACK
        w.Write((ushort)(1 + 4 + 1 + name.Length + 4));
        w.Write((byte)1);
        w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
        w.Write((byte)(name.Length / 2));
        w.Write(name);
        w.Write(new byte[] { 16, 0, 0, 0 });
        WriteDone(w, 0xFD, 0, 0);
    }

    static void RunRpc(BinaryWriter w, byte[] message)
    {
        BinaryReader r = new BinaryReader(new MemoryStream(message));
        r.ReadBytes(r.ReadInt32() - 4); // ALL_HEADERS
        // Only sp_executesql sent by procedure id is run, where SQL Server also runs other
        // procedures and procedures called by name.
        if (r.ReadUInt16() != 0xFFFF || r.ReadUInt16() != 10) throw new NotSupportedException("only sp_executesql is served");
        r.ReadUInt16(); // option flags
        List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
            r.ReadByte(); // status flags
            parameters.Add(new KeyValuePair<string, object>(name, ReadValue(r)));
        }
        // sp_executesql: the statement, the declarations, then the values
        Run(w, (string)parameters[0].Value, parameters.Skip(2).ToList(), true);
    }

    static object ReadValue(BinaryReader r)
    {
        byte type = r.ReadByte();
        if (type == 0x26 || type == 0x6D) // INTN, FLTN
        {
            r.ReadByte();
            byte[] data = r.ReadBytes(r.ReadByte());
            switch (type == 0x26 ? data.Length : -data.Length)
            {
                case 0: return null;
                case 1: return data[0];
                case 2: return BitConverter.ToInt16(data, 0);
                case 4: return BitConverter.ToInt32(data, 0);
                case 8: return BitConverter.ToInt64(data, 0);
                case -4: return BitConverter.ToSingle(data, 0);
                default: return BitConverter.ToDouble(data, 0);
            }
        }
        if (type != 0xE7) throw new NotSupportedException(string.Format("parameter type 0x{0:X2}", type));
        ushort maxLength = r.ReadUInt16(); // NVARCHAR
        r.ReadBytes(5); // collation
        if (maxLength != 0xFFFF)
        {
            ushort length = r.ReadUInt16();
            return length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length));
        }
        if (r.ReadUInt64() == ulong.MaxValue) return null; // PLP
        MemoryStream text = new MemoryStream();
        for (uint chunk; (chunk = r.ReadUInt32()) != 0; ) text.Write(r.ReadBytes((int)chunk), 0, (int)chunk);
        return Encoding.Unicode.GetString(text.ToArray());
    }

    static void Run(BinaryWriter w, string sql, List<KeyValuePair<string, object>> parameters, bool rpc)
    {
        ushort status = 0;
        lock (Db)
        {
            try
            {
                foreach (string statement in Statements(sql))
                    using (SqliteCommand command = Command(statement, parameters))
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.FieldCount == 0)
                        {
                            WriteDone(w, (byte)(rpc ? 0xFF : 0xFD), 0x11, reader.RecordsAffected);
                            continue;
                        }
                        List<object[]> rows = new List<object[]>();
                        string[] types = Enumerable.Range(0, reader.FieldCount).Select(i => reader.GetDataTypeName(i).ToUpperInvariant()).ToArray();
                        while (reader.Read())
                        {
                            object[] row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row);
                        }
                        WriteResult(w, reader, types, rows);
                        WriteDone(w, (byte)(rpc ? 0xFF : 0xFD), 0x11, rows.Count);
                    }
            }
            catch (Exception e)
            {
                byte[] text = Encoding.Unicode.GetBytes(e.Message);
                // Every failure, whatever its cause, is reported as error 50000 with state 1,
                // severity 16 and the SQLite message, where SQL Server gives each error its own
                // number and text.
                w.Write((byte)0xAA); // ERROR
                w.Write((ushort)(4 + 1 + 1 + 2 + text.Length + 1 + 1 + 4));
                w.Write(50000);
                w.Write((byte)1);
                w.Write((byte)16);
                w.Write((ushort)(text.Length / 2));
                w.Write(text);
                w.Write((byte)0);
                w.Write((byte)0);
                w.Write(1);
                status = 0x02;
            }
        }
        if (rpc)
        {
            w.Write((byte)0x79); // RETURNSTATUS
            w.Write(0);
        }
        WriteDone(w, (byte)(rpc ? 0xFE : 0xFD), status, 0);
    }

    // The T-SQL statements of a batch, as SQLite runs them; option statements are left out.
    static IEnumerable<string> Statements(string sql)
    {
        List<string> statements = new List<string>();
        StringBuilder statement = new StringBuilder();
        for (int i = 0; i < sql.Length; i++)
        {
            char c = sql[i];
            if (c == '\'')
            {
                int end = sql.IndexOf('\'', i + 1);
                while (end >= 0 && end + 1 < sql.Length && sql[end + 1] == '\'') end = sql.IndexOf('\'', end + 2);
                if (end < 0) end = sql.Length - 1;
                statement.Append(sql, i, end - i + 1);
                i = end;
            }
            else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
            {
                while (i < sql.Length && sql[i] != '\n') i++;
                statement.Append(' ');
            }
            else if (c == ';')
            {
                statements.Add(statement.ToString());
                statement.Clear();
            }
            else statement.Append(c);
        }
        statements.Add(statement.ToString());
        return statements
            .Select(s => Regex.Replace(s.Trim(), @"\bdbo\.", "", RegexOptions.IgnoreCase))
            .Where(s => s.Length > 0 && !Regex.IsMatch(s, @"^(SET|ALTER\s+DATABASE)\s", RegexOptions.IgnoreCase));
    }

    static SqliteCommand Command(string statement, List<KeyValuePair<string, object>> parameters)
    {
        SqliteCommand command = Db.CreateCommand();
        foreach (KeyValuePair<string, object> p in parameters)
        {
            // T-SQL names may hold @, # and $, SQLite's only letters, digits and _
            string name = "@" + Regex.Replace(p.Key.TrimStart('@'), @"\W", "_");
            statement = statement.Replace(p.Key, name);
            command.Parameters.AddWithValue(name, p.Value ?? DBNull.Value);
        }
        command.CommandText = statement;
        return command;
    }

    static void WriteResult(BinaryWriter w, SqliteDataReader reader, string[] types, List<object[]> rows)
    {
        // per column: 1, 2, 4 or 8 for INTN of that size, -8 for FLTN, 0 for NVARCHAR(MAX)
        int[] kinds = new int[types.Length];
        for (int i = 0; i < types.Length; i++)
        {
            string t = types[i];
            kinds[i] = t.Contains("TINYINT") ? 1 : t.Contains("SMALLINT") ? 2 : t.Contains("BIGINT") ? 8 : t.Contains("INT") ? 4
                : t.Contains("REAL") || t.Contains("FLOA") || t.Contains("DOUB") ? -8 : 0;
            if (kinds[i] == 4 && rows.Any(row => row[i] is long && ((long)row[i] > int.MaxValue || (long)row[i] < int.MinValue))) kinds[i] = 8;
        }

        w.Write((byte)0x81); // COLMETADATA
        w.Write((ushort)types.Length);
        for (int i = 0; i < types.Length; i++)
        {
            w.Write(0); // user type
            // Every column is declared nullable, whereas SQL Server reports each column's real
            // nullability.
            w.Write((ushort)0x0001); // nullable
            if (kinds[i] > 0) w.Write(new byte[] { 0x26, (byte)kinds[i] });
            else if (kinds[i] < 0) w.Write(new byte[] { 0x6D, 8 });
            else
            {
                w.Write(new byte[] { 0xE7, 0xFF, 0xFF });
                w.Write(Collation);
            }
            byte[] name = Encoding.Unicode.GetBytes(reader.GetName(i));
            w.Write((byte)(name.Length / 2));
            w.Write(name);
        }

        foreach (object[] row in rows)
        {
            w.Write((byte)0xD1); // ROW
            for (int i = 0; i < row.Length; i++)
            {
                object v = row[i] is DBNull ? null : row[i];
                if (kinds[i] != 0)
                {
                    w.Write((byte)(v == null ? 0 : Math.Abs(kinds[i])));
                    if (v == null) continue;
                    long n = kinds[i] > 0 ? Convert.ToInt64(v, CultureInfo.InvariantCulture) : 0;
                    switch (kinds[i])
                    {
                        case 1: w.Write((byte)n); break;
                        case 2: w.Write((short)n); break;
                        case 4: w.Write((int)n); break;
                        case 8: w.Write(n); break;
                        default: w.Write(Convert.ToDouble(v, CultureInfo.InvariantCulture)); break;
                    }
                }
                else if (v == null) w.Write(ulong.MaxValue);
                else
                {
                    byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
                    w.Write((ulong)text.Length);
                    if (text.Length > 0)
                    {
                        w.Write(text.Length);
                        w.Write(text);
                    }
                    w.Write(0);
                }
            }
        }
    }

    static void WriteDone(BinaryWriter w, byte token, ushort status, long count)
    {
        w.Write(token);
        w.Write(status);
        w.Write((ushort)0);
        w.Write(count);
    }
}
