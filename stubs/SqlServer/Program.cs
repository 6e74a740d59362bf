// Stand-in for SQL Server, which can't be had here: a small TDS server on 127.0.0.1 that logs in
// the page's SqlClient and runs each SQL batch, or sp_executesql RPC with its parameters bound by
// name, on a SQLite database through Microsoft.Data.Sqlite. Results go back as nvarchar columns,
// row counts in DONE, and SQLite's errors as SQL Server errors. Written from the MS-TDS specification.
// Usage: SqlServer PORT DATABASE-FILE
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

/// <summary>
/// Each accepted connection gets its own background thread and its own SQLite connection, and each
/// message read from it is answered with one reply message.
/// </summary>
class Program
{
    const int PacketSize = 4096;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static string database;

    static void Main(string[] args)
    {
        database = args[1];
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    static void Serve(TcpClient client)
    {
        using (client)
        using (var db = new SqliteConnection("Data Source=" + database))
        {
            db.Open();
            var stream = client.GetStream();
            try
            {
                while (true)
                {
                    var message = Read(stream, out byte type);
                    var reply = new MemoryStream();
                    var w = new BinaryWriter(reply, Encoding.Unicode);
                    if (type == 0x12) PreLogin(w);
                    else if (type == 0x10) Login(w);
                    else if (type == 0x01) Batch(db, message, w);
                    else if (type == 0x03) Rpc(db, message, w);
                    else if (type == 0x06) Done(w, 0xFD, 0x0020, 0);
                    Send(stream, reply.ToArray());
                }
            }
            catch (IOException) { }
            catch (Exception e) { Console.Error.WriteLine(e); }
        }
    }

    // A message is one or more packets, the last with status bit 0x01.
    static byte[] Read(Stream stream, out byte type)
    {
        var message = new MemoryStream();
        var header = new byte[8];
        while (true)
        {
            stream.ReadExactly(header);
            type = header[0];
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            stream.ReadExactly(body);
            message.Write(body);
            if ((header[1] & 0x01) != 0) return message.ToArray();
        }
    }

    static void Send(Stream stream, byte[] data)
    {
        byte id = 1;
        for (int at = 0; at < data.Length || at == 0; at += PacketSize - 8)
        {
            int length = Math.Min(PacketSize - 8, data.Length - at);
            bool last = at + length >= data.Length;
            stream.Write(new byte[] { 0x04, (byte)(last ? 0x01 : 0x00), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, id++, 0 });
            stream.Write(data, at, length);
            if (last) break;
        }
    }

    static void PreLogin(BinaryWriter w)
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS; then the terminator and the data.
        byte[][] options = { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            w.Write((byte)i);
            w.Write((byte)(offset >> 8)); w.Write((byte)offset);
            w.Write((byte)(options[i].Length >> 8)); w.Write((byte)options[i].Length);
            offset += options[i].Length;
        }
        w.Write((byte)0xFF);
        foreach (var option in options) w.Write(option);
    }

    /// <summary>
    /// The login message is never read, so any user, password and requested database are accepted
    /// and the reply always names the same database; SQL Server checks the credentials and switches
    /// to the requested database.
    /// </summary>
    static void Login(BinaryWriter w)
    {
        EnvChange(w, 4, BVarChar(PacketSize.ToString()), BVarChar(""));
        EnvChange(w, 7, Concat(new byte[] { 5 }, Collation), new byte[] { 0 });
        EnvChange(w, 1, BVarChar("drainscanals"), BVarChar(""));
        var program = BVarChar("SqlServer stand-in");
        w.Write((byte)0xAD);
        w.Write((ushort)(1 + 4 + program.Length + 4));
        w.Write((byte)0x01);
        w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        w.Write(program);
        w.Write(new byte[] { 1, 0, 0, 0 });
        Done(w, 0xFD, 0, 0);
    }

