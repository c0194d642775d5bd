// A stand-in for the messaging service, not the service itself: one loopback listener plays both the
// notification server and the switchboard server, speaking only the protocol lines that the client
// library uses, for the users of users.txt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace MSNStandIn
{
    /// <summary>
    /// Serves each connection on its own thread; every command is handled under one lock.
    /// </summary>
    public class MSNServer
    {
        Dictionary<String, String[]> users = new();
        /// <summary>
        /// The notification line of each signed-in user.
        /// </summary>
        Dictionary<String, Client> notificationLines = new();
        /// <summary>
        /// Each switchboard cookie gives the user it was made for and the session it opens.
        /// </summary>
        Dictionary<String, (String email, List<Client> session)> cookies = new();
        TcpListener listener;

        public MSNServer(int port)
        {
            foreach (String line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "users.txt")))
            {
                if (!line.StartsWith("#"))
                    users[line.Split(' ')[0]] = line.Split(' ');
            }

            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(accept) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public static void Main(string[] args)
        {
            MSNServer server = new MSNServer(args.Length > 0 ? int.Parse(args[0]) : 1863);
            Console.WriteLine("MSNServer stand-in listening on " + server.listener.LocalEndpoint);

            String line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Contains(' '))
                    server.push(line.Substring(0, line.IndexOf(' ')), line.Substring(line.IndexOf(' ') + 1));
            }
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Writes a server line, such as a list change made elsewhere, to a signed-in user's notification line.
        /// </summary>
        public void push(String email, String line)
        {
            lock (this)
            {
                if (notificationLines.TryGetValue(email, out Client client))
                    client.write(line);
            }
        }

        void accept()
        {
            while (true)
            {
                TcpClient tcpClient = listener.AcceptTcpClient();
                new Thread(() => serve(tcpClient)) { IsBackground = true }.Start();
            }
        }

        void serve(TcpClient tcpClient)
        {
            Client client = new Client(tcpClient);
            try
            {
                String line;
                while ((line = client.reader.ReadLine()) != null && !line.StartsWith("OUT"))
                {
                    String[] command = line.Split(' ');
                    byte[] payload = command[0] == "MSG" ? client.readPayload(int.Parse(command[3])) : null;
                    lock (this)
                    {
                        handle(client, command, payload);
                    }
                }
            }
            catch (Exception)
            {
            }
            lock (this)
            {
                leave(client);
            }
            tcpClient.Close();
        }

        void handle(Client client, String[] command, byte[] payload)
        {
            String reply = command[0] + " " + command[1] + " ";
            switch (command[0])
            {
                case "VER":
                    client.write(reply + "MSNP7");
                    break;
                case "USR" when command[2] == "MD5" && command[3] == "I":
                    client.email = command[4];
                    client.challenge = Random.Shared.NextInt64().ToString();
                    client.write(reply + "MD5 S " + client.challenge);
                    break;
                case "USR" when command[2] == "MD5":
                    if (users.TryGetValue(client.email, out String[] user) && hash(client.challenge + user[1]) == command[4])
                    {
                        notificationLines[client.email] = client;
                        client.write(reply + "OK " + named(client.email));
                    }
                    else
                    {
                        client.write("911 " + command[1]);
                    }
                    break;
                // The client's list version is ignored here and the whole list from users.txt is
                // always sent, whereas the real service sends the lists only when the client's
                // version is out of date.
                case "SYN":
                    String[] groups = users[client.email][3].Split(',');
                    client.write(reply + "1 " + (users[client.email].Length - 4) + " " + groups.Length);
                    foreach (String group in groups)
                        client.write("LSG " + group.Replace('=', ' '));
                    for (int i = 4; i < users[client.email].Length; i++)
                    {
                        String[] contact = users[client.email][i].Split(':');
                        client.write("LST " + named(contact[0]) + (contact.Length > 1 ? " " + contact[1] : ""));
                    }
                    break;
                // The status is stored and echoed only; unlike the real service, contacts get no
                // presence lines when it changes.
                case "CHG":
                    client.status = command[2];
                    client.write(reply + command[2]);
                    break;
                case "XFR":
                    client.write(reply + "SB " + client.address + " CKI " + cookie(client.email, new List<Client>()));
                    break;
                case "USR":
                case "ANS":
                    if (!cookies.Remove(command[3], out var invitation) || invitation.email != command[2])
                        break;
                    client.email = command[2];
                    client.session = invitation.session;
                    for (int i = 0; i < client.session.Count; i++)
                        client.write("IRO " + command[1] + " " + (i + 1) + " " + client.session.Count + " " + named(client.session[i].email));
                    client.write(reply + "OK" + (command[0] == "USR" ? " " + named(client.email) : ""));
                    foreach (Client member in client.session)
                        member.write("JOI " + named(client.email));
                    client.session.Add(client);
                    break;
                case "CAL":
                    if (notificationLines.TryGetValue(command[2], out Client callee) && callee.status != null && callee.status != "HDN")
                    {
                        client.write(reply + "RINGING " + client.session.GetHashCode());
                        callee.write("RNG " + client.session.GetHashCode() + " " + client.address + " CKI " + cookie(command[2], client.session) + " " + named(client.email));
                    }
                    else
                    {
                        client.write("217 " + command[1]);
                    }
                    break;
                case "MSG":
                    foreach (Client member in client.session)
                    {
                        if (member != client)
                            member.write("MSG " + named(client.email) + " " + payload.Length, payload);
                    }
                    break;
            }
        }

        void leave(Client client)
        {
            if (client.email != null && notificationLines.GetValueOrDefault(client.email) == client)
                notificationLines.Remove(client.email);
            if (client.session != null && client.session.Remove(client))
            {
                foreach (Client member in client.session)
                    member.write("BYE " + client.email);
            }
        }

        String named(String email)
        {
            return email + " " + users[email][2];
        }

        String cookie(String email, List<Client> session)
        {
            String cookie = Guid.NewGuid().ToString("N");
            cookies[cookie] = (email, session);
            return cookie;
        }

        static String hash(String text)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>
        /// One connection, on either role.
        /// </summary>
        class Client
        {
            internal StreamReader reader;
            internal String address;
            internal String email;
            internal String challenge;
            internal String status;
            internal List<Client> session;
            Stream stream;

            internal Client(TcpClient tcpClient)
            {
                stream = tcpClient.GetStream();
                reader = new StreamReader(stream, new UTF8Encoding(false));
                address = tcpClient.Client.LocalEndPoint.ToString();
            }

            /// <summary>
            /// Reads characters until they make up the given number of UTF-8 bytes.
            /// </summary>
            internal byte[] readPayload(int length)
            {
                StringBuilder payload = new StringBuilder();
                while (Encoding.UTF8.GetByteCount(payload.ToString()) < length)
                {
                    int character = reader.Read();
                    if (character < 0)
                        throw new IOException("The line closed inside a payload.");
                    payload.Append((char)character);
                }
                return Encoding.UTF8.GetBytes(payload.ToString());
            }

            internal void write(String line, byte[] payload = null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(line + "\r\n");
                try
                {
                    stream.Write(bytes);
                    if (payload != null)
                        stream.Write(payload);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
