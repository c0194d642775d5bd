/*
 * Tests conversations between two signed-in users, as seen through the events of each side's
 * switchboard. The first checks that both sides see the other join and that an awkward text
 * arrives unchanged. The second checks that starting a conversation again reuses the open
 * switchboard, and that after either side signs out and back in, a new conversation still reaches
 * the other side. The third checks that a contact appearing offline is never joined.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace MelbeLio.MSN.ClientController.Tests
{
    public class MSNSwitchboardTests
    {
        /// <summary>
        /// Invitee list holding bob alone; tests name it MSNSwitchboardTests.bob because their
        /// local SignedInUser variable is also called bob.
        /// </summary>
        static List<String> bob = new List<String> { "bob@example.com" };

        [Fact]
        public void ConversationJoinsBothSidesAndCarriesATextMessageWhole()
        {
            SignedInUser alice = SignedInUser.online("alice@example.com", "alice-pass");
            SignedInUser bob = SignedInUser.online("bob@example.com", "bob-pass");

            alice.controller.startConversation(MSNSwitchboardTests.bob);
            alice.waitFor("joined bob@example.com");
            bob.waitFor("joined alice@example.com");

            // Holds HTML-like markup, an ampersand, umlauts, an emoji outside the Basic
            // Multilingual Plane and a CRLF blank line; bob's event must show it byte-for-byte as
            // sent.
            String text = "Grüße, <b>Bob</b> & 😀\r\n\r\nzweite Zeile";
            // switchboard is set by alice's SwitchboardCreated handler, which ran when the
            // conversation opened.
            alice.switchboard.sendMessage(new MSNUserOutgoingMessage("Times New Roman", text));
            bob.waitFor("received TextMessage alice@example.com " + text);
            // Checked without waiting, so the sent event must already be recorded by the time bob
            // has received the message.
            Assert.True(alice.seen("sent OutgoingTextMessage " + text));

            alice.controller.LoginStatus = MSNEnumerations.LoginStatus.Offline;
            bob.controller.LoginStatus = MSNEnumerations.LoginStatus.Offline;
        }

        [Fact]
        public void ConversationsAreReCreatedOnBothSidesAfterALeave()
        {
            SignedInUser alice = SignedInUser.online("alice@example.com", "alice-pass");
            SignedInUser bob = SignedInUser.online("bob@example.com", "bob-pass");
            alice.controller.startConversation(MSNSwitchboardTests.bob);
            alice.waitFor("joined bob@example.com");
            // A second start with the same contact, while the first conversation is open, must
            // raise ReCreated with the very switchboard stored at creation.
            alice.controller.startConversation(MSNSwitchboardTests.bob);
            alice.waitFor("recreated True");

            bob.controller.LoginStatus = MSNEnumerations.LoginStatus.Offline;
            alice.waitFor("left bob@example.com");
            // A fresh controller for bob; alice's existing switchboard must invite him again.
            SignedInUser bobAgain = SignedInUser.online("bob@example.com", "bob-pass");
            alice.controller.startConversation(MSNSwitchboardTests.bob);
            bobAgain.waitFor("joined alice@example.com");

            alice.controller.LoginStatus = MSNEnumerations.LoginStatus.Offline;
            bobAgain.waitFor("left alice@example.com");
            // Clears bob's lines so the checks below only see events caused by the new alice.
            bobAgain.events.Clear();
            SignedInUser aliceAgain = SignedInUser.online("alice@example.com", "alice-pass");
            aliceAgain.controller.startConversation(MSNSwitchboardTests.bob);
            // bob's switchboard from the earlier conversation is reused rather than a new one
            // being created.
            bobAgain.waitFor("recreated True");
            bobAgain.waitFor("joined alice@example.com");

            aliceAgain.controller.LoginStatus = MSNEnumerations.LoginStatus.Offline;
            bobAgain.controller.LoginStatus = MSNEnumerations.LoginStatus.Offline;
        }

        [Fact]
        public void ContactWhoAppearsOfflineIsNeverJoined()
        {
            SignedInUser alice = SignedInUser.online("alice@example.com", "alice-pass");
            SignedInUser bob = SignedInUser.online("bob@example.com", "bob-pass", MSNEnumerations.UserStatus.AppearOffline);

            alice.controller.startConversation(MSNSwitchboardTests.bob);
            // An event that never arrives cannot be waited for, so the test sleeps a second and
            // then checks that nothing was recorded on either side.
            Thread.Sleep(1000);
            Assert.False(alice.seen("joined bob@example.com"));
            Assert.False(bob.seen("created"));

            alice.controller.LoginStatus = MSNEnumerations.LoginStatus.Offline;
            bob.controller.LoginStatus = MSNEnumerations.LoginStatus.Offline;
        }
    }
}
