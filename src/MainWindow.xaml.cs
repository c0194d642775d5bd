/*
 * Drives the login controls and the contact tree from controller events, which each handler moves
 * onto the UI thread with Dispatcher.Invoke. Tree nodes are indexed by username and by group name,
 * so that later rename, membership and removal events can find them. Contacts first appear under
 * the base node and are moved under a group when a membership event arrives. Switchboards map to
 * conversation windows: a window is created on SwitchboardCreated and shown again on
 * SwitchboardReCreated. Going offline empties the tree, both indexes and the window map, ready for
 * the next login.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MelbeLio.MSN.ClientController;

namespace MSNClientDemonstration
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private delegate void RefreshDelegate();
        MSNController controller;

        /// <summary>
        /// The handlers index this map directly, so an event for a username that was never added
        /// throws KeyNotFoundException. The group map below works the same way.
        /// </summary>
        Dictionary<String, TreeViewItem> contactsTreeNodes = new Dictionary<string, TreeViewItem>();
        Dictionary<String, TreeViewItem> groupsTreeNodes = new Dictionary<string, TreeViewItem>();
        /// <summary>
        /// Keyed by the switchboard object itself, so a re-creation event must deliver the same
        /// instance that was registered on creation.
        /// </summary>
        Dictionary<MSNSwitchboard, ConversationWindow> conversationWindows = new Dictionary<MSNSwitchboard, ConversationWindow>();

        public MainWindow(MSNController controller)
        {
            InitializeComponent();

            this.controller = controller;

            controller.LoginStatusChanged += new MSNEventDelegates.LoginStatusChangedEventDelegate(controller_LoginStatusChanged);
            controller.FriendlyNameChanged += new MSNEventDelegates.FriendlyNameChangedEventDelegate(controller_FriendlyNameChanged);
            controller.ContactAdded += new MSNEventDelegates.ContactAddedEventDelegate(controller_ContactAdded);
            controller.GroupModified += new MSNEventDelegates.GroupModifiedEventDelegate(controller_GroupModified);
            controller.GroupMemberChanged += new MSNEventDelegates.GroupMemberChangedEventDelegate(controller_GroupMemberChanged);

            controller.SwitchboardController.SwitchboardCreated += new MSNEventDelegates.SwitchboardCreated(SwitchboardController_SwitchboardCreated);
            controller.SwitchboardController.SwitchboardReCreated += new MSNEventDelegates.SwitchboardReCreated(SwitchboardController_SwitchboardReCreated);
        }

        private void controller_ContactAdded(string username, bool added)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (RefreshDelegate)delegate()
            {

                if (added)
                {


                    TreeViewItem tvn = new TreeViewItem();
                    tvn.Header = username;
                    // The Tag keeps the account name after the Header is replaced by a friendly
                    // name, so a double-click still starts the conversation with the account name.
                    tvn.Tag = username;
                    tvn.ToolTip = new ToolTip() { Content = username };
                     tvn.MouseDoubleClick += tvi_MouseDoubleClick;
                     

                    // Dictionary.Add throws ArgumentException if the same username is added twice.
                    contactsTreeNodes.Add(username, tvn);

                    baseNode.Items.Add(tvn);
                }
                else
                {
                    TreeViewItem tvn = contactsTreeNodes[username];
                    // The node may sit under the base node or under a group, so it is removed
                    // through its current Parent.
                    TreeViewItem tvnp = (TreeViewItem)tvn.Parent;




                    tvnp.Items.Remove(tvn);
                    contactsTreeNodes.Remove(username);
                }
            });
        }

        private void controller_FriendlyNameChanged(string username, string friendlyName)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (RefreshDelegate)delegate()
            {

                TreeViewItem tvn = contactsTreeNodes[username];

                // Only the displayed Header changes; the Tag and the dictionary key stay the
                // username.
                tvn.Header = friendlyName;
            });
        }

        private void controller_GroupModified(string groupName, bool added)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (RefreshDelegate)delegate()
            {

                if (added)
                {
                    TreeViewItem tvn = new TreeViewItem();
                    tvn.Header = groupName;
                    // Groups are expanded so that contacts moved into them stay visible.
                    tvn.IsExpanded = true;
                    groupsTreeNodes.Add(groupName, tvn);

                    baseNode.Items.Add(tvn);
                }
                else
                {
                    TreeViewItem tvn = groupsTreeNodes[groupName];
                    TreeViewItem tvnp = (TreeViewItem)tvn.Parent;
                    tvnp.Items.Remove(tvn);
                    groupsTreeNodes.Remove(groupName);
                }
            });
        }

        private void controller_GroupMemberChanged(string username, string groupName, bool added)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (RefreshDelegate)delegate()
            {


                // Only additions to a group are handled. When added is false, the node stays where
                // it is.
                if (added)
                {
                    TreeViewItem tvn = contactsTreeNodes[username];
                    TreeViewItem tvng = groupsTreeNodes[groupName];

                    // A WPF element can have only one parent, so the node has to be detached
                    // before it is added to the group.
                    TreeViewItem tvnp = (TreeViewItem)tvn.Parent;
                    tvnp.Items.Remove(tvn);

                    tvng.Items.Add(tvn);
                }
            });
        }

        private void controller_LoginStatusChanged(MSNEnumerations.LoginStatus newStatus)
        {
            // invoke fromt he main thread to avid cross thread access
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (RefreshDelegate)delegate()
            {
                // The branch follows the controller's current LoginStatus property.
                if (controller.LoginStatus == MSNEnumerations.LoginStatus.Offline)
                {
                    connectionButton.Content = "Connect";
                    connectionButton.IsEnabled = true;

                    // Calling the selection handler pushes the chosen status once the client is
                    // online. While offline, that handler's online check makes the call do
                    // nothing. It never reads its event arguments, so passing null is acceptable.
                    statusComboBox_SelectionChanged(this, null);

                    baseNode.Items.Clear();
                    contactsTreeNodes.Clear();
                    groupsTreeNodes.Clear();
                    conversationWindows.Clear();
                }
                else if (controller.LoginStatus == MSNEnumerations.LoginStatus.Online)
                {
                    connectionButton.Content = "Disconnect";
                    connectionButton.IsEnabled = true;

                    statusComboBox_SelectionChanged(this, null);
                }
                else
                {
                    // Any in-between status disables the button, so it cannot be clicked again
                    // while connecting.
                    connectionButton.Content = "Connecting...";
                    connectionButton.IsEnabled = false;
                }
            });
        }

        private void connectionButton_Click(object sender, RoutedEventArgs e)
        {
            // The label is not changed here; it follows LoginStatusChanged. A click during any
            // other status matches neither branch.
            if (controller.LoginStatus == MSNEnumerations.LoginStatus.Offline)
            {
                controller.LoginStatus = MSNEnumerations.LoginStatus.Online;
            }
            else
            {
                if (controller.LoginStatus == MSNEnumerations.LoginStatus.Online)
                {
                    controller.LoginStatus = MSNEnumerations.LoginStatus.Offline;
                }
            }
        }

        private void usernameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The null check is needed because TextChanged can fire inside InitializeComponent,
            // before the controller field is set.
            if (controller != null)
                controller.Username = usernameTextBox.Text;
        }

        private void passwordTextBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (controller != null)
                controller.Password = passwordTextBox.Password;
        }

        private void statusComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (statusComboBox.SelectedItem != null && controller != null && controller.LoginStatus == MSNEnumerations.LoginStatus.Online)
            {
                // The status is chosen by the item's displayed text. "Busy" maps to Busy, while
                // "Online" or any unmatched text stays Online.
                String status = ((ComboBoxItem)statusComboBox.SelectedItem).Content.ToString().Trim();
                MSNEnumerations.UserStatus selectedStatus = MSNEnumerations.UserStatus.Online;

                if (status.Equals("Away"))
                {
                    selectedStatus = MSNEnumerations.UserStatus.Away;
                }
                else if (status.Equals("Busy"))
                {
                    selectedStatus = MSNEnumerations.UserStatus.Busy;
                }
                else if (status.Equals("Appear Offline"))
                {
                    selectedStatus = MSNEnumerations.UserStatus.AppearOffline;
                }

                if (controller != null)
                    controller.Status = selectedStatus;
            }
        }


        private void tvi_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            if (controller != null && controller.LoginStatus == MSNEnumerations.LoginStatus.Online)
            {
                // The sender is the contact node, because this handler is attached only to contact
                // nodes.
                TreeViewItem tvn = (TreeViewItem)sender;
                    String username = null;

                    if (tvn.Tag != null)
                        username = tvn.Tag.ToString();


                    List<String> users = new List<string>();
                    users.Add(username);

                    // No window opens here. One appears when the controller raises
                    // SwitchboardCreated.
                    controller.startConversation(users);
            }
        }

        private void SwitchboardController_SwitchboardReCreated(MSNSwitchboard switchboard)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (RefreshDelegate)delegate()
            {

                // The switchboard must have been registered by SwitchboardCreated. Showing the
                // hidden window keeps its earlier transcript.
                ConversationWindow conversationWindow = conversationWindows[switchboard];
                conversationWindow.Show();
            });
        }

        private void SwitchboardController_SwitchboardCreated(MSNSwitchboard switchboard)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (RefreshDelegate)delegate()
            {

                // The new window subscribes to the switchboard in its constructor. The map entry
                // lets a later re-creation find it, and Add throws if the same switchboard is
                // reported as created twice.
                ConversationWindow conversationWindow = new ConversationWindow(controller, switchboard);

                conversationWindows.Add(switchboard, conversationWindow);
                conversationWindow.Show();
            });
        }
    }
}
