namespace MelbeLio.MSN.ClientController
{
    /// <summary>
    /// Holds the enumerations shared by the controller, its switchboards and their callers.
    /// </summary>
    public abstract class MSNEnumerations
    {
        public enum LoginStatus
        {
            Offline,
            Connecting,
            Online
        }

        /// <summary>
        /// In the order of the protocol's status codes NLN, AWY, BSY and HDN.
        /// </summary>
        public enum UserStatus
        {
            Online,
            Away,
            Busy,
            AppearOffline
        }

        /// <summary>
        /// OtherMessage is any received content type other than text/plain.
        /// </summary>
        public enum UserMessageType
        {
            TextMessage,
            OutgoingTextMessage,
            OtherMessage
        }
    }
}
