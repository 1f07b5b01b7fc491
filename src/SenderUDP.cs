using System;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace Syslog
{
    public class SenderUdp : Sender, IDisposable
    {
        private UdpClient client;

        /// <summary>
        /// Read on every send, so changing it redirects later messages.
        /// </summary>
        public IPEndPoint SyslogServer { get; set; }


        /// <summary>
        /// Binds the socket to the given local endpoint.
        /// </summary>
        public SenderUdp(IPEndPoint local, IPEndPoint syslogServer)
        {
            client = new UdpClient(local);
            this.SyslogServer = syslogServer;
        }

        public SenderUdp(IPEndPoint syslogServer)
        {
            client = new UdpClient();
            this.SyslogServer = syslogServer;
        }

        /// <summary>
        /// The socket is released by Dispose, or else when the object is finalized.
        /// </summary>
        ~SenderUdp()
        {
            client?.Close();
        }

        /// <summary>
        /// Releases the socket now, so its local port can be bound again.
        /// </summary>
        public void Dispose()
        {
            client.Close();
            GC.SuppressFinalize(this);
        }

        internal override void SendMessage(byte[] data)
        {
            try
            {
                client.Send(data, data.Length, this.SyslogServer);
            }
            catch (Exception ex)
            {
                // Failures are not rethrown. The caller continues after the modal warning is
                // dismissed.
                MessageBox.Show("Unable to send Syslog message. (" + ex.ToString() + ")", "SysLog Send Error", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }

        }

    }

   

   
}
