using System;
using System.Collections.Generic;
using System.Text;

namespace MelbeLio.MSN.ClientController
{
    /// <summary>
    /// One conversation with a set of contacts. It is kept after the conversation ends, and is opened
    /// again when the conversation is re-created.
    /// </summary>
    public class MSNSwitchboard
    {
        public event MSNEventDelegates.MessageRecieved MessageRecieved;
        public event MSNEventDelegates.MessageSent MessageSent;
        public event MSNEventDelegates.SwitchboardUserConnected UserConnected;

        /// <summary>
        /// The contacts to call on a line this user opens.
        /// </summary>
        List<String> users;
        List<String> connectedUsers = new List<String>();
        /// <summary>
        /// The line to the switchboard server; null once the conversation has ended.
        /// </summary>
        MSNConnection connection;

        internal MSNSwitchboard(List<String> users)
        {
            this.users = users;
        }

        public void sendMessage(MSNUserOutgoingMessage message)
        {
            MSNConnection line = connection;
            String mime = message.getMime();
            if (line != null)
            {
                line.send("MSG", "N " + Encoding.UTF8.GetByteCount(mime), mime);
                MessageSent?.Invoke(message);
            }
        }

        /// <summary>
        /// Gives a switchboard whose conversation has ended a line still to be opened, and says whether it did.
        /// </summary>
        internal bool reconnect()
        {
            lock (this)
            {
                if (connection != null)
                    return false;
                connection = new MSNConnection();
                return true;
            }
        }

        /// <summary>
        /// Opens a line in place of the one it has, and joins the conversation with USR or ANS.
        /// </summary>
        internal void open(String address, String command, String arguments)
        {
            MSNConnection opened = new MSNConnection();
            MSNConnection replaced;
            lock (this)
            {
                replaced = connection;
                connection = opened;
                connectedUsers.Clear();
            }
            replaced?.close();

            opened.open(address, delegate() { opened.send(command, arguments); }, reply => received(opened, reply), delegate() { end(opened); });
        }

        internal void close()
        {
            connection?.close();
        }

        /// <summary>
        /// Ends the conversation on the line, so that the next re-creation opens a new one.
        /// </summary>
        void end(MSNConnection line)
        {
            lock (this)
            {
                if (connection == line)
                    connection = null;
            }
            line.close();
        }

        void received(MSNConnection line, String[] command)
        {
            switch (command[0])
            {
                case "USR":
                    foreach (String user in users)
                        line.send("CAL", user);
                    break;
                case "JOI":
                case "IRO":
                    String joined = command[0] == "JOI" ? command[1] : command[4];
                    connectedUsers.Add(joined);
                    UserConnected?.Invoke(joined, true);
                    break;
                case "BYE":
                    connectedUsers.Remove(command[1]);
                    if (connectedUsers.Count == 0)
                        end(line);
                    UserConnected?.Invoke(command[1], false);
                    break;
                case "217":
                    if (connectedUsers.Count == 0)
                        end(line);
                    break;
                case "MSG":
                    MessageRecieved?.Invoke(new MSNUserMessage(command[1], line.readPayload(int.Parse(command[3]))));
                    break;
            }
        }
    }
}
