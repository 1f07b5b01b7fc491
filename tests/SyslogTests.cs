/*
 * Sends messages through Syslog and SenderUdp to loopback UdpClient receivers bound to ports the
 * OS picks, then checks the received datagram text against RFC 5424 patterns. Further tests cover
 * switching the server, binding a local endpoint, finalizing a sender that never got a client, and
 * the warning box shown when a send fails.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace Syslog.Tests
{
    public class SyslogTests
    {
        /// <summary>
        /// Port 0 lets the OS choose a free port, and the 5-second timeout makes a missing datagram
        /// fail the test with an exception instead of hanging.
        /// </summary>
        private static UdpClient Receiver()
        {
            UdpClient receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            receiver.Client.ReceiveTimeout = 5000;
            return receiver;
        }

        /// <summary>
        /// Reads one datagram and discards the sender address written into from.
        /// </summary>
        private static string Receive(UdpClient receiver)
        {
            IPEndPoint from = null;
            return Encoding.UTF8.GetString(receiver.Receive(ref from));
        }

        [Fact]
        public void SendWithDefaults()
        {
            using (UdpClient receiver = Receiver())
            {
                Syslog syslog = new Syslog(new SenderUdp((IPEndPoint)receiver.Client.LocalEndPoint));
                syslog.SendMessage(Level.Debug, Facility.Local7, "", "h\u00e9llo");
                syslog.AppName = "\u00e1pp";
                syslog.SendMessage(Level.Error, Facility.Mail, "ID7");

                int pid = Process.GetCurrentProcess().Id;
                // 191 is 23*8+7. The timestamp carries six fractional digits and a numeric offset,
                // the nil app name, message ID and structured data appear as "-", and the
                // non-ASCII body arrives intact as UTF-8.
                Assert.Matches(@"^<191>1 \d{4}-\d\d-\d\dT\d\d:\d\d:\d\d\.\d{6}[+-]\d\d:\d\d \S+ - " + pid + " - - h\u00e9llo$", Receive(receiver));
                // The header is ASCII, and an empty body writes neither the space nor the body.
                Assert.Matches(@"^<19>1 \S+ \S+ \?pp " + pid + " ID7 -$", Receive(receiver));
            }
        }

        [Fact]
        public void SendWithHostAppAndProcessReturnsRawMessage()
        {
            using (UdpClient receiver = Receiver())
            {
                Syslog syslog = new Syslog(new SenderUdp((IPEndPoint)receiver.Client.LocalEndPoint));
                string raw = "";
                syslog.SendMessage(Level.Notice, Facility.User, "ID1", "body", "host1", "app1", "99", ref raw);

                // The returned raw text has no structured-data field, while the sent datagram has
                // "-" after the message ID, so the comparison inserts it.
                Assert.Matches(@"^<13>1 \S+ host1 app1 99 ID1 body$", raw);
                Assert.Equal(raw.Replace(" ID1 ", " ID1 - "), Receive(receiver));
            }
        }

        [Fact]
        public void SettingSyslogServerRedirectsLaterMessages()
        {
            using (UdpClient first = Receiver())
            using (UdpClient second = Receiver())
            {
                SenderUdp sender = new SenderUdp((IPEndPoint)first.Client.LocalEndPoint);
                Syslog syslog = new Syslog(sender);
                syslog.SendMessage(Level.Notice, Facility.User, "", "one");
                // Changing SyslogServer on the existing sender redirects the next message without
                // building a new Syslog.
                sender.SyslogServer = (IPEndPoint)second.Client.LocalEndPoint;
                syslog.SendMessage(Level.Notice, Facility.User, "", "two");

                Assert.EndsWith(" one", Receive(first));
                Assert.EndsWith(" two", Receive(second));
            }
        }

        [Fact]
        public void SendsFromTheBoundLocalEndpoint()
        {
            IPEndPoint local;
            // The probe socket reserves a free port and is then closed, so the sender can bind to
            // that same endpoint.
            using (UdpClient probe = Receiver())
            {
                local = (IPEndPoint)probe.Client.LocalEndPoint;
            }
            using (UdpClient receiver = Receiver())
            {
                Syslog syslog = new Syslog(new SenderUdp(local, (IPEndPoint)receiver.Client.LocalEndPoint));
                syslog.SendMessage(Level.Notice, Facility.User, "", "x");

                IPEndPoint from = null;
                receiver.Receive(ref from);
                Assert.Equal(local, from);
            }

            // When binding throws, the constructor sets no client; finalizing such a sender must not throw.
            object failed = FormatterServices.GetUninitializedObject(typeof(SenderUdp));
            // Finalize is protected, so it is reached by reflection, and any exception it throws
            // fails the test wrapped by Invoke.
            typeof(SenderUdp).GetMethod("Finalize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(failed, null);
        }

        [Fact]
        public void FailedSendShowsWarningBox()
        {
            string title = null;
            // SendMessage blocks while the warning box is open, and the modal box runs the message
            // loop that fires this timer, which records the first open form's title and closes it.
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                if (Application.OpenForms.Count > 0)
                {
                    title = Application.OpenForms[0].Text;
                    Application.OpenForms[0].Close();
                }
            };
            timer.Start();
            Syslog syslog = new Syslog(new SenderUdp(new IPEndPoint(IPAddress.Loopback, 9)));
            // A 70000-character body is larger than any UDP datagram can carry, so the send fails.
            syslog.SendMessage(Level.Notice, Facility.User, "", new string('x', 70000));
            timer.Stop();

            Assert.Equal("SysLog Send Error", title);
        }
    }
}
