/*
 * Shows one chat session over a switchboard, whose received, sent and user-connected events each
 * move onto the UI thread through Dispatcher.Invoke before touching any state. Every transcript
 * change appends an HTML fragment to one growing string and then assigns the whole string to the
 * frame, so the page is re-rendered from the start each time. The list of connected users decides
 * which join and leave notices are written and also keeps the window title in step. Closing only
 * hides the window, so the main window can show the same instance again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MelbeLio.MSN.ClientController;
using System.ComponentModel;

namespace MSNClientDemonstration
{
    /// <summary>
    /// Interaction logic for ConversationWindow.xaml
    /// </summary>
    public partial class ConversationWindow : Window
    {
        private delegate void RefreshDelegate();
        /// <summary>
        /// Starts with only the opening tags and grows with every event, so each re-render gets
        /// longer as the conversation goes on.
        /// </summary>
        String conversationHTML = "<html><body>";
        MSNSwitchboard switchboard;
        MSNController controller;
        /// <summary>
        /// Holds user names in join order. Its count tells the first peer to join apart from later
        /// joiners.
        /// </summary>
        List<String> connectedUsers = new List<String>();

        public ConversationWindow(MSNController controller, MSNSwitchboard switchboard)
        {
            InitializeComponent();
            this.switchboard = switchboard;
            this.controller = controller;
            // The handlers are attached once here, for the lifetime of this window, because
            // closing hides the window rather than disposing it.
            switchboard.MessageRecieved += new MSNEventDelegates.MessageRecieved(switchboard_MessageRecieved);
            switchboard.MessageSent += new MSNEventDelegates.MessageSent(switchboard_MessageSent);
            switchboard.UserConnected += new MSNEventDelegates.SwitchboardUserConnected(switchboard_UserConnected);
        }

        private void switchboard_UserConnected(String username, bool joined)
        {
            Console.WriteLine("CONNECTED " + username);
            // Invoke is synchronous, so the switchboard's calling thread waits until the UI thread
            // has applied the change.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (RefreshDelegate)delegate()
            {

                if (joined)
                {
                    // The first user to join is the peer the conversation was opened with, so that
                    // join is silent. For example, A joins at count 0 and nothing is written; B
                    // then joins at count 1 and "B connected..." is appended.
                    if (connectedUsers.Count > 0)
                    {
                        conversationHTML += HtmlEncode(username) + " connected...<br />";

                        conversationFrame.DocumentText = conversationHTML;
                    }

                    connectedUsers.Add(username);
                    this.Title += " - " + username;




                }
                else
                {
                    // A leave is announced only while more than one user is connected. If the last
                    // remaining peer leaves at count 1, nothing is written.
                    if (connectedUsers.Count > 1)
                    {
                        conversationHTML += HtmlEncode(username) + " disconnected...<br />";

                        conversationFrame.DocumentText = conversationHTML;
                    }

                    connectedUsers.Remove(username);
                    // Replace removes every occurrence of " - name", which undoes the suffix added
                    // on join.
                    this.Title = this.Title.Replace(" - " + username, "");

                }
            });

        }

        private void switchboard_MessageSent(MSNUserMessage message)
        {
            // Only outgoing text messages are echoed. Other message types pass without any UI
            // work.
            if (message.getMessageType() == MSNEnumerations.UserMessageType.OutgoingTextMessage)
            {

                Console.WriteLine("MESSAGE>>> " + message.getUserPayload());

                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (RefreshDelegate)delegate()
                {


                    // The local user is labelled with the controller's FriendlyName as it stands
                    // when the line is rendered.
                    conversationHTML += HtmlEncode(controller.FriendlyName) + " says: <font color=\"Gray\">" + HtmlEncode(message.getUserPayload()) + "</font><br />";

                    conversationFrame.DocumentText = conversationHTML;

                });
            }
        }

        private void switchboard_MessageRecieved(MSNUserMessage message)
        {
            if (message.getMessageType() == MSNEnumerations.UserMessageType.TextMessage)
            {

                Console.WriteLine("MESSAGE<<< " + message.getUserPayload());

                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (RefreshDelegate)delegate()
                {


                    // A sender who is not in the contact list is shown by e-mail.
                    MSNContact contact;
                    String name = controller.ContactsList.Contacts.TryGetValue(message.getUsername(), out contact) ? contact.FriendlyName : message.getUsername();
                    conversationHTML += HtmlEncode(name) + " says: <font color=\"Gray\">" + HtmlEncode(message.getUserPayload()) + "</font><br />";

                    conversationFrame.DocumentText = conversationHTML;

                });
            }
        }

        private void sendButton_Click(object sender, RoutedEventArgs e)
        {
            // The font name is fixed. The box is cleared at once, and the sent text shows up in
            // the transcript only when MessageSent fires.
            switchboard.sendMessage(new MSNUserOutgoingMessage("Times New Roman", sendTextBox.Text));
            sendTextBox.Text = "";
        }

        /// <summary>
        /// Closing is always cancelled and the window hidden, so the window object survives and can be
        /// shown again when its switchboard is re-created.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }

        private static String HtmlEncode(String text)
        {
            if (text == null)
                return String.Empty;

            // "&" is replaced first so that the ampersands in entities added by the later
            // replacements are not encoded again. For example, "a<b&c" becomes "a&lt;b&amp;c". A
            // null input gives an empty string.
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }
    }
}
