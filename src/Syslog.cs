/*
 * Builds RFC 5424 syslog messages and passes the resulting bytes to whatever Sender was given at
 * construction. The private ConstructMessage joins the fields in order: priority, version,
 * timestamp, hostname, app name, process id and message id. It then adds nil structured data and
 * an optional message body. Empty override arguments fall back to the AppName and ProcID
 * properties or to system lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Diagnostics; 

namespace Syslog
{
    public class Syslog
    {
        /// <summary>
        /// Written for any header field or structured-data part that has no value.
        /// </summary>
        private const string NILVALUE = "-"; 
        public const int VERSION = 1;
        
        private Sender transport;

        public string AppName { get; set; }
        public string ProcID { get; set; }
        
        public Syslog(Sender transport)
        {
            this.transport = transport;
        }

        /// <summary>
        /// Used by the short SendMessage overload: every override is empty, so each field falls
        /// back to its default, and the raw text copy is discarded.
        /// </summary>
        private byte[] ConstructMessage(Level level, Facility facility, string messageID, string message)
        {
            string rawMessage = "";
            return ConstructMessage(level, facility, messageID , message, "", "", "", ref rawMessage);
        }

        private byte[] ConstructMessage(Level level, Facility facility, string messageID, string message, string sHostname, string sAppName, string sProcId, ref string sRawMessage)
        {
            int priVal;

            string header;

            string timeStamp;
            string hostname;
            string appName;
            string procId;
            string msgId;

            string structDataElement;

            DateTimeOffset currTime;
            List<byte> syslogMessage;

            byte[] returnBuffer;

            //Get priority header
            priVal = ((int)facility * 8) + ((int)level);

            // Priority is facility times 8 plus level; a facility value of 4 with a level value of
            // 2 gives 34, written as "<34>".
            header = string.Format("<{0}>", priVal);

            //Get timestamp
            currTime = new DateTimeOffset(DateTime.Now,  TimeZoneInfo.Local.GetUtcOffset(DateTime.Now));
            // Local time with a six-digit fraction and a colon-separated UTC offset such as
            // +02:00.
            timeStamp = currTime.ToString("yyyy-MM-ddTHH:mm:ss.ffffffzzz");
            
            //Get hostname component
            hostname = sHostname;
            if (hostname.Length == 0)
            {
                try
                {
                    // Uses the DNS host name when the lookup succeeds; a failed lookup falls back
                    // to the bare machine name.
                    hostname = Dns.GetHostEntry(Environment.MachineName).HostName;
                }
                catch
                {
                    hostname = Environment.MachineName;
                }
            }

            //Get application name component
            appName = sAppName;
            if (appName.Length == 0)
            {
                appName = String.IsNullOrWhiteSpace(this.AppName) ? Syslog.NILVALUE : this.AppName;
            }

            //Get process id component
            procId = sProcId;
            if (procId.Length == 0)
            {
                // A blank ProcID makes the current operating-system process id the reported value.
                procId = String.IsNullOrWhiteSpace(this.ProcID) ? Process.GetCurrentProcess().Id.ToString() : this.ProcID;
            }

            //Get message ID component
            msgId = messageID;
            if (msgId.Length == 0)
            {
                
                // Reached only when the given ID is empty, so this always yields the nil value.
                msgId = String.IsNullOrWhiteSpace(messageID) ? Syslog.NILVALUE : messageID;
            }

            //Construct RFC5424-formatted header
            structDataElement = Syslog.NILVALUE;

            header = String.Format("{0}{1} {2} {3} {4} {5} {6}", header, Syslog.VERSION, timeStamp, hostname, appName, procId, msgId);

            // Text copy handed back to the caller; it leaves out the structured-data field that
            // the byte stream carries.
            sRawMessage = header + " " + message;
            //Add syslog message to data stream
            syslogMessage = new List<byte>();

            // Header and structured data are ASCII-encoded, so non-ASCII characters there become
            // '?', while the message body is UTF-8.
            syslogMessage.AddRange(Encoding.ASCII.GetBytes(header));
            syslogMessage.AddRange(Encoding.ASCII.GetBytes(" "));
            syslogMessage.AddRange(Encoding.ASCII.GetBytes(structDataElement));
            // An empty message ends the packet right after the structured data, with no trailing
            // space.
            if (message != "")
            {
                syslogMessage.AddRange(Encoding.ASCII.GetBytes(" "));
                syslogMessage.AddRange(Encoding.UTF8.GetBytes(message));
            }

            //Construct message buffer
            returnBuffer = syslogMessage.ToArray();
            
            //return buffer
            return returnBuffer;
        }

        public void SendMessage(Level level, Facility facility, string messageId, string message="")
        {
            this.transport.SendMessage(this.ConstructMessage(level, facility, messageId, message));
        }

        /// <summary>
        /// Empty override strings fall back to defaults; RawMessage receives the text form of the
        /// header and message.
        /// </summary>
        public void SendMessage(Level level, Facility facility, string messageId, string message, string sHostname, string sAppName, string sProcId, ref string RawMessage)
        {
            
            this.transport.SendMessage(this.ConstructMessage(level, facility, messageId, message, sHostname, sAppName, sProcId, ref RawMessage));
        }
    }
}
