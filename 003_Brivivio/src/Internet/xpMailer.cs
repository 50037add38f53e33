namespace Brivivio.Internet
{
    using System;
    using System.Collections.Specialized;
    using System.Net.Mail;
    using Brivivio.Foundation;

    /// <summary>
    /// xpMailer envia correos por SMTP. El servidor, el puerto y el remitente son los de xpApp
    /// (MailServer, MailServerPort, MailFrom). La lista de destinatarios (AddTo) es de la aplicacion.
    /// Solo metodos estaticos
    /// </summary>
    public sealed class xpMailer
    {
        private static StringCollection ToList = new StringCollection();
        private static readonly object syncRoot = new object();

        private xpMailer(){}

        public static void ClearTo()
        {
            lock (syncRoot)
                ToList.Clear();
        }

        public static void AddTo(string aAddress)
        {
            lock (syncRoot)
                ToList.Add(aAddress);
        }

        /// <summary>
        /// Sends to the addresses given with AddTo.
        /// </summary>
        public static void SendMail(TxpUser aUser, string aSubject, string aBody)
        {
            string to;
            lock (syncRoot)
            {
                string[] list = new string[ToList.Count];
                ToList.CopyTo(list, 0);
                to = string.Join(",", list);
            }
            SendMail(aUser, to, aSubject, aBody);
        }

        /// <summary>
        /// aTo may hold several addresses separated by commas. An SMTP failure is logged to the
        /// user and thrown.
        /// </summary>
        public static void SendMail(TxpUser aUser, string aTo, string aSubject, string aBody)
        {
            using (MailMessage msg = new MailMessage(xpApp.MailFrom, aTo, aSubject, aBody))
            {
                SmtpClient smtp = new SmtpClient(xpApp.MailServer, xpApp.MailServerPort);
                try
                {
                    smtp.Send(msg);
                    if (aUser != null)
                        aUser.LogInfo("Mail sent to: " + aTo);
                }
                catch (Exception ex)
                {
                    if (aUser != null)
                        aUser.LogError("Error sending mail to {0}: {1}", aTo, ex.Message);
                    throw;
                }
            }
        }
    }
}
