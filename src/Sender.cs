/*
 * Abstract transport that delivers finished syslog message bytes somewhere.
 */
namespace Syslog
{
    public abstract class Sender
    {
        internal abstract void SendMessage(byte[] data);
    }
}
