namespace Syslog
{
    /// <summary>
    /// Message severity, with the numeric values of RFC 5424 section 6.2.1.
    /// </summary>
    public enum Level
    {
        Emergency = 0,
        Alert = 1,
        Critical = 2,
        Error = 3,
        Warning = 4,
        Notice = 5,
        Informational = 6,
        Debug = 7
    }
}
