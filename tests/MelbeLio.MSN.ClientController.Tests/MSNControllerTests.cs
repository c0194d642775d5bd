/*
 * Drives an MSNController against the shared server through SignedInUser and compares the recorded
 * event lines with exact expected sequences. The first test checks the order of sign-in events,
 * and that signing out empties the contact list. The second checks that a wrong password and a
 * refused connection both end with only Connecting followed by Offline. The third pushes
 * list-change commands from the server and checks the events they raise, in order.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace MelbeLio.MSN.ClientController.Tests
{
    public class MSNControllerTests
    {
        [Fact]
        public void SignInListsGroupsThenContactsAndSignOutGoesOffline()
        {
            SignedInUser alice = SignedInUser.online("alice@example.com", "alice-pass");

            // Exact order: groups come before contacts, each contact's name and membership lines
            // follow it directly, and Online comes last.
            Assert.Equal(new[]
            {
                "status Connecting",
                "group Best Friends True",
                "contact bob@example.com True",
                "name bob@example.com Bob Jones",
                "member bob@example.com Best Friends True",
                "contact carol@example.com True",
                "name carol@example.com Carol White",
                "status Online"
            }, alice.events);
            // The list above has no name line for alice, so the user's own name is checked through
            // the property instead.
            Assert.Equal("Alice Smith", alice.controller.FriendlyName);
            Assert.Equal("Carol White", alice.controller.ContactsList.Contacts["carol@example.com"].FriendlyName);

            alice.controller.LoginStatus = MSNEnumerations.LoginStatus.Offline;
            // Sign-out completes asynchronously, so the test waits for Offline before checking
            // that the contacts were cleared.
            alice.waitFor("status Offline");
            Assert.Empty(alice.controller.ContactsList.Contacts);
        }

        [Fact]
        public void WrongPasswordOrUnreachableServerEndsOffline()
        {
            // Built directly rather than through online(), which would wait for an Online status
            // that never arrives.
            SignedInUser refused = new SignedInUser("alice@example.com", "wrong");
            refused.waitFor("status Offline");
            Assert.Equal(new[] { "status Connecting", "status Offline" }, refused.events);

            // Port 0 lets the OS pick a free port; stopping the listener straight away leaves that
            // port closed, so the connection is refused.
            TcpListener closedPort = new TcpListener(IPAddress.Loopback, 0);
            closedPort.Start();
            closedPort.Stop();
            // Creating the user above already ran SignedInUser's static constructor, so this saves
            // the shared server's address; the finally block restores it for later tests.
            String server = Environment.GetEnvironmentVariable("MSN_SERVER");
            Environment.SetEnvironmentVariable("MSN_SERVER", "localhost:" + ((IPEndPoint)closedPort.LocalEndpoint).Port);
            try
            {
                SignedInUser unreachable = new SignedInUser("alice@example.com", "alice-pass");
                unreachable.waitFor("status Offline");
                Assert.Equal(new[] { "status Connecting", "status Offline" }, unreachable.events);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MSN_SERVER", server);
            }
        }

        [Fact]
        public void PushedListChangesRaiseTheTreesEvents()
        {
            SignedInUser alice = SignedInUser.online("alice@example.com", "alice-pass");
            // Drops the sign-in lines so only the pushed changes are compared.
            alice.events.Clear();

            // Trace: ADG adds group 7, with %20 decoded to a space. ADD gives dave a contact line,
            // a name line and a membership line. ADD for carol, already a contact, gives only a
            // membership line. REM with a group removes that membership, REM without one removes
            // the contact, and RMG removes the group.
            foreach (String line in new[] { "ADG 0 7 Work%20Mates", "ADD 0 FL dave@example.com Dave%20Brown 7", "ADD 0 FL carol@example.com Carol%20White 7",
                "REM 0 FL carol@example.com 7", "REM 0 FL dave@example.com", "RMG 0 7" })
                SignedInUser.Server.push("alice@example.com", line);
            // Pushes arrive asynchronously, so the test waits for the last expected line.
            alice.waitFor("group Work Mates False");

            Assert.Equal(new[]
            {
                "group Work Mates True",
                "contact dave@example.com True",
                "name dave@example.com Dave Brown",
                "member dave@example.com Work Mates True",
                "member carol@example.com Work Mates True",
                "member carol@example.com Work Mates False",
                "contact dave@example.com False",
                "group Work Mates False"
            }, alice.events);
            alice.controller.LoginStatus = MSNEnumerations.LoginStatus.Offline;
        }
    }
}
