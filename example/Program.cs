using System;
using System.Net;

namespace Syslog.Example
{
    /// <summary>
    /// Sends a message to the syslog server given as: address port message.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            IPEndPoint server = new IPEndPoint(IPAddress.Parse(args[0]), int.Parse(args[1]));
            Syslog syslog = new Syslog(new SenderUdp(server));
            syslog.AppName = "example";

            syslog.SendMessage(Level.Notice, Facility.User, "", args[2]);

            string raw = "";
            syslog.SendMessage(Level.Informational, Facility.Local0, "ID1", args[2], "examplehost", "exampleapp", "42", ref raw);
            Console.WriteLine(raw);
        }
    }
}