    static void EnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue)
    {
        w.Write((byte)0xE3);
        w.Write((ushort)(1 + newValue.Length + oldValue.Length));
        w.Write(type);
        w.Write(newValue);
        w.Write(oldValue);
    }

    static void Batch(SqliteConnection db, byte[] message, BinaryWriter w)
    {
        int headers = BitConverter.ToInt32(message, 0);
        var command = db.CreateCommand();
        command.CommandText = Encoding.Unicode.GetString(message, headers, message.Length - headers);
        if (!Execute(command, w, 0xFD)) Done(w, 0xFD, 0x0002, 0);
    }

    // sp_executesql: the statement, the parameter declarations, then the parameters by name.
    static void Rpc(SqliteConnection db, byte[] message, BinaryWriter w)
    {
        var r = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
        r.ReadBytes(r.ReadInt32() - 4);
        // The procedure name or id is skipped, so every RPC runs as sp_executesql, whatever
        // procedure the client named.
        int nameLength = r.ReadUInt16();
        if (nameLength == 0xFFFF) r.ReadUInt16(); else r.ReadBytes(nameLength * 2);
        r.ReadUInt16();
        var command = db.CreateCommand();
        for (int i = 0; r.BaseStream.Position < message.Length; i++)
        {
            string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
            r.ReadByte();
            object value = ReadValue(r);
            // The second parameter, the declaration list, is dropped, so each parameter keeps the
            // type it was sent with; SQL Server types the parameters from those declarations.
            if (i == 0) command.CommandText = (string)value;
            else if (i > 1) command.Parameters.AddWithValue(name, value);
        }
        bool ok = Execute(command, w, 0xFF);
        if (ok)
        {
            w.Write((byte)0x79);
            w.Write(0);
        }
        Done(w, 0xFE, (ushort)(ok ? 0 : 0x0002), 0);
    }

    static object ReadValue(BinaryReader r)
    {
        byte type = r.ReadByte();
        switch (type)
        {
            case 0xE7:
                int max = r.ReadUInt16();
                r.ReadBytes(5);
                if (max != 0xFFFF)
                {
                    int length = r.ReadUInt16();
                    return length == 0xFFFF ? DBNull.Value : Encoding.Unicode.GetString(r.ReadBytes(length));
                }
                if (r.ReadUInt64() == ulong.MaxValue) return DBNull.Value;
                var text = new MemoryStream();
                for (int chunk = r.ReadInt32(); chunk != 0; chunk = r.ReadInt32()) text.Write(r.ReadBytes(chunk));
                return Encoding.Unicode.GetString(text.ToArray());
            case 0x63:
                r.ReadInt32();
                r.ReadBytes(5);
                int size = r.ReadInt32();
                return size == -1 ? DBNull.Value : Encoding.Unicode.GetString(r.ReadBytes(size));
            case 0x6F:
                r.ReadByte();
                if (r.ReadByte() == 0) return DBNull.Value;
                int days = r.ReadInt32();
                uint ticks = r.ReadUInt32();
                return new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(Math.Round(ticks * 10 / 3.0));
            case 0x26:
                r.ReadByte();
                switch (r.ReadByte())
                {
                    case 0: return DBNull.Value;
                    case 1: return r.ReadByte();
                    case 2: return r.ReadInt16();
                    case 4: return r.ReadInt32();
                    default: return r.ReadInt64();
                }
            // Only these four wire types are read. Any other parameter type throws, and Serve logs
            // the exception and ends the connection; SQL Server accepts such parameters.
            default:
                throw new NotSupportedException("parameter type 0x" + type.ToString("X2"));
        }
    }

    // Sends the result set (or the row count) and the closing done token; on an error, the error token only.
    static bool Execute(SqliteCommand command, BinaryWriter w, byte done)
    {
        var rows = new List<object[]>();
        int count;
        string[] names;
        try
        {
            using (var reader = command.ExecuteReader())
            {
                names = new string[reader.FieldCount];
                for (int i = 0; i < names.Length; i++) names[i] = reader.GetName(i);
                while (reader.Read())
                {
                    var row = new object[names.Length];
                    reader.GetValues(row);
                    rows.Add(row);
                }
                count = names.Length > 0 ? rows.Count : reader.RecordsAffected;
            }
        }
        catch (SqliteException e)
        {
            Error(w, e.Message);
            return false;
        }
        if (names.Length > 0)
        {
            w.Write((byte)0x81);
            w.Write((ushort)names.Length);
            foreach (var name in names)
            {
                w.Write(0);
                w.Write((ushort)0x0001);
                w.Write((byte)0xE7);
                w.Write((ushort)8000);
                w.Write(Collation);
                w.Write(BVarChar(name));
            }
            foreach (var row in rows)
            {
                w.Write((byte)0xD1);
                foreach (var value in row)
                {
                    if (value is DBNull) { w.Write((ushort)0xFFFF); continue; }
                    var bytes = Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                    w.Write((ushort)bytes.Length);
                    w.Write(bytes);
                }
            }
        }
        Done(w, done, 0x0010, count);
        return true;
    }

    static void Error(BinaryWriter w, string message)
    {
        var server = BVarChar("127.0.0.1");
        var text = Encoding.Unicode.GetBytes(message);
        w.Write((byte)0xAA);
        w.Write((ushort)(4 + 1 + 1 + 2 + text.Length + server.Length + 1 + 4));
        w.Write(50000);
        w.Write((byte)1);
        w.Write((byte)16);
        w.Write((ushort)message.Length);
        w.Write(text);
        w.Write(server);
        w.Write((byte)0);
        w.Write(1);
    }

    static void Done(BinaryWriter w, byte token, ushort status, long count)
    {
        w.Write(token);
        w.Write(status);
        w.Write((ushort)0);
        w.Write(count);
    }

    static byte[] BVarChar(string s) => Concat(new[] { (byte)s.Length }, Encoding.Unicode.GetBytes(s));

    static byte[] Concat(byte[] a, byte[] b)
    {
        var c = new byte[a.Length + b.Length];
        a.CopyTo(c, 0);
        b.CopyTo(c, a.Length);
        return c;
    }
}
