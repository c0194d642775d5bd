/*
 * Signs an MSNController in and turns each of its events into a text line in a list, which tests
 * compare or poll. The static constructor starts one MSNServer and points MSN_SERVER at it before
 * any user exists. The constructor attaches every handler before setting LoginStatus to Online, so
 * even the first Connecting line is caught. Events are recorded from other threads while the test
 * thread reads them, so every access to the list goes through the same lock. The assembly
 * attribute turns off parallel tests because they all share the server and the environment
 * variable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using MelbeLio.MSN.ClientController;
using MSNStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelbeLio.MSN.ClientController.Tests
{
    /// <summary>
    /// A controller signed in as the main window does it, recording its events as lines; all tests share
    /// one stand-in server on a free loopback port.
    /// </summary>
    class SignedInUser
    {
        /// <summary>
        /// Shared by all tests; its port is only known after construction.
        /// </summary>
        internal static MSNServer Server;
        internal MSNController controller = new MSNController();
        internal List<String> events = new List<String>();
        /// <summary>
        /// The switchboard from the most recent SwitchboardCreated event, written on the event
        /// thread.
        /// </summary>
        internal MSNSwitchboard switchboard;

        internal SignedInUser(String username, String password, MSNEnumerations.UserStatus status = MSNEnumerations.UserStatus.Online)
        {
            controller.Username = username;
            controller.Password = password;
            controller.LoginStatusChanged += new MSNEventDelegates.LoginStatusChangedEventDelegate(delegate(MSNEnumerations.LoginStatus newStatus)
            {
                // The requested presence, such as AppearOffline, can only be set once signed in,
                // so it is applied when Online arrives.
                if (newStatus == MSNEnumerations.LoginStatus.Online)
                    controller.Status = status;
                record("status " + newStatus);
            });
            controller.ContactAdded += new MSNEventDelegates.ContactAddedEventDelegate((username, added) => record("contact " + username + " " + added));
            controller.FriendlyNameChanged += new MSNEventDelegates.FriendlyNameChangedEventDelegate((username, name) => record("name " + username + " " + name));
            controller.GroupModified += new MSNEventDelegates.GroupModifiedEventDelegate((name, added) => record("group " + name + " " + added));
            controller.GroupMemberChanged += new MSNEventDelegates.GroupMemberChangedEventDelegate((username, name, added) => record("member " + username + " " + name + " " + added));
            // The switchboard's own handlers are attached before "created" is recorded, so a test
            // that sees "created" can rely on its joins and messages being caught.
            controller.SwitchboardController.SwitchboardCreated += new MSNEventDelegates.SwitchboardCreated(delegate(MSNSwitchboard created)
            {
                switchboard = created;
                created.UserConnected += new MSNEventDelegates.SwitchboardUserConnected((username, joined) => record((joined ? "joined " : "left ") + username));
                created.MessageRecieved += new MSNEventDelegates.MessageRecieved(message => record("received " + message.getMessageType() + " " + message.getUsername() + " " + message.getUserPayload()));
                created.MessageSent += new MSNEventDelegates.MessageSent(message => record("sent " + message.getMessageType() + " " + message.getUserPayload()));
                record("created");
            });
            // True only when the reused switchboard is the same object stored at creation.
            controller.SwitchboardController.SwitchboardReCreated += new MSNEventDelegates.SwitchboardReCreated(reCreated => record("recreated " + (reCreated == switchboard)));
            // Must come last: this starts the sign-in, and events raised before a handler is
            // attached would be lost.
            controller.LoginStatus = MSNEnumerations.LoginStatus.Online;
        }

        internal static SignedInUser online(String username, String password, MSNEnumerations.UserStatus status = MSNEnumerations.UserStatus.Online)
        {
            SignedInUser user = new SignedInUser(username, password, status);
            user.waitFor("status Online");
            return user;
        }

        static SignedInUser()
        {
            // Port 0 asks the OS for any free port; Server.Port then reports the one chosen.
            Server = new MSNServer(0);
            Environment.SetEnvironmentVariable("MSN_SERVER", "localhost:" + Server.Port);
        }

        internal void record(String line)
        {
            // Locks on the list itself, matching seen().
            lock (events)
            {
                events.Add(line);
            }
        }

        /// <summary>
        /// Waits up to ten seconds for the line to be recorded.
        /// </summary>
        internal void waitFor(String line)
        {
            Stopwatch waited = Stopwatch.StartNew();
            while (!seen(line))
            {
                // Fails after ten seconds, listing every line recorded so far to show what arrived
                // instead.
                Assert.True(waited.Elapsed.TotalSeconds < 10, "never seen: " + line + " in " + String.Join(" | ", events));
                // Polls every 20 ms.
                Thread.Sleep(20);
            }
        }

        internal bool seen(String line)
        {
            lock (events)
            {
                // Matches a whole line exactly; a prefix such as "joined" alone would not match.
                return events.Contains(line);
            }
        }
    }
}
