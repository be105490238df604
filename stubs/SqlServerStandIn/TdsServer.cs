// Stand-in for Microsoft SQL Server, which these machines cannot run: the part of the TDS protocol that
// System.Data.SqlClient needs (prelogin without encryption, any login, SQL batches, RPC calls, result sets, errors, transactions).
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    public sealed class TdsServer
    {
        static readonly byte[] Collation = { 0x09, 0x04, 0xd0, 0x00, 0x34 };
        static readonly byte[] PreloginReply =
        {
            0x00, 0x00, 0x1a, 0x00, 0x06, 0x01, 0x00, 0x20, 0x00, 0x01, 0x02, 0x00, 0x21, 0x00, 0x01,
            0x03, 0x00, 0x22, 0x00, 0x00, 0x04, 0x00, 0x22, 0x00, 0x01, 0xff,
            0x0f, 0x00, 0x07, 0xd0, 0x00, 0x00, 0x02, 0x00, 0x00
        };

        readonly TcpListener listener;

        public Database Database { get; } = new Database();

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <param name="port">The port to listen on, 0 for any free one</param>
        public TdsServer(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    object saved = null;
                    while (ReadMessage(stream, out byte type, out byte[] message))
                    {
                        var reply = new MemoryStream();
                        var w = new BinaryWriter(reply);
                        switch (type)
                        {
                            case 0x12:
                                w.Write(PreloginReply);
                                break;
                            // The login message is not read at all, so every user name and
                            // password is accepted, whereas SQL Server checks them.
                            case 0x10:
                                WriteLoginReply(w);
                                break;
                            case 0x01:
                                int headers = BitConverter.ToInt32(message, 0);
                                string sql = Encoding.Unicode.GetString(message, headers, message.Length - headers);
                                Reply(w, () => Database.Execute(sql, NewParameters()), false);
                                break;
                            case 0x03:
                                Rpc(w, message);
                                break;
                            case 0x0e:
                                saved = Transaction(w, message, saved);
                                break;
                            case 0x06:
                                WriteDone(w, 0xfd, 0x0020, 0);
                                break;
                        }
                        Send(stream, reply.ToArray());
                    }
                }
                catch (Exception)
                {
                    // the client went away, or sent what this stand-in does not read: close its connection
                }
            }
        }

        static Dictionary<string, string> NewParameters()
        {
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        static bool ReadMessage(Stream stream, out byte type, out byte[] message)
        {
            var body = new MemoryStream();
            var header = new byte[8];
            type = 0;
            message = null;
            do
            {
                if (stream.ReadAtLeast(header, 8, false) < 8)
                {
                    return false;
                }
                type = header[0];
                var packet = new byte[(header[2] << 8 | header[3]) - 8];
                if (stream.ReadAtLeast(packet, packet.Length, false) < packet.Length)
                {
                    return false;
                }
                body.Write(packet);
            }
            while ((header[1] & 0x01) == 0);
            message = body.ToArray();
            return true;
        }

        static void Send(Stream stream, byte[] data)
        {
            byte id = 1;
            int offset = 0;
            do
            {
                int length = Math.Min(4096 - 8, data.Length - offset);
                bool last = offset + length == data.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, id++, 0 });
                stream.Write(data, offset, length);
                offset += length;
            }
            while (offset < data.Length);
        }

        static void WriteLoginReply(BinaryWriter w)
        {
            w.Write((byte)0xe3);
            w.Write((ushort)8);
            w.Write(new byte[] { 0x07, 0x05 });
            w.Write(Collation);
            w.Write((byte)0x00);
            byte[] name = Encoding.Unicode.GetBytes("Microsoft SQL Server");
            w.Write((byte)0xad);
            w.Write((ushort)(10 + name.Length));
            w.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04, (byte)(name.Length / 2) });
            w.Write(name);
            w.Write(new byte[] { 0x0f, 0x00, 0x07, 0xd0 });
            WriteDone(w, 0xfd, 0, 0);
        }

        void Rpc(BinaryWriter w, byte[] message)
        {
            var r = new BinaryReader(new MemoryStream(message));
            r.BaseStream.Position = r.ReadInt32();
            ushort nameLength = r.ReadUInt16();
            string procedure = nameLength == 0xffff ? null : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
            if (procedure == null)
            {
                r.ReadUInt16(); // procedure id: 10, sp_executesql
            }
            r.ReadUInt16(); // option flags
            var statement = new List<string>();
            Dictionary<string, string> parameters = NewParameters();
            while (r.BaseStream.Position < message.Length)
            {
                string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                r.ReadByte(); // status
                string value = ReadValue(r);
                if (name.Length == 0)
                {
                    statement.Add(value); // sp_executesql's statement and declarations
                }
                else
                {
                    parameters[name.TrimStart('@')] = value;
                }
            }
            if (procedure == null)
            {
                Reply(w, () => Database.Execute(statement[0], parameters), true);
            }
            else
            {
                Reply(w, () => Database.Call(procedure, parameters), true);
            }
        }

        /// <summary>
        /// Begins, commits or rolls back the connection's transaction; a rollback puts back what the database
        /// held at its begin. Returns what is saved while the transaction is open
        /// </summary>
        object Transaction(BinaryWriter w, byte[] message, object saved)
        {
            ushort request = BitConverter.ToUInt16(message, BitConverter.ToInt32(message, 0));
            if (request == 8)
            {
                // The rollback puts back the whole database as it was saved at this connection's
                // begin, so changes made since then by other connections go too. SQL Server undoes
                // only the transaction's own changes.
                Database.Restore(saved);
            }
            else if (request != 5 && request != 7)
            {
                throw new InvalidDataException("Transaction request " + request + " is not read by this stand-in");
            }
            // ENVCHANGE begin (8), commit (9) or rollback (10): the transaction's descriptor as new or old value
            w.Write(new byte[] { 0xe3, 11, 0, (byte)(request == 5 ? 8 : request + 2) });
            w.Write(request == 5 ? new byte[] { 8, 1, 0, 0, 0, 0, 0, 0, 0, 0 } : new byte[] { 0, 8, 1, 0, 0, 0, 0, 0, 0, 0 });
            WriteDone(w, 0xfd, 0, 0);
            return request == 5 ? Database.Save() : null;
        }

        static string ReadValue(BinaryReader r)
        {
            byte type = r.ReadByte();
            if (type == 0x63)
            {
                r.ReadBytes(4 + 5);
                return Encoding.Unicode.GetString(r.ReadBytes(r.ReadInt32()));
            }
            // A parameter of any other type throws here, and Serve then closes the connection
            // without sending an error. SQL Server accepts parameters of every type.
            if (type != 0xe7)
            {
                throw new InvalidDataException("Parameter type " + type + " is not read by this stand-in");
            }
            ushort max = r.ReadUInt16();
            r.ReadBytes(5);
            if (max != 0xffff)
            {
                ushort length = r.ReadUInt16();
                return length == 0xffff ? null : Encoding.Unicode.GetString(r.ReadBytes(length));
            }
            if (r.ReadUInt64() == ulong.MaxValue)
            {
                return null;
            }
            var bytes = new MemoryStream();
            for (int chunk = r.ReadInt32(); chunk != 0; chunk = r.ReadInt32())
            {
                bytes.Write(r.ReadBytes(chunk));
            }
            return Encoding.Unicode.GetString(bytes.ToArray());
        }

        /// <summary>
        /// Runs a request and writes its result set, or its error, and the closing tokens of a batch or an RPC
        /// </summary>
        static void Reply(BinaryWriter w, Func<ResultSet> run, bool rpc)
        {
            try
            {
                ResultSet result = run();
                long rows = 0;
                if (result != null)
                {
                    WriteResult(w, result);
                    rows = result.Rows.Count;
                }
                if (rpc)
                {
                    WriteDone(w, 0xff, 0x0011, rows);
                    w.Write((byte)0x79);
                    w.Write(0);
                    WriteDone(w, 0xfe, 0, 0);
                }
                else
                {
                    WriteDone(w, 0xfd, 0x0010, rows);
                }
            }
            catch (SqlServerError e)
            {
                var body = new MemoryStream();
                var b = new BinaryWriter(body);
                b.Write(e.Number);
                b.Write((byte)1);
                b.Write((byte)e.Class);
                b.Write((ushort)e.Message.Length);
                b.Write(Encoding.Unicode.GetBytes(e.Message));
                b.Write((byte)0); // server name
                b.Write((byte)0); // procedure name
                b.Write(1); // line
                w.Write((byte)0xaa);
                w.Write((ushort)body.Length);
                w.Write(body.ToArray());
                if (rpc)
                {
                    WriteDone(w, 0xff, 0x0003, 0);
                    WriteDone(w, 0xfe, 0x0002, 0);
                }
                else
                {
                    WriteDone(w, 0xfd, 0x0002, 0);
                }
            }
        }

        static void WriteResult(BinaryWriter w, ResultSet result)
        {
            w.Write((byte)0x81);
            w.Write((ushort)result.Names.Length);
            for (int i = 0; i < result.Names.Length; i++)
            {
                w.Write(0);
                w.Write((ushort)0x0009);
                switch (result.Types[i])
                {
                    case 'I':
                        w.Write(new byte[] { 0x26, 4 });
                        break;
                    case 'D':
                        w.Write(new byte[] { 0x6f, 8 });
                        break;
                    default:
                        w.Write((byte)0xe7);
                        w.Write((ushort)8000);
                        w.Write(Collation);
                        break;
                }
                w.Write((byte)result.Names[i].Length);
                w.Write(Encoding.Unicode.GetBytes(result.Names[i]));
            }
            foreach (object[] row in result.Rows)
            {
                w.Write((byte)0xd1);
                for (int i = 0; i < row.Length; i++)
                {
                    switch (row[i])
                    {
                        case null:
                            w.Write(result.Types[i] == 'S' ? new byte[] { 0xff, 0xff } : new byte[] { 0 });
                            break;
                        case int number:
                            w.Write((byte)4);
                            w.Write(number);
                            break;
                        case DateTime date:
                            w.Write((byte)8);
                            w.Write((date.Date - new DateTime(1900, 1, 1)).Days);
                            w.Write((uint)(date.TimeOfDay.Ticks * 3 / 100000));
                            break;
                        default:
                            byte[] text = Encoding.Unicode.GetBytes((string)row[i]);
                            w.Write((ushort)text.Length);
                            w.Write(text);
                            break;
                    }
                }
            }
        }

        static void WriteDone(BinaryWriter w, byte token, ushort status, long rows)
        {
            w.Write(token);
            w.Write(status);
            w.Write((ushort)0);
            w.Write(rows);
        }
    }
}
