/*
 * Tests the mail round trip of User against the shared test server from Fixture: sending,
 * receiving, an ended trial, an unknown sender key, network failures, and the welcome mail. Each
 * test starts from freshly registered users. Results are checked through the string codes that
 * Send and Receive return, together with the inbox and the server's waiting count.
 * TEOGlobal.ReceiveTimeout is static and shared with other tests, so tests that lower it put the
 * old value back in a finally block.
 */
extern alias teo;
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Xunit;
using OleDb = teo::System.Data.OleDb;

namespace TEO.Tests
{
    public class MailTests
    {
        /// <summary>
        /// Fails the test at once unless registration returns "101", so later steps always start
        /// from a registered user.
        /// </summary>
        private static User Registered()
        {
            User user = new User();
            Assert.Equal("101", user.Register());
            return user;
        }

        /// <summary>
        /// Port 0 makes the OS pick an unused loopback port. The started listener is handed back so
        /// the caller chooses whether to accept on it, leave it silent, or stop it.
        /// </summary>
        private static string FreePort(out TcpListener listener)
        {
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
        }

        [Fact]
        public void SentMailWaitsOnServerForRecipient()
        {
            User from = Registered(), to = Registered();

            Assert.Equal("121", from.Send(from.Mail(to, "text", "pass")));

            Assert.Equal(1, to.Waiting());
        }

        [Fact]
        public void ReceivedMailLandsInInboxAndDecrypts()
        {
            User from = Registered(), to = Registered();
            Assert.Equal("121", from.Send(from.Mail(to, "the text", "pass")));

            Assert.Equal("205", to.Receive());

            TMail mail = Assert.Single(to.Inbox());
            // The body decrypts with the mail's own key and index plus the sender's password
            // passed through cpwd.
            Assert.Equal("the text", TEOGlobal.GetTextPC(mail.Body, mail.Pkey, TEOGlobal.cpwd("pass"), mail.Index));
            // The test never sets a subject, so this text comes from Mail or Send.
            Assert.Equal("Hello, it's me", TEOGlobal.RePrepSubject(mail.Subject));
            Assert.Equal(0, to.Waiting());
            // Once the queue is empty, a second Receive returns "202" rather than "205".
            Assert.Equal("202", to.Receive());
        }

        [Fact]
        public void EndedTrialGetsNothing()
        {
            User from = Registered(), to = Registered();
            Assert.Equal("121", from.Send(from.Mail(to, "text", "pass")));
            // Sets FIRSTLOGIN one day in the past for both users. Each UPDATE must hit exactly one
            // row, matched on pkey.
            foreach (User user in new[] { from, to })
            {
                OleDb.OleDbParameter[] parms = { new OleDb.OleDbParameter("?", OleDb.OleDbType.VarChar), new OleDb.OleDbParameter("?", OleDb.OleDbType.VarChar) };
                parms[0].Value = DateTime.Now.AddDays(-1);
                parms[1].Value = user.signin.pkey;
                Assert.Equal(1, DB.SQLCommand("UPDATE MUSER SET FIRSTLOGIN = ? WHERE MID = ?", parms));
            }

            Assert.Equal("2000", to.Receive());
            Assert.Empty(to.Inbox());
            // Send returns an empty string, and the earlier mail still counts as waiting because
            // Receive delivered nothing.
            Assert.Equal("", from.Send(from.Mail(to, "text", "pass")));
            Assert.Equal(1, to.Waiting());
        }

        [Fact]
        public void UnknownSenderKey()
        {
            // The stranger never registered, so both calls return "998" and nothing is queued for
            // the recipient.
            User stranger = new User(), to = Registered();

            Assert.Equal("998", stranger.Receive());
            Assert.Equal("998", stranger.Send(stranger.Mail(to, "text", "pass")));
            Assert.Equal(0, to.Waiting());
        }

