/*
 * Runs the sign-in on one notification line and keeps the contact list in step with what that line
 * reports. Setting LoginStatus to Online opens the line, and the connected callback sends VER.
 * After that, each reply handled in received sends the next command: USR with the username, USR
 * with the MD5 of the challenge and password, then SYN for the list. The status becomes Online
 * once the last list line is counted. Later list changes update ContactsList and raise events,
 * while XFR and RNG go to the switchboard controller. Every callback runs on the line's reader
 * thread, and when the line closes for any reason, signedOut empties everything and reports
 * Offline.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace MelbeLio.MSN.ClientController
{
    /// <summary>
    /// Signs in to the notification server and keeps the contact list; conversations go through
    /// its switchboard controller.
    /// </summary>
    public class MSNController
    {
        public event MSNEventDelegates.LoginStatusChangedEventDelegate LoginStatusChanged;
        public event MSNEventDelegates.FriendlyNameChangedEventDelegate FriendlyNameChanged;
        public event MSNEventDelegates.ContactAddedEventDelegate ContactAdded;
        public event MSNEventDelegates.GroupModifiedEventDelegate GroupModified;
        public event MSNEventDelegates.GroupMemberChangedEventDelegate GroupMemberChanged;

        /// <summary>
        /// Indexed by the Status setter's (int) cast, so a UserStatus value outside 0 to 3 throws
        /// instead of being sent.
        /// </summary>
        static String[] statusCodes = { "NLN", "AWY", "BSY", "HDN" };

        MSNEnumerations.LoginStatus loginStatus = MSNEnumerations.LoginStatus.Offline;
        /// <summary>
        /// Internal so the switchboard controller can send its XFR on it; a new one is made on each
        /// sign-in.
        /// </summary>
        internal MSNConnection connection;
        /// <summary>
        /// The group and contact lines of the sign-in list still to come, plus one for the list's own reply.
        /// </summary>
        int listLinesMissing;

        public MSNController()
        {
            // The switchboard controller keeps this controller to reach its connection and
            // Username.
            SwitchboardController = new MSNSwitchboardController(this);
        }

        public String Username { get; set; }
        public String Password { get; set; }
        /// <summary>
        /// The signed-in user's own friendly name, given by the server at sign-in.
        /// </summary>
        public String FriendlyName { get; private set; }
        public MSNContactsList ContactsList { get; } = new MSNContactsList();
        public MSNSwitchboardController SwitchboardController { get; }

        public MSNEnumerations.LoginStatus LoginStatus
        {
            get
            {
                return loginStatus;
            }
            set
            {
                // Only a move from Offline starts a sign-in; asking for Online while Connecting or
                // Online does nothing.
                if (value == MSNEnumerations.LoginStatus.Online && loginStatus == MSNEnumerations.LoginStatus.Offline)
                {
                    connection = new MSNConnection();
                    changeLoginStatus(MSNEnumerations.LoginStatus.Connecting);
                    // MSN_SERVER must be host:port, since the connection splits the address at its
                    // colon.
                    connection.open(Environment.GetEnvironmentVariable("MSN_SERVER") ?? "messenger.hotmail.com:1863",
                        delegate() { connection.send("VER", "MSNP7"); }, received, signedOut);
                }
                else if (value == MSNEnumerations.LoginStatus.Offline && loginStatus != MSNEnumerations.LoginStatus.Offline)
                {
                    // The status stays as it is here and turns Offline only when the closed
                    // callback runs signedOut on the reader thread.
                    connection.close();
                }
            }
        }

        public MSNEnumerations.UserStatus Status
        {
            set
            {
                // While Offline or Connecting the change is dropped, not kept for later.
                if (loginStatus == MSNEnumerations.LoginStatus.Online)
                    connection.send("CHG", statusCodes[(int)value]);
            }
        }

        public void startConversation(List<String> users)
        {
            SwitchboardController.startConversation(users);
        }

        void received(String[] command)
        {
            switch (command[0])
            {
                case "VER":
                    connection.send("USR", "MD5 I " + Username);
                    break;
                case "USR":
                    // The challenge reply is "USR id MD5 S challenge", so command[4] is the
                    // challenge; the success reply carries the friendly name in that place
                    // instead. With challenge 123 and password pw, the answer is the hex MD5 of
                    // "123pw".
                    if (command[2] == "MD5")
                    {
                        connection.send("USR", "MD5 S " + md5(command[4] + Password));
                    }
                    else
                    {
                        FriendlyName = Uri.UnescapeDataString(command[4]);
                        connection.send("SYN", "0");
                    }
                    break;
                // Closing ends the reader loop, so signedOut runs and Offline is reported.
                case "911":
                    connection.close();
                    break;
                case "SYN":
                    // The reply is "SYN id version contacts groups". With 3 contacts and 2 groups
                    // this gives 6, and the SYN line itself takes one, leaving 5 LSG and LST
                    // lines. With none of either, Online is reported at once.
                    listLinesMissing = int.Parse(command[3]) + int.Parse(command[4]) + 1;
                    listLineReceived();
                    break;
                case "LSG":
                    // List lines carry no transaction id, so the group id is the first field.
                    addGroup(command[1], command[2]);
                    listLineReceived();
                    break;
                case "LST":
                    addContact(command[1], command[2], command.Length > 3 ? command[3] : null);
                    listLineReceived();
                    break;
                case "ADG":
                    addGroup(command[2], command[3]);
                    break;
                case "RMG":
                    // The name is read before removal because the event reports the group by name.
                    GroupModified?.Invoke(ContactsList.Groups[command[2]], false);
                    ContactsList.Groups.Remove(command[2]);
                    break;
                case "ADD":
                    addContact(command[3], command[4], command.Length > 5 ? command[5] : null);
                    break;
                case "REM":
                    // A fifth field names a group, and only that membership ends; the contact
                    // stays in Contacts. Without it the contact is removed from the list entirely.
                    if (command.Length > 4)
                    {
                        GroupMemberChanged?.Invoke(command[3], ContactsList.Groups[command[4]], false);
                    }
                    else
                    {
                        ContactsList.Contacts.Remove(command[3]);
                        ContactAdded?.Invoke(command[3], false);
                    }
                    break;
                case "XFR":
                    SwitchboardController.transferred(command);
                    break;
                case "RNG":
                    SwitchboardController.ringed(command);
                    break;
            }
        }

        void listLineReceived()
        {
            // Lines past the count take it below zero, so Online is not reported twice.
            if (--listLinesMissing == 0)
                changeLoginStatus(MSNEnumerations.LoginStatus.Online);
        }

        void addGroup(String groupId, String name)
        {
            ContactsList.Groups[groupId] = Uri.UnescapeDataString(name);
            GroupModified?.Invoke(ContactsList.Groups[groupId], true);
        }

        /// <summary>
        /// Reports a contact that isn't listed yet, then its place in each of the comma-separated groups.
        /// </summary>
        void addContact(String username, String friendlyName, String groupIds)
        {
            // A contact already listed, for example by LST and then ADD, keeps its first friendly
            // name and raises no new ContactAdded, but its groups are still reported.
            if (!ContactsList.Contacts.ContainsKey(username))
            {
                ContactsList.Contacts[username] = new MSNContact { FriendlyName = Uri.UnescapeDataString(friendlyName) };
                ContactAdded?.Invoke(username, true);
                FriendlyNameChanged?.Invoke(username, ContactsList.Contacts[username].FriendlyName);
            }
            if (groupIds != null)
            {
                // "1,3" raises two events; an id missing from Groups throws out of received, which
                // ends the line.
                foreach (String groupId in groupIds.Split(','))
                    GroupMemberChanged?.Invoke(username, ContactsList.Groups[groupId], true);
            }
        }

        void signedOut()
        {
            // Reached after close, after a 911, or when the connection fails. Switchboards close
            // first and Offline is reported last, so its handlers see empty lists.
            SwitchboardController.closeAll();
            ContactsList.Contacts.Clear();
            ContactsList.Groups.Clear();
            changeLoginStatus(MSNEnumerations.LoginStatus.Offline);
        }

        void changeLoginStatus(MSNEnumerations.LoginStatus newStatus)
        {
            // Set before the event so handlers that read LoginStatus see the new value.
            loginStatus = newStatus;
            LoginStatusChanged?.Invoke(newStatus);
        }

        static String md5(String text)
        {
            using (MD5 hash = MD5.Create())
            {
                // Gives 32 lowercase hex digits with no dashes, the form the server compares
                // against.
                return BitConverter.ToString(hash.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
