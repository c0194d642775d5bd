namespace MelbeLio.MSN.ClientController
{
    /// <summary>
    /// One conversation's line to a switchboard server.
    /// </summary>
    public class MSNSwitchboard
    {
        public event MSNEventDelegates.MessageRecieved MessageRecieved;
        public event MSNEventDelegates.MessageSent MessageSent;
        public event MSNEventDelegates.SwitchboardUserConnected UserConnected;

        public void sendMessage(MSNUserOutgoingMessage message)
        {
        }
    }
}
