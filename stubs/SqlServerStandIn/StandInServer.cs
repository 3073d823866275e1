// Stand-in for Microsoft SQL Server: speaks enough TDS 7.4 on 127.0.0.1 for System.Data.SqlClient
// and hands every statement to SqliteDatabase.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    public class StandInServer
    {
        const byte DoneToken = 0xFD, DoneProcToken = 0xFE, DoneInProcToken = 0xFF;
        const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;
        // LCID 1033 with SQL_Latin1_General_CP1_CI_AS (sort id 52): code page 1252.
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly Encoding Varchar = Encoding.GetEncoding(1252);

        readonly TcpListener listener;
        readonly SqliteDatabase database;
        readonly List<TcpClient> clients = new List<TcpClient>();

        public StandInServer(int port, string databaseFile, params string[] scripts)
        {
            database = new SqliteDatabase(databaseFile);
            foreach (string script in scripts)
                database.Execute(File.ReadAllText(script), new Dictionary<string, object>(), new List<DataTable>());
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            lock (clients)
                foreach (TcpClient client in clients)
                    client.Close();
            database.Close();
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (clients) clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        void Serve(TcpClient client)
        {
            int packetSize = 4096;
            try
            {
                using (client)
                {
                    Stream stream = client.GetStream();
                    byte type;
                    byte[] message;
                    while ((message = ReadMessage(stream, out type)) != null)
                    {
                        var response = new BinaryWriter(new MemoryStream());
                        switch (type)
                        {
                            case 0x12: PreLogin(response); break;
                            case 0x10: packetSize = Login(message, response); break;
                            case 0x01: Batch(message, response); break;
                            case 0x03: Rpc(message, response); break;
                            // Other packet types, such as an attention or a transaction manager
                            // request, get no reply here; SQL Server answers both.
                            default: continue;
                        }
                        WriteMessage(stream, ((MemoryStream)response.BaseStream).ToArray(), packetSize);
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                lock (clients) clients.Remove(client);
            }
        }

        // A message is one or more packets; the last has the end-of-message bit in its status.
        static byte[] ReadMessage(Stream stream, out byte type)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            type = 0;
            do
            {
                if (!ReadFully(stream, header, 8)) return null;
                type = header[0];
                var body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFully(stream, body, body.Length)) return null;
                message.Write(body, 0, body.Length);
            } while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(buffer, read, count - read)) == 0) return false;
            return true;
        }

        static void WriteMessage(Stream stream, byte[] data, int packetSize)
        {
            byte packetId = 1;
            int offset = 0;
            do
            {
                int length = Math.Min(packetSize - 8, data.Length - offset);
                bool last = offset + length == data.Length;
                var packet = new byte[length + 8];
                // Bytes 4 and 5, the SPID, stay zero here, where SQL Server sends the session's
                // id.
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                packet[6] = packetId++;
                Buffer.BlockCopy(data, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += length;
            } while (offset < data.Length);
            stream.Flush();
        }

        // Options VERSION, ENCRYPTION (NOT_SUP), INSTOPT and MARS, then their data.
        static void PreLogin(BinaryWriter w)
        {
            byte[] options = { 0, 1, 2, 4 };
            byte[][] data = { new byte[] { 12, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                w.Write(options[i]);
                w.Write(new[] { (byte)(offset >> 8), (byte)offset, (byte)0, (byte)data[i].Length });
                offset += data[i].Length;
            }
            w.Write((byte)0xFF);
            foreach (byte[] d in data) w.Write(d);
        }

        // Any user is accepted; the database and packet size come from the LOGIN7 record.
        static int Login(byte[] login, BinaryWriter w)
        {
            int packetSize = BitConverter.ToInt32(login, 8);
            // The database name is taken as sent; SQL Server refuses a login to a database that
            // does not exist, and this stub does not.
            string database = Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, 68), BitConverter.ToUInt16(login, 70) * 2);

            var ack = new BinaryWriter(new MemoryStream());
            ack.Write((byte)1);
            ack.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            BVarChar(ack, "Microsoft SQL Server");
            ack.Write(new byte[] { 12, 0, 0x07, 0xD0 });
            Token(w, 0xAD, ack);

            EnvChange(w, 1, database, "master");
            EnvChange(w, 4, packetSize.ToString(), "4096");
            var collation = new BinaryWriter(new MemoryStream());
            collation.Write((byte)7);
            collation.Write((byte)Collation.Length);
            collation.Write(Collation);
            collation.Write((byte)0);
            Token(w, 0xE3, collation);

            Done(w, DoneToken, 0, 0, 0);
            return packetSize;
        }

        static void EnvChange(BinaryWriter w, byte type, string newValue, string oldValue)
        {
            var env = new BinaryWriter(new MemoryStream());
            env.Write(type);
            BVarChar(env, newValue);
            BVarChar(env, oldValue);
            Token(w, 0xE3, env);
        }

        static void Token(BinaryWriter w, byte token, BinaryWriter body)
        {
            byte[] data = ((MemoryStream)body.BaseStream).ToArray();
            w.Write(token);
            w.Write((ushort)data.Length);
            w.Write(data);
        }

        // ALL_HEADERS, then the statement in UCS-2.
        void Batch(byte[] message, BinaryWriter w)
        {
            int headers = BitConverter.ToInt32(message, 0);
            string sql = Encoding.Unicode.GetString(message, headers, message.Length - headers);
            Done(w, DoneToken, Run(sql, new Dictionary<string, object>(), w, DoneToken), 0, 0);
        }

        // Only sp_executesql (ProcID 10) is known: the statement, the declarations, then the named
        // parameters.
        void Rpc(byte[] message, BinaryWriter w)
        {
            var r = new BinaryReader(new MemoryStream(message));
            r.BaseStream.Position = r.ReadInt32();
            int nameLength = r.ReadUInt16();
            string procedure = nameLength == 0xFFFF ? "#" + r.ReadUInt16() : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
            r.ReadUInt16();
            if (procedure != "#10")
            {
                Error(w, 2812, "Could not find stored procedure '" + procedure + "'.");
                Done(w, DoneProcToken, DoneError, 0, 0);
                return;
            }
            var values = new List<KeyValuePair<string, object>>();
            try
            {
                while (r.BaseStream.Position < r.BaseStream.Length)
                {
                    string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                    r.ReadByte();
                    values.Add(new KeyValuePair<string, object>(name, ReadValue(r)));
                }
            }
            catch (NotSupportedException e)
            {
                Error(w, 8016, e.Message);
                Done(w, DoneProcToken, DoneError, 0, 0);
                return;
            }
            var parameters = new Dictionary<string, object>();
            for (int i = 2; i < values.Count; i++)
                parameters[values[i].Key] = values[i].Value;
            // The declarations in the second value are not read, so each parameter keeps the type
            // it arrived with, where SQL Server converts it to the declared type.
            Done(w, DoneProcToken, Run((string)values[0].Value, parameters, w, DoneInProcToken), 0, 0);
        }

        // TYPE_INFO and value of one RPC parameter.
        static object ReadValue(BinaryReader r)
        {
            byte type = r.ReadByte();
            switch (type)
            {
                case 0x26: // INTN
                case 0x68: // BITN
                case 0x6D: // FLTN
                case 0x6F: // DATETIMN
                    r.ReadByte();
                    int length = r.ReadByte();
                    if (length == 0) return null;
                    if (type == 0x68) return r.ReadByte() != 0;
                    if (type == 0x6D) return length == 4 ? r.ReadSingle() : r.ReadDouble();
                    if (type == 0x6F)
                        return new DateTime(1900, 1, 1).AddDays(r.ReadInt32()).AddTicks(r.ReadUInt32() * 100000L / 3);
                    if (length == 8) return r.ReadInt64();
                    return length == 4 ? r.ReadInt32() : length == 2 ? r.ReadInt16() : (object)r.ReadByte();
                case 0xE7: // NVARCHAR
                case 0xA7: // BIGVARCHAR
                    int maxLength = r.ReadUInt16();
                    r.ReadBytes(5);
                    byte[] data = maxLength == 0xFFFF ? ReadPlp(r) : ReadUShortBytes(r);
                    if (data == null) return null;
                    return (type == 0xE7 ? Encoding.Unicode : Varchar).GetString(data);
                default:
                    // Types SQL Server takes, such as DECIMAL, DATETIME2, GUID or VARBINARY, are
                    // refused here, and Rpc answers them with error 8016.
                    throw new NotSupportedException("The stand-in does not take parameters of TDS type 0x" + type.ToString("X2") + ".");
            }
        }

        static byte[] ReadUShortBytes(BinaryReader r)
        {
            int length = r.ReadUInt16();
            return length == 0xFFFF ? null : r.ReadBytes(length);
        }

        static byte[] ReadPlp(BinaryReader r)
        {
            if (r.ReadUInt64() == ulong.MaxValue) return null;
            var data = new MemoryStream();
            for (uint chunk = r.ReadUInt32(); chunk != 0; chunk = r.ReadUInt32())
                data.Write(r.ReadBytes((int)chunk), 0, (int)chunk);
            return data.ToArray();
        }

        // Result sets each end in a DONE (or DONEINPROC) with their row count, then the rows
        // changed; a failing statement answers an ERROR. Returns the status of the closing DONE.
        ushort Run(string sql, Dictionary<string, object> parameters, BinaryWriter w, byte done)
        {
            var results = new List<DataTable>();
            int changed;
            try
            {
                changed = database.Execute(sql, parameters, results);
            }
            catch (Exception e)
            {
                // Every failure is reported as error 50000, severity 16, with SQLite's message,
                // not the number SQL Server would give.
                Error(w, 50000, e.Message);
                return DoneError;
            }
            foreach (DataTable table in results)
            {
                ColumnMetadata(w, table);
                foreach (DataRow row in table.Rows)
                    Row(w, row);
                Done(w, done, DoneMore | DoneCount, 0xC1, table.Rows.Count);
            }
            if (changed >= 0)
                Done(w, done, DoneMore | DoneCount, 0xC3, changed);
            return 0;
        }

        static void ColumnMetadata(BinaryWriter w, DataTable table)
        {
            w.Write((byte)0x81);
            w.Write((ushort)table.Columns.Count);
            foreach (DataColumn column in table.Columns)
            {
                w.Write(0);
                w.Write((ushort)0x0001);
                Type type = column.DataType;
                // Every column other than int, long, double and DateTime goes out as
                // NVARCHAR(MAX), and every column is flagged nullable, unlike SQL Server, which
                // reports each column's own type, length and nullability.
                if (type == typeof(int) || type == typeof(long)) w.Write(new byte[] { 0x26, (byte)(type == typeof(int) ? 4 : 8) });
                else if (type == typeof(double)) w.Write(new byte[] { 0x6D, 8 });
                else if (type == typeof(DateTime)) w.Write(new byte[] { 0x6F, 8 });
                else
                {
                    w.Write((byte)0xE7);
                    w.Write((ushort)0xFFFF);
                    w.Write(Collation);
                }
                BVarChar(w, column.ColumnName);
            }
        }

        static void Row(BinaryWriter w, DataRow row)
        {
            w.Write((byte)0xD1);
            foreach (DataColumn column in row.Table.Columns)
            {
                object value = row[column];
                Type type = column.DataType;
                if (type == typeof(int) || type == typeof(long) || type == typeof(double) || type == typeof(DateTime))
                {
                    if (value == DBNull.Value) { w.Write((byte)0); continue; }
                    w.Write((byte)(type == typeof(int) ? 4 : 8));
                    if (type == typeof(int)) w.Write((int)value);
                    else if (type == typeof(long)) w.Write((long)value);
                    else if (type == typeof(double)) w.Write((double)value);
                    else
                    {
                        var date = (DateTime)value;
                        w.Write((int)(date.Date - new DateTime(1900, 1, 1)).TotalDays);
                        // Times round to the nearest 1/300 second but stop at 23:59:59.997,
                        // keeping the same day; SQL Server would round 23:59:59.999 up to midnight
                        // of the next day.
                        w.Write((uint)Math.Min(Math.Round(date.TimeOfDay.Ticks * 3 / 100000.0), 25919999));
                    }
                }
                else if (value == DBNull.Value) w.Write(ulong.MaxValue);
                else
                {
                    byte[] data = Encoding.Unicode.GetBytes(value.ToString());
                    w.Write((ulong)data.Length);
                    if (data.Length > 0)
                    {
                        w.Write(data.Length);
                        w.Write(data);
                    }
                    w.Write(0);
                }
            }
        }

        static void Error(BinaryWriter w, int number, string text)
        {
            var error = new BinaryWriter(new MemoryStream());
            error.Write(number);
            error.Write((byte)1);
            error.Write((byte)16);
            error.Write((ushort)text.Length);
            error.Write(Encoding.Unicode.GetBytes(text));
            BVarChar(error, "SqlServerStandIn");
            BVarChar(error, "");
            error.Write(1);
            Token(w, 0xAA, error);
        }

        static void Done(BinaryWriter w, byte token, ushort status, ushort command, long count)
        {
            w.Write(token);
            w.Write(status);
            w.Write(command);
            w.Write(count);
        }

        static void BVarChar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }
    }
}