        [Fact]
        public void ConnectionFailures()
        {
            User from = Registered(), to = Registered();
            TcpListener silent;
            string port = FreePort(out silent);
            // Stopping the listener right away leaves a port with nothing listening. Send returns
            // "1000" and drops an error mail into the sender's own inbox.
            silent.Stop();

            Assert.Equal("1000", from.Send(from.Mail(to, "text", "pass"), port));
            TMail error = Assert.Single(from.Inbox());
            Assert.StartsWith("ERROR: Unknow Server ", error.Subject);

            // A host under the reserved .invalid domain never resolves. This failure also adds a
            // mail, giving a count of 2.
            Assert.Equal("1002", from.Send(from.Mail(to, "text", "pass"), Fixture.Port, "no-such-host.invalid"));
            Assert.Equal(2, from.Inbox().Count);

            port = FreePort(out silent);
            // The peer reads until ReadByte gives 0 or -1 and then closes, so Receive ends with
            // "999".
            silent.AcceptTcpClientAsync().ContinueWith(accepted =>
            {
                NetworkStream stream = accepted.Result.GetStream();
                while (stream.ReadByte() > 0) { }
                accepted.Result.Close();
            });
            Assert.Equal("999", from.Receive(port));
            silent.Stop();

            port = FreePort(out silent);
            // This listener never accepts. The 1 s timeout makes Receive return "1001" quickly
            // instead of waiting for the default.
            int timeout = TEOGlobal.ReceiveTimeout;
            TEOGlobal.ReceiveTimeout = 1000;
            try
            {
                Assert.Equal("1001", from.Receive(port));
            }
            finally
            {
                TEOGlobal.ReceiveTimeout = timeout;
                silent.Stop();
            }
        }

        [Fact]
        public void ServerOutlivesBrokenConnections()
        {
            // Collects each result the server raises through ServerRec. TryTake below waits at
            // most 10 s for one.
            BlockingCollection<string> results = new BlockingCollection<string>();
            Server.serverreceive handler = (sender, msg) => results.Add(msg);
            Fixture.Server.ServerRec += handler;
            int timeout = TEOGlobal.ReceiveTimeout;
            TEOGlobal.ReceiveTimeout = 1000;
            string result;
            try
            {
                // The connection sends nothing, so the lowered timeout must end it with "999".
                using (TcpClient silent = new TcpClient("127.0.0.1", int.Parse(Fixture.Port)))
                {
                    Assert.True(results.TryTake(out result, 10000), "silent connection not ended");
                    Assert.Equal("999", result);
                }
                using (TcpClient closing = new TcpClient("127.0.0.1", int.Parse(Fixture.Port)))
                {
                    NetworkStream stream = closing.GetStream();
                    // The server must answer with a '0' byte. The client then half-closes its
                    // sending side, and the server reports "999".
                    stream.Write(new byte[] { (byte)'0', 0 }, 0, 2);
                    Assert.Equal('0', stream.ReadByte());
                    closing.Client.Shutdown(SocketShutdown.Send);
                    Assert.True(results.TryTake(out result, 10000), "closed connection not ended");
                    Assert.Equal("999", result);
                }
            }
            finally
            {
                TEOGlobal.ReceiveTimeout = timeout;
                Fixture.Server.ServerRec -= handler;
            }
            // A normal registration afterwards shows the server still serves requests.
            Registered();
        }

        [Fact]
        public void WelcomeMailAfterRegistration()
        {
            User user = Registered();

            CreateMail.CreateWMail();

            TMail mail = Assert.Single(user.Inbox());
            Assert.Equal("Welcome", mail.Subject);
            // Only the plain-text bit is checked; other permission bits may be set.
            Assert.Equal(TEOGlobal.permPlainText, mail.Permissions & TEOGlobal.permPlainText);
            // The welcome mail decrypts with its own stored password passed through GetTextC.
            string text = TEOGlobal.GetTextPC(mail.Body, mail.Pkey, TEOGlobal.GetTextC(mail.Password), mail.Index);
            Assert.Contains("Your TEO address is " + TEOGlobal.GetTextC(user.signin.uid), text);
        }
    }
}
