/*
 * Builds the text that a switchboard sends for a message: plain-text headers, the escaped font, an
 * empty line, then the text.
 */
using System;

namespace MelbeLio.MSN.ClientController
{
    /// <summary>
    /// A text message to send, written in the given font.
    /// </summary>
    public class MSNUserOutgoingMessage : MSNUserMessage
    {
        String font;

        public MSNUserOutgoingMessage(String font, String text)
            : base(MSNEnumerations.UserMessageType.OutgoingTextMessage, null, text)
        {
            this.font = font;
        }

        internal String getMime()
        {
            return "MIME-Version: 1.0\r\nContent-Type: text/plain; charset=UTF-8\r\nX-MMS-IM-Format: FN=" + Uri.EscapeDataString(font) + "; EF=; CO=0; CS=0; PF=0\r\n\r\n" + getUserPayload();
        }
    }
}
