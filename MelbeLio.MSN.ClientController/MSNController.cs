using System;
using System.Collections.Generic;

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

        MSNEnumerations.LoginStatus loginStatus = MSNEnumerations.LoginStatus.Offline;

        public MSNController()
        {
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
            }
        }

        public MSNEnumerations.UserStatus Status
        {
            set
            {
            }
        }

        public void startConversation(List<String> users)
        {
        }
    }
}
