using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MelbeLio.MSN.ClientController
{
    /// <summary>
    /// A line to a notification or switchboard server. Commands are written from any thread; the
    /// replies are read on the line's own thread.
    /// </summary>
    internal class MSNConnection
    {
        TcpClient client = new TcpClient();
        NetworkStream writer;
        BufferedStream reader;
        int transactionId;

        /// <summary>
        /// Connects on a new thread, calls connected, hands each received line, split at its spaces, to
        /// received until the line ends, then calls closed.
        /// </summary>
        internal void open(String address, Action connected, Action<String[]> received, Action closed)
        {
            new Thread(delegate()
            {
                try
                {
                    client.Connect(address.Split(':')[0], int.Parse(address.Split(':')[1]));
                    writer = client.GetStream();
                    reader = new BufferedStream(writer);
                    connected();

                    String line;
                    while ((line = readLine()) != null)
                        received(line.Split(' '));
                }
                catch (Exception)
                {
                }
                close();
                closed();
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Writes a command with the next transaction id, and returns that id.
        /// </summary>
        internal int send(String command, String arguments, String payload = "")
        {
            int id = Interlocked.Increment(ref transactionId);
            write(command + " " + id + " " + arguments + "\r\n" + payload);
            return id;
        }

        /// <summary>
        /// Reads a payload that follows its command: the given number of UTF-8 bytes.
        /// </summary>
        internal String readPayload(int length)
        {
            return Encoding.UTF8.GetString(new BinaryReader(reader).ReadBytes(length));
        }

        internal void close()
        {
            write("OUT\r\n");
            client.Close();
        }

        String readLine()
        {
            MemoryStream line = new MemoryStream();
            int next;
            while ((next = reader.ReadByte()) != '\n')
            {
                if (next < 0)
                    return null;
                line.WriteByte((byte)next);
            }
            return Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r');
        }

        /// <summary>
        /// A line that isn't connected yet, or is closed, drops what is written.
        /// </summary>
        void write(String text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            lock (this)
            {
                try
                {
                    writer.Write(bytes, 0, bytes.Length);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
