namespace Brivivio.internet
{
    public enum SydanoFtpCxMode
    {
        /// <summary>
        /// SSLExplicit is the zero member and therefore the default mode.
        /// </summary>
        SSLExplicit,
        SSLImplicit
    }
}
