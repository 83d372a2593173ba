// Stand-in for SQL Server, which cannot run here: a small TDS listener on 127.0.0.1 that the real
// System.Data.SqlClient connects to. It answers pre-login without encryption, any SQL login, and
// RPC calls with nvarchar parameters (sized, max and NULL); LogDatabase runs the four
// eXtendedLogging procedures on tables held in memory, as sql/eXtendedLogging.sql does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace eXtendedLogging
{
    /// <summary>
    /// Listens for TDS clients and answers them from one in-memory log database.
    /// </summary>
    public class SqlServerStandIn : IDisposable
    {
        // Message types
        const byte Rpc = 0x03;
        const byte TabularResult = 0x04;
        const byte Attention = 0x06;
        const byte Login7 = 0x10;
        const byte PreLogin = 0x12;

        // Tokens and DONE status bits
        const byte NVarChar = 0xE7;
        const byte DoneToken = 0xFD;
        const byte DoneProcToken = 0xFE;
        const byte DoneInProcToken = 0xFF;
        const ushort DoneError = 0x02;
        const ushort DoneCount = 0x10;
        const ushort DoneAttention = 0x20;
        const int PacketSize = 4096;

        /// <summary>
        /// SQL_Latin1_General_CP1_CI_AS, sent as the default collation and with every nvarchar.
        /// </summary>
        static readonly byte[] collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        readonly LogDatabase database = new LogDatabase();
        TcpListener listener;

        public int Port { get; private set; }

        /// <summary>
        /// Starts listening on 127.0.0.1; port 0 takes a free one.
        /// </summary>
        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;

            // Accept clients in the background
            Task.Run(AcceptClients);
        }

        public void Dispose()
        {
            listener.Stop();
        }

        async Task AcceptClients()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    // The listener was stopped
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        /// <summary>
        /// Answers one client's messages, one at a time, until it closes the connection.
        /// </summary>
        void Serve(TcpClient client)
        {
            using (client)
            {
                Stream stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        // Read one whole message and write its answer
                        byte type = ReadMessage(stream, out byte[] message);
                        var reply = new BinaryWriter(new MemoryStream());
                        if (type == PreLogin)
                            WritePreLogin(reply);
                        else if (type == Login7)
                            WriteLoginAck(reply);
                        else if (type == Rpc)
                            WriteRpcResult(message, reply);
                        else if (type == Attention)
                            WriteDone(reply, DoneToken, DoneAttention, 0);
                        else
                        {
                            WriteError(reply, 50000, "The SQL Server stand-in runs stored procedures only.", "");
                            WriteDone(reply, DoneToken, DoneError, 0);
                        }
                        Send(stream, ((MemoryStream)reply.BaseStream).ToArray());
                    }
                }
                catch (IOException)
                {
                    // The client went away
                }
            }
        }

        /// <summary>
        /// Reads packets up to the one marked end of message; returns the message type.
        /// </summary>
        static byte ReadMessage(Stream stream, out byte[] message)
        {
            var payload = new MemoryStream();
            var header = new byte[8];
            do
            {
                stream.ReadExactly(header);
                var data = new byte[(header[2] << 8 | header[3]) - header.Length];
                stream.ReadExactly(data);
                payload.Write(data);
            }
            while ((header[1] & 0x01) == 0);
            message = payload.ToArray();
            return header[0];
        }

        /// <summary>
        /// Sends a reply as tabular result packets.
        /// </summary>
        static void Send(Stream stream, byte[] payload)
        {
            int offset = 0;
            byte packetID = 1;
            do
            {
                // Header: type, status (1 on the last packet), length in network order, SPID, packet ID, window
                int size = Math.Min(PacketSize - 8, payload.Length - offset);
                byte last = (byte)(offset + size == payload.Length ? 1 : 0);
                stream.Write(new byte[] { TabularResult, last, (byte)((size + 8) >> 8), (byte)(size + 8), 0, 51, packetID++, 0 });
                stream.Write(payload, offset, size);
                offset += size;
            }
            while (offset < payload.Length);
        }

        /// <summary>
        /// Pre-login answer: version 16.0, encryption not supported, instance matched.
        /// </summary>
        static void WritePreLogin(BinaryWriter reply)
        {
            // Option token, offset and length in network order, then the terminator and the option data
            reply.Write(new byte[] { 0x00, 0, 16, 0, 6, 0x01, 0, 22, 0, 1, 0x02, 0, 23, 0, 1, 0xFF });
            reply.Write(new byte[] { 16, 0, 0, 0, 0, 0, 0x02, 0x00 });
        }

        /// <summary>
        /// Accepts any login: the default collation, LOGINACK for TDS 7.4, then DONE.
        /// </summary>
        static void WriteLoginAck(BinaryWriter reply)
        {
            // ENVCHANGE: SQL collation, new value then empty old value
            WriteToken(reply, 0xE3, body =>
            {
                body.Write((byte)7);
                body.Write((byte)collation.Length);
                body.Write(collation);
                body.Write((byte)0);
            });

            // LOGINACK: SQL interface, TDS 7.4 in network order, program name and version
            WriteToken(reply, 0xAD, body =>
            {
                body.Write((byte)1);
                body.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                WriteBVarChar(body, "eXtendedLogging SQL Server stand-in");
                body.Write(new byte[] { 16, 0, 0, 0 });
            });
            WriteDone(reply, DoneToken, 0, 0);
        }

        /// <summary>
        /// Runs one RPC and answers its rows as one nvarchar(max) column, or its SQL error.
        /// </summary>
        void WriteRpcResult(byte[] message, BinaryWriter reply)
        {
            var reader = new BinaryReader(new MemoryStream(message));

            // Skip ALL_HEADERS, whose first field is its own length
            reader.BaseStream.Position = reader.ReadUInt32();

            // Procedure name, or a procedure ID, then the option flags
            ushort nameLength = reader.ReadUInt16();
            string procedure = nameLength == 0xFFFF ? "#" + reader.ReadUInt16() : ReadUnicode(reader, nameLength);
            reader.ReadUInt16();
            try
            {
                // Parameters: name, status, TYPE_INFO, value
                var parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    string name = ReadUnicode(reader, reader.ReadByte());
                    reader.ReadByte();
                    if (reader.ReadByte() != NVarChar)
                        throw new SqlServerError(50000, "The SQL Server stand-in takes nvarchar parameters only.");
                    ushort maxLength = reader.ReadUInt16();
                    reader.ReadBytes(collation.Length);
                    parameters[name] = maxLength == 0xFFFF ? ReadPlp(reader) : ReadNVarChar(reader);
                }
                List<string> rows = database.Call(procedure, parameters);

                // COLMETADATA: one nullable nvarchar(max) column without a name
                reply.Write((byte)0x81);
                reply.Write((ushort)1);
                reply.Write(0u);
                reply.Write((ushort)1);
                reply.Write(NVarChar);
                reply.Write((ushort)0xFFFF);
                reply.Write(collation);
                reply.Write((byte)0);

                // ROW: each value in PLP chunks, its total length, one chunk, the terminator
                foreach (string row in rows)
                {
                    byte[] value = Encoding.Unicode.GetBytes(row);
                    reply.Write((byte)0xD1);
                    reply.Write((ulong)value.Length);
                    if (value.Length > 0)
                    {
                        reply.Write((uint)value.Length);
                        reply.Write(value);
                    }
                    reply.Write(0u);
                }

                // DONEINPROC with the row count, RETURNSTATUS 0, DONEPROC
                WriteDone(reply, DoneInProcToken, DoneCount, rows.Count);
                reply.Write((byte)0x79);
                reply.Write(0);
                WriteDone(reply, DoneProcToken, 0, 0);
            }
            catch (SqlServerError error)
            {
                WriteError(reply, error.Number, error.Message, procedure);
                WriteDone(reply, DoneProcToken, DoneError, 0);
            }
        }

        /// <summary>
        /// A value of a sized nvarchar: its length in bytes (0xFFFF for NULL), then UTF-16.
        /// </summary>
        static string ReadNVarChar(BinaryReader reader)
        {
            ushort length = reader.ReadUInt16();
            return length == 0xFFFF ? null : Encoding.Unicode.GetString(reader.ReadBytes(length));
        }

        /// <summary>
        /// A value of an nvarchar(max): its total length (all ones for NULL), then chunks up to an
        /// empty one.
        /// </summary>
        static string ReadPlp(BinaryReader reader)
        {
            if (reader.ReadUInt64() == ulong.MaxValue)
                return null;
            var value = new MemoryStream();
            for (uint chunk = reader.ReadUInt32(); chunk != 0; chunk = reader.ReadUInt32())
                value.Write(reader.ReadBytes((int)chunk));
            return Encoding.Unicode.GetString(value.ToArray());
        }

        static string ReadUnicode(BinaryReader reader, int characters)
        {
            return Encoding.Unicode.GetString(reader.ReadBytes(characters * 2));
        }

        static void WriteBVarChar(BinaryWriter writer, string text)
        {
            writer.Write((byte)text.Length);
            writer.Write(Encoding.Unicode.GetBytes(text));
        }

        /// <summary>
        /// A token whose body follows its length.
        /// </summary>
        static void WriteToken(BinaryWriter writer, byte token, Action<BinaryWriter> writeBody)
        {
            var body = new BinaryWriter(new MemoryStream());
            writeBody(body);
            byte[] bytes = ((MemoryStream)body.BaseStream).ToArray();
            writer.Write(token);
            writer.Write((ushort)bytes.Length);
            writer.Write(bytes);
        }

        static void WriteDone(BinaryWriter writer, byte token, ushort status, long rowCount)
        {
            writer.Write(token);
            writer.Write(status);
            writer.Write((ushort)0);
            writer.Write(rowCount);
        }

        /// <summary>
        /// ERROR token of severity 16, which SqlClient raises as a SqlException.
        /// </summary>
        static void WriteError(BinaryWriter writer, int number, string text, string procedure)
        {
            WriteToken(writer, 0xAA, body =>
            {
                body.Write(number);
                body.Write((byte)1);
                body.Write((byte)16);
                body.Write((ushort)text.Length);
                body.Write(Encoding.Unicode.GetBytes(text));
                WriteBVarChar(body, "127.0.0.1");
                WriteBVarChar(body, procedure);
                body.Write(1);
            });
        }
    }
}
