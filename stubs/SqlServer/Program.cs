// Stand-in for Microsoft SQL Server, which can't be had here: a TDS server on 127.0.0.1 that speaks
// what Mono's SqlClient sends (TDS 7.4, no encryption) and hands each SQL batch and each stored
// procedure call to PostgreSQL through Npgsql, values as parameters, then sends back what it returns.
// A procedure is a PostgreSQL function of the same name; one that returns refcursors returns a
// result set a cursor. Usage: SqlServer <port> <Npgsql connection string>
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
var dataSource = NpgsqlDataSource.Create(args[1]);
var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new TdsSession(client, dataSource).Run());
}

class TdsSession(TcpClient client, NpgsqlDataSource dataSource)
{
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1_General, code page 1252
    static readonly Dictionary<string, string> ConvertStyles = new() { ["106"] = "DD Mon YYYY" };
    readonly Stream stream = client.GetStream();
    BinaryWriter w;
    byte doneToken; // DONE after a batch's result set, DONEINPROC after a procedure's

    public void Run()
    {
        using (client)
        using (var connection = dataSource.OpenConnection())
        {
            try
            {
                while (true)
                {
                    var (type, message) = ReadMessage();
                    var output = new MemoryStream();
                    w = new BinaryWriter(output, Encoding.Unicode);
                    switch (type)
                    {
                        case 0x12: PreLogin(); break;
                        case 0x10: Login(); break;
                        case 0x01: Execute(connection, SqlBatch(message), null, false); break;
                        case 0x03: Rpc(connection, message); break;
                        default: Done(0xFD, 0x20, 0); break; // attention: the request is over
                    }
                    Send(output.ToArray());
                }
            }
            catch (EndOfStreamException) { }
            catch (IOException) { }
        }
    }

    (byte, byte[]) ReadMessage()
    {
        var body = new MemoryStream();
        var header = new byte[8];
        do
        {
            stream.ReadExactly(header);
            var part = new byte[(header[2] << 8 | header[3]) - 8];
            stream.ReadExactly(part);
            body.Write(part);
        } while ((header[1] & 1) == 0);
        return (header[0], body.ToArray());
    }

    void Send(byte[] data)
    {
        int offset = 0;
        byte packet = 1;
        do
        {
            int n = Math.Min(4088, data.Length - offset);
            bool last = offset + n == data.Length;
            stream.Write([0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, packet++, 0]);
            stream.Write(data, offset, n);
            offset += n;
        } while (offset < data.Length);
    }

