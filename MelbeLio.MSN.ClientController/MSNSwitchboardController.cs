using System;
using System.Collections.Generic;
using System.Linq;

namespace MelbeLio.MSN.ClientController
{
    /// <summary>
    /// Keeps one switchboard per set of contacts and reports when one is created or re-created.
    /// </summary>
    public class MSNSwitchboardController
    {
        public event MSNEventDelegates.SwitchboardCreated SwitchboardCreated;
        public event MSNEventDelegates.SwitchboardReCreated SwitchboardReCreated;

        MSNController controller;
        /// <summary>
        /// Keyed by the contacts' sorted e-mails.
        /// </summary>
        Dictionary<String, MSNSwitchboard> switchboards = new Dictionary<String, MSNSwitchboard>();
        /// <summary>
        /// The switchboards waiting for the server's address, keyed by the transaction id of their XFR.
        /// </summary>
        Dictionary<int, MSNSwitchboard> transfers = new Dictionary<int, MSNSwitchboard>();

        internal MSNSwitchboardController(MSNController controller)
        {
            this.controller = controller;
        }

        internal void startConversation(List<String> users)
        {
            MSNSwitchboard switchboard = find(users);
            if (switchboard.reconnect())
            {
                lock (transfers)
                {
                    transfers[controller.connection.send("XFR", "SB")] = switchboard;
                }
            }
        }

        /// <summary>
        /// XFR: the server's address for a conversation this user starts.
        /// </summary>
        internal void transferred(String[] command)
        {
            MSNSwitchboard switchboard;
            lock (transfers)
            {
                if (!transfers.TryGetValue(int.Parse(command[1]), out switchboard))
                    return;
                transfers.Remove(int.Parse(command[1]));
            }
            switchboard.open(command[3], "USR", controller.Username + " " + command[5]);
        }

        /// <summary>
        /// RNG: a contact invites this user into a conversation.
        /// </summary>
        internal void ringed(String[] command)
        {
            find(new List<String> { command[5] }).open(command[2], "ANS", controller.Username + " " + command[4] + " " + command[1]);
        }

        internal void closeAll()
        {
            List<MSNSwitchboard> closing;
            lock (switchboards)
            {
                closing = switchboards.Values.ToList();
                switchboards.Clear();
            }
            lock (transfers)
            {
                transfers.Clear();
            }
            foreach (MSNSwitchboard switchboard in closing)
                switchboard.close();
        }

        /// <summary>
        /// Returns the users' switchboard, reported as re-created, or a new one, reported as created.
        /// </summary>
        MSNSwitchboard find(List<String> users)
        {
            String key = String.Join(",", users.OrderBy(user => user));
            MSNSwitchboard switchboard;
            bool known;
            lock (switchboards)
            {
                known = switchboards.TryGetValue(key, out switchboard);
                if (!known)
                    switchboards[key] = switchboard = new MSNSwitchboard(users);
            }

            if (known)
                SwitchboardReCreated?.Invoke(switchboard);
            else
                SwitchboardCreated?.Invoke(switchboard);
            return switchboard;
        }
    }
}
