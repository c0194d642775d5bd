using System;

namespace MelbeLio.MSN.ClientController
{
    /// <summary>
    /// A message of a conversation: its type, its sender's e-mail and its text.
    /// </summary>
    public class MSNUserMessage
    {
        MSNEnumerations.UserMessageType messageType;
        String username;
        String userPayload;

        internal MSNUserMessage(MSNEnumerations.UserMessageType messageType, String username, String userPayload)
        {
            this.messageType = messageType;
            this.username = username;
            this.userPayload = userPayload;
        }

        /// <summary>
        /// Reads a received MIME payload: the headers tell the type, the text follows the empty line.
        /// </summary>
        internal MSNUserMessage(String username, String mime)
        {
            int bodyStart = mime.IndexOf("\r\n\r\n");

            this.messageType = mime.Substring(0, bodyStart).Contains("Content-Type: text/plain") ? MSNEnumerations.UserMessageType.TextMessage : MSNEnumerations.UserMessageType.OtherMessage;
            this.username = username;
            this.userPayload = mime.Substring(bodyStart + 4);
        }

        public MSNEnumerations.UserMessageType getMessageType()
        {
            return messageType;
        }

        public String getUsername()
        {
            return username;
        }

        public String getUserPayload()
        {
            return userPayload;
        }
    }
}