    /// <summary>
    /// Encryption is always answered as not supported, whereas SQL Server can negotiate TLS.
    /// </summary>
    void PreLogin()
    {
        // VERSION at 11 (6 bytes), ENCRYPTION at 17 (1 byte: NOT_SUP), terminator.
        w.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 11, 0, 0, 0, 0, 0, 0x02 });
    }

    /// <summary>
    /// The login record's user name and password are never read and the login is always
    /// acknowledged, whereas SQL Server authenticates and rejects bad credentials.
    /// </summary>
    void Login()
    {
        const string name = "SqlServer stand-in";
        w.Write((byte)0xAD);
        w.Write((ushort)(10 + 1 + name.Length * 2));
        w.Write(new byte[] { 1, 0x74, 0, 0, 4 });
        BVarChar(name);
        w.Write(new byte[] { 11, 0, 0, 0 });
        EnvChange(1, "program", "master");
        EnvChange(4, "4096", "4096");
        w.Write(new byte[] { 0xE3, 8, 0, 7, 5 });
        w.Write(Collation);
        w.Write((byte)0);
        Done(0xFD, 0, 0);
    }

    static string SqlBatch(byte[] m)
    {
        int headers = BitConverter.ToInt32(m, 0);
        // Only CONVERT with style 106 is rewritten. Other styles and any other SQL Server-only
        // syntax reach PostgreSQL unchanged and fail or act differently.
        return Regex.Replace(Encoding.Unicode.GetString(m, headers, m.Length - headers),
            @"convert\s*\(\s*n?varchar\s*(\(\s*\d+\s*\))?\s*,\s*([^,()]+?)\s*,\s*(\d+)\s*\)",
            c => ConvertStyles.TryGetValue(c.Groups[3].Value, out var f) ? $"to_char({c.Groups[2].Value}, '{f}')" : c.Value,
            RegexOptions.IgnoreCase);
    }

    void Rpc(NpgsqlConnection connection, byte[] m)
    {
        int p = BitConverter.ToInt32(m, 0);
        int length = BitConverter.ToUInt16(m, p);
        string procedure = Encoding.Unicode.GetString(m, p + 2, length * 2).Trim('[', ']');
        p += 4 + length * 2;
        var names = new List<string>();
        var parameters = new List<NpgsqlParameter>();
        while (p < m.Length && m[p] != 0xFF && m[p] != 0x80)
        {
            int nameLength = m[p];
            names.Add(Quote(Encoding.Unicode.GetString(m, p + 1, nameLength * 2).TrimStart('@')) + " => $" + (names.Count + 1));
            p += 2 + nameLength * 2;
            parameters.Add(ReadValue(m, ref p));
        }
        Execute(connection, $"select * from {Quote(procedure)}({string.Join(", ", names)})", parameters, true);
    }

    static string Quote(string name) => "\"" + name.ToLowerInvariant().Replace("\"", "\"\"") + "\"";

    static NpgsqlParameter ReadValue(byte[] m, ref int p)
    {
        byte type = m[p++];
        if (type == 0x26 || type == 0x6F) // INTN, DATETIMN
        {
            int n = m[p + 1];
            p += 2 + n;
            if (n == 0) return new NpgsqlParameter { Value = DBNull.Value };
            if (type == 0x26) return new NpgsqlParameter { Value = n == 8 ? BitConverter.ToInt64(m, p - 8) : (object)BitConverter.ToInt32(m, p - 4) };
            var date = new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(m, p - 8)).AddTicks(BitConverter.ToUInt32(m, p - 4) * 100000L / 3);
            return new NpgsqlParameter { Value = date, NpgsqlDbType = NpgsqlDbType.Timestamp };
        }
        // Parameters other than int, datetime, nvarchar and varchar throw here, whereas SQL Server
        // accepts all of its types.
        if (type != 0xE7 && type != 0xA7) throw new NotSupportedException("parameter type 0x" + type.ToString("X2"));
        int max = BitConverter.ToUInt16(m, p);
        p += 7; // max length and collation
        byte[] bytes = null;
        if (max != 0xFFFF)
        {
            int n = BitConverter.ToUInt16(m, p);
            p += 2;
            if (n != 0xFFFF) bytes = m[p..(p += n)];
        }
        else if (BitConverter.ToUInt64(m, p) != ulong.MaxValue) // PLP: total length, then chunks up to an empty one
        {
            var plp = new MemoryStream();
            p += 8;
            for (int n; (n = BitConverter.ToInt32(m, p)) != 0; p += 4 + n) plp.Write(m, p + 4, n);
            bytes = plp.ToArray();
            p += 4;
        }
        else p += 8;
        if (bytes == null) return new NpgsqlParameter { Value = DBNull.Value };
        var text = type == 0xE7 ? Encoding.Unicode.GetString(bytes) : Encoding.GetEncoding(1252).GetString(bytes);
        // Unknown: PostgreSQL converts the text to the type that the function declares, as SQL Server would.
        return new NpgsqlParameter { Value = text, NpgsqlDbType = NpgsqlDbType.Unknown };
    }

    void Execute(NpgsqlConnection connection, string sql, List<NpgsqlParameter> parameters, bool procedure)
    {
        doneToken = procedure ? (byte)0xFF : (byte)0xFD;
        try
        {
            // The whole batch runs in one transaction committed at the end, so an error undoes
            // earlier statements of the batch. SQL Server in autocommit mode commits each
            // statement on its own.
            using var transaction = connection.BeginTransaction();
            var cursors = new List<string>();
            using (var command = new NpgsqlCommand(sql, connection, transaction))
            {
                command.Parameters.AddRange(parameters?.ToArray() ?? []);
                Read(command, cursors);
            }
            foreach (var cursor in cursors)
            {
                using var fetch = new NpgsqlCommand("fetch all from " + Quote(cursor), connection, transaction);
                Read(fetch, null);
            }
            transaction.Commit();
        }
        catch (PostgresException e)
        {
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + e.MessageText.Length * 2 + 1 + 1 + 4));
            // Every error goes out as number 50000, state 1, severity 16, whatever PostgreSQL
            // reported. SQL Server sends the error's own number and severity.
            w.Write(50000);
            w.Write(new byte[] { 1, 16 });
            w.Write((ushort)e.MessageText.Length);
            w.Write(e.MessageText.ToCharArray());
            w.Write(new byte[] { 0, 0, 0, 0, 0, 0 });
            Done(doneToken, 0x02, 0);
        }
        if (procedure)
        {
            w.Write((byte)0x79);
            // The return status is always 0, unlike SQL Server, which returns the procedure's
            // RETURN value.
            w.Write(0);
        }
        // This DONE never carries a row count, so inserts, updates and deletes report no affected
        // rows, unlike SQL Server.
        Done(procedure ? (byte)0xFE : (byte)0xFD, 0, 0);
    }

    // Sends each result set of the command; a result of refcursors is kept to be fetched instead.
    void Read(NpgsqlCommand command, List<string> cursors)
    {
        using var reader = command.ExecuteReader();
        do
        {
            if (reader.FieldCount == 0 || reader.GetDataTypeName(0) == "void") continue;
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                for (int i = 0; i < row.Length; i++) if (row[i] is DateOnly d) row[i] = d.ToDateTime(TimeOnly.MinValue);
                rows.Add(row);
            }
            if (cursors != null && reader.FieldCount == 1 && reader.GetDataTypeName(0) == "refcursor")
                cursors.AddRange(rows.Select(r => (string)r[0]));
            else
                ResultSet(reader, rows);
        } while (reader.NextResult());
    }

    void ResultSet(NpgsqlDataReader reader, List<object[]> rows)
    {
        int count = reader.FieldCount;
        var types = new Type[count];
        var scales = new byte[count];
        w.Write((byte)0x81);
        w.Write((ushort)count);
        for (int i = 0; i < count; i++)
        {
            types[i] = reader.GetFieldType(i) == typeof(DateOnly) ? typeof(DateTime) : reader.GetFieldType(i);
            w.Write(0);
            w.Write((ushort)1); // nullable
            if (types[i] == typeof(int) || types[i] == typeof(long) || types[i] == typeof(short))
                w.Write(new byte[] { 0x26, IntSize(types[i]) });
            else if (types[i] == typeof(decimal))
            {
                scales[i] = rows.Select(r => r[i] is decimal d ? d.Scale : (byte)0).DefaultIfEmpty((byte)0).Max();
                // A decimal column is declared with precision 38 and the largest scale among its
                // values, rather than the column's declared precision and scale.
                w.Write(new byte[] { 0x6C, 17, 38, scales[i] });
            }
            else if (types[i] == typeof(DateTime)) w.Write(new byte[] { 0x6F, 8 });
            else if (types[i] == typeof(bool)) w.Write(new byte[] { 0x68, 1 });
            else if (types[i] == typeof(double) || types[i] == typeof(float)) w.Write(new byte[] { 0x6D, 8 });
            else
            {
                types[i] = typeof(string);
                // Any other column type is sent as nvarchar(max) text.
                w.Write(new byte[] { 0xE7, 0xFF, 0xFF });
                w.Write(Collation);
            }
            BVarChar(reader.GetName(i));
        }
        foreach (var row in rows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < count; i++) WriteValue(types[i], scales[i], row[i]);
        }
        Done(doneToken, 0x11, rows.Count);
    }

    void WriteValue(Type type, byte scale, object value)
    {
        bool isNull = value == null || value is DBNull;
        if (type == typeof(string))
        {
            if (isNull) { w.Write(ulong.MaxValue); return; }
            var bytes = Encoding.Unicode.GetBytes(value.ToString());
            w.Write((ulong)bytes.Length);
            if (bytes.Length > 0) { w.Write(bytes.Length); w.Write(bytes); }
            w.Write(0);
            return;
        }
        if (isNull) { w.Write((byte)0); return; }
        switch (value)
        {
            case int or long or short:
                w.Write(IntSize(type));
                if (type == typeof(int)) w.Write((int)value); else if (type == typeof(long)) w.Write((long)value); else w.Write((short)value);
                break;
            case decimal d:
                var bits = decimal.GetBits(d + new decimal(0, 0, 0, false, scale));
                w.Write((byte)17);
                w.Write((byte)(d < 0 ? 0 : 1));
                w.Write(bits[0]); w.Write(bits[1]); w.Write(bits[2]); w.Write(0);
                break;
            case DateTime t:
                w.Write((byte)8);
                w.Write((t.Date - new DateTime(1900, 1, 1)).Days);
                w.Write((uint)Math.Round(t.TimeOfDay.TotalMilliseconds * 0.3));
                break;
            case bool b: w.Write((byte)1); w.Write(b); break;
            default: w.Write((byte)8); w.Write(Convert.ToDouble(value)); break;
        }
    }

    static byte IntSize(Type type) => (byte)(type == typeof(int) ? 4 : type == typeof(long) ? 8 : 2);

    void Done(byte token, ushort status, long rows)
    {
        w.Write(token);
        w.Write(status);
        w.Write((ushort)0);
        w.Write(rows);
    }

    void EnvChange(byte type, string value, string old)
    {
        w.Write((byte)0xE3);
        w.Write((ushort)(3 + (value.Length + old.Length) * 2));
        w.Write(type);
        BVarChar(value);
        BVarChar(old);
    }

    void BVarChar(string s)
    {
        w.Write((byte)s.Length);
        w.Write(s.ToCharArray());
    }
}
