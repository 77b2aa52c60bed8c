/*
 * Each test opens a Session, which loads the script into the host and accepts its TCP connection.
 * The test then plays the service's part: it sends zero-terminated JSON requests and ticks the
 * host until the script's reply arrives. The tests check the reply's fields, the money it changes,
 * refusals while the game is not ready, the connect and disconnect subtitles, reconnection after
 * the service drops, and that Aborted closes the connection.
 */
using System.Net.Sockets;
using System.Text.Json;
using RDR2;
using Xunit;
using static ExampleScript.Tests.Session;

namespace ExampleScript.Tests
{
    public class ClientTests
    {
        [Fact]
        public void GiveMoneyAnswersSuccessAsOneJsonObject()
        {
            using Session s = new Session();

            // Send returns the id it put in the request, and Next ticks the host until an answer
            // arrives; the answer must echo that id.
            int id = s.Send("givemoney");
            JsonElement answer = s.Next();

            Assert.Equal(id, answer.GetProperty("id").GetInt32());
            Assert.Equal(Success, answer.GetProperty("status").GetInt32());
            Assert.Equal("", answer.GetProperty("message").GetString());
            Assert.Equal(0, answer.GetProperty("timeRemaining").GetInt32());
            // Type 0 marks an answer. Availability messages carry type 1 and are queued apart by
            // Session.
            Assert.Equal(0, answer.GetProperty("type").GetInt32());
            Assert.Equal(100, Player.Money);
            // No bytes are left unread after the answer, so the script sent this one
            // zero-terminated object and nothing more.
            Assert.Equal(0, s.Service.Available);
        }

        [Fact]
        public void XMoneyScalesTheQuantityAndNeverTakesMoreThanHeld()
        {
            using Session s = new Session();

            // Quantity multiplies the amount: 3 gives 300, so each unit is 100. Taking 4 would
            // need 400 of the 300 held, so it is refused. givexmoney with quantity 0 is refused
            // too.
            Assert.Equal(Success, s.Request("givexmoney", quantity: 3));
            Assert.Equal(300, Player.Money);
            Assert.Equal(Retry, s.Request("takexmoney", quantity: 4));
            Assert.Equal(Retry, s.Request("givexmoney"));
            Assert.Equal(Success, s.Request("takexmoney", quantity: 2));
            Assert.Equal(100, Player.Money);
            // With 100 left, one takemoney brings money to 0 and a second is refused.
            Assert.Equal(Success, s.Request("takemoney"));
            Assert.Equal(Retry, s.Request("takemoney"));
            Assert.Equal(0, Player.Money);
        }

        [Fact]
        public void UnknownCodeAnswersFailureNamingIt()
        {
            using Session s = new Session();

            // A code the script does not know gets Failure, with a message that quotes the code.
            s.Send("nosuchcode");
            JsonElement answer = s.Next();

            Assert.Equal(Failure, answer.GetProperty("status").GetInt32());
            Assert.Equal("Request error for 'nosuchcode'", answer.GetProperty("message").GetString());
        }

        [Fact]
        public void RequestWhileNotReadyAnswersRetryAndChangesNothing()
        {
            using Session s = new Session();

            // Pause is switched off again before the player dies, so the second Retry comes from
            // death alone. Neither request may change money.
            s.Act("pause");
            Assert.Equal(Retry, s.Request("givemoney"));
            s.Act("pause");
            s.Act("die");
            Assert.Equal(Retry, s.Request("givemoney"));

            Assert.Equal(0, Player.Money);
        }

        [Fact]
        public void ConnectSubtitleIsShownOnce()
        {
            using Session s = new Session();

            // TickUntil returns everything printed up to the subtitle. The 30 further ticks then
            // give a reconnecting script time to print it a second time, and Count over both texts
            // must still find one.
            string shown = s.TickUntil("Subtitle: Crowd Control Connected");
            s.Tick(30);

            Assert.Equal(1, Count(shown + s.Shown(), "Subtitle: Crowd Control Connected"));
        }

        [Fact]
        public void ClientConnectsAgainAfterTheServiceComesBack()
        {
            using Session s = new Session();
            s.TickUntil("Subtitle: Crowd Control Connected");
            // Only the accepted socket is closed; the listener stays open, so the script can
            // connect again and Accept can take the new connection.
            s.Service.Close();

            s.TickUntil("Subtitle: Disconnected from Crowd Control");
            s.Accept();
            s.TickUntil("Subtitle: Crowd Control Connected");

            Assert.Equal(Success, s.Request("givemoney"));
        }

        [Fact]
        public void AbortedStopsTheClient()
        {
            using Session s = new Session();

            // The loop ends when Receive returns 0 because the script closed its side. If nothing
            // closes within the 5000 ms timeout, Receive throws and the test fails.
            ScriptHost.Abort();

            // Whatever the script sent before is read first; then the connection ends.
            s.Service.ReceiveTimeout = 5000;
            byte[] buffer = new byte[4096];
            while (s.Service.Receive(buffer) > 0)
            {
            }
        }
    }
}
