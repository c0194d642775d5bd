using System;

namespace MelbeLio.MSN.ClientController
{
    /// <summary>
    /// Holds the delegate types of the controller's and the switchboards' events. Every event is
    /// raised on a connection's reader thread.
    /// </summary>
    public abstract class MSNEventDelegates
    {
        public delegate void LoginStatusChangedEventDelegate(MSNEnumerations.LoginStatus newStatus);
        public delegate void FriendlyNameChangedEventDelegate(String username, String friendlyName);
        public delegate void ContactAddedEventDelegate(String username, bool added);
        public delegate void GroupModifiedEventDelegate(String groupName, bool added);
        public delegate void GroupMemberChangedEventDelegate(String username, String groupName, bool added);
        public delegate void SwitchboardCreated(MSNSwitchboard switchboard);
        public delegate void SwitchboardReCreated(MSNSwitchboard switchboard);
        public delegate void MessageRecieved(MSNUserMessage message);
        public delegate void MessageSent(MSNUserMessage message);
        public delegate void SwitchboardUserConnected(String username, bool joined);
    }
}
