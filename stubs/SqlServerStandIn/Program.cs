// Stand-in for SQL Server, which cannot be had on these machines. It executes no SQL and keeps no
// state: it speaks just enough TDS for System.Data.SqlClient (prelogin without encryption, login,
// SQL batches), parses each batch with ScriptDom and answers DONE, or ERROR 102 with the parser's
// first error as SQL Server answers a syntax error. It prints one line per batch.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    internal static class Program
    {
        private const byte PreloginPacket = 0x12, LoginPacket = 0x10, BatchPacket = 0x01, ReplyPacket = 0x04;

        /// <summary>
        /// Listens on 127.0.0.1 at the port given as the only argument, one thread per connection.
        /// </summary>
        private static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client)
        {
            string database = "master";
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    byte type;
                    byte[] body;
                    while ((body = ReadMessage(stream, out type)) != null)
                    {
                        if (type == PreloginPacket)
                            Send(stream, PreloginReply());
                        else if (type == LoginPacket)
                        {
                            database = ReadString(body, 68, "master");
                            Send(stream, LoginReply(database, BitConverter.ToInt32(body, 8)));
                        }
                        else if (type == BatchPacket)
                            Send(stream, BatchReply(database, body));
                    }
                }
            }
            catch (IOException)
            {
                // The client went away.
            }
        }

        /// <summary>
        /// Reads the packets of one message up to the one whose status marks it as the last;
        /// returns null when the client has closed the connection.
        /// </summary>
        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream body = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadExactly(stream, header))
                    return null;
                type = header[0];
                byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadExactly(stream, data))
                    return null;
                body.Write(data, 0, data.Length);
                if ((header[1] & 0x01) != 0)
                    return body.ToArray();
            }
        }

        private static bool ReadExactly(Stream stream, byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
            {
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0)
                    return false;
            }
            return true;
        }

        private static void Send(Stream stream, byte[] body)
        {
            byte[] packet = new byte[body.Length + 8];
            packet[0] = ReplyPacket;
            packet[1] = 0x01;
            packet[2] = (byte)(packet.Length >> 8);
            packet[3] = (byte)packet.Length;
            packet[6] = 1;
            body.CopyTo(packet, 8);
            stream.Write(packet, 0, packet.Length);
        }

        /// <summary>
        /// Reads a UTF-16LE string of the login body through its offset/length pair at the given
        /// position.
        /// </summary>
        private static string ReadString(byte[] body, int position, string fallback)
        {
            int offset = BitConverter.ToUInt16(body, position), length = BitConverter.ToUInt16(body, position + 2);
            return length == 0 ? fallback : Encoding.Unicode.GetString(body, offset, length * 2);
        }

        private static byte[] PreloginReply()
        {
            // Options VERSION, ENCRYPTION (2: not supported), INSTOPT, THREADID and MARS, then
            // their data after the terminator.
            byte[][] options = { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            MemoryStream reply = new MemoryStream();
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                reply.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length }, 0, 5);
                offset += options[i].Length;
            }
            reply.WriteByte(0xFF);
            foreach (byte[] option in options)
                reply.Write(option, 0, option.Length);
            return reply.ToArray();
        }

        private static byte[] LoginReply(string database, int packetSize)
        {
            BinaryWriter reply = new BinaryWriter(new MemoryStream());
            WriteToken(reply, 0xE3, w => { w.Write((byte)1); WriteBVarChar(w, database); WriteBVarChar(w, "master"); });
            // Collation Latin1_General, LCID 0x0409, case-insensitive, accent-sensitive.
            WriteToken(reply, 0xE3, w => { w.Write(new byte[] { 7, 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0 }); });
            WriteToken(reply, 0xAD, w =>
            {
                w.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04 });
                WriteBVarChar(w, "SqlServerStandIn");
                w.Write(new byte[] { 16, 0, 0, 0 });
            });
            WriteToken(reply, 0xE3, w => { w.Write((byte)4); WriteBVarChar(w, packetSize.ToString()); WriteBVarChar(w, "4096"); });
            WriteDone(reply, 0);
            return ((MemoryStream)reply.BaseStream).ToArray();
        }

        /// <summary>
        /// Parses the batch text that follows ALL_HEADERS, prints one line for it and answers DONE,
        /// or ERROR 102 with the parser's first error and DONE with the error bit.
        /// </summary>
        private static byte[] BatchReply(string database, byte[] body)
        {
            int headersLength = BitConverter.ToInt32(body, 0);
            string text = Encoding.Unicode.GetString(body, headersLength, body.Length - headersLength);
            IList<ParseError> errors;
            new TSql160Parser(true).Parse(new StringReader(text), out errors);
            string firstLine = new StringReader(text).ReadLine();
            BinaryWriter reply = new BinaryWriter(new MemoryStream());
            if (errors.Count == 0)
            {
                Console.WriteLine("{0} | {1} | ok", database, firstLine);
                WriteDone(reply, 0);
            }
            else
            {
                ParseError error = errors[0];
                Console.WriteLine("{0} | {1} | error 102, line {2}: {3}", database, firstLine, error.Line, error.Message);
                WriteToken(reply, 0xAA, w =>
                {
                    w.Write(102);
                    w.Write(new byte[] { 1, 15 });
                    w.Write((ushort)error.Message.Length);
                    w.Write(Encoding.Unicode.GetBytes(error.Message));
                    WriteBVarChar(w, "SqlServerStandIn");
                    WriteBVarChar(w, "");
                    w.Write(error.Line);
                });
                WriteDone(reply, 0x0002);
            }
            return ((MemoryStream)reply.BaseStream).ToArray();
        }

        /// <summary>
        /// Writes a token with a two-byte length in front of its data.
        /// </summary>
        private static void WriteToken(BinaryWriter writer, byte token, Action<BinaryWriter> writeData)
        {
            MemoryStream data = new MemoryStream();
            writeData(new BinaryWriter(data));
            writer.Write(token);
            writer.Write((ushort)data.Length);
            writer.Write(data.ToArray());
        }

        private static void WriteBVarChar(BinaryWriter writer, string value)
        {
            writer.Write((byte)value.Length);
            writer.Write(Encoding.Unicode.GetBytes(value));
        }

        private static void WriteDone(BinaryWriter writer, ushort status)
        {
            writer.Write((byte)0xFD);
            writer.Write(status);
            writer.Write((ushort)0);
            writer.Write(0L);
        }
    }
}
