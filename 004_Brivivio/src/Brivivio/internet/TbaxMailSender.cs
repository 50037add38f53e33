using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Sockets;
using System.Net;
using System.Net.Mail;

using System.IO;
using Brivivio.foundation;

namespace Brivivio.internet {
  /// <summary>
  /// Reads a message file in the section format TbaxMailer writes and sends it. The fields hold the
  /// values of the message being processed, so one instance handles one message at a time.
  /// </summary>
  public class TbaxMailSender {
    protected string to, cc, bcc;
    protected string subject;
    protected string from;
    protected string body;
    protected string attach;
    protected string smtpFromText;
    protected string portFromText;
    protected string smtpAuthenticate;
    protected string uidForSmtp, pwdForSmtp;
    protected string format;
    protected bool useSSL;
    public string appEXEName;
    protected string timeout;
    protected bool sendAsync;

    private List<String> sectionAttach;

    private TbaxLogger logger;

    public virtual void processFileWithMessage(string aFileName, string aTimeout = "10", bool aSendAsync = false)
    {
      this.processFileWithMessage(aFileName, false, aSendAsync, aTimeout);
      
    }
    public virtual void processFileWithMessage(string aFileName, bool aCheckServerIdentity = false, bool aSendAsync = false, string aTimeout = "10") {
      // A missing message file returns silently, without sending or logging.
      if (!File.Exists(aFileName)) { return; }

      checkServerIdentity = aCheckServerIdentity;
      this.timeout = aTimeout;
      this.sendAsync = aSendAsync;

      TbaxSettings datos = new TbaxSettings();
      datos.loadFromFile(aFileName);

      this.doSendMail(aFileName,datos);
    }

    private List<string> tokenListForAsynMails = new List<string>();

    private void doSendMail(string aFileName, TbaxSettings datos) {
      MailMessage mail = new MailMessage();
      bool handedOff = false;
      try {

        to = string.Empty;
        cc = string.Empty;
        bcc = string.Empty;
        subject = string.Empty;
        from = string.Empty;
        body = string.Empty;
        attach = string.Empty;

        smtpFromText = string.Empty;
        portFromText = string.Empty;
        smtpAuthenticate = string.Empty;
        uidForSmtp = string.Empty;
        pwdForSmtp = string.Empty;
        format = string.Empty;

        appEXEName = datos.getSectionAsString("APPNAME").Trim('\n');

        foreach (string s in datos.getSection("BODY")) {
          body = body + s + "\n";
        }

        // Line endings are normalised. Lines are joined with \n, stray \r is removed, then every
        // \n becomes \r\n, so "a\r\nb" ends up as "a\r\nb\r\n".
        body = body.Replace("\r", string.Empty);
        body = body.Replace("\n", "\r\n");
        mail.Body = body;

        List<String> lstTo = datos.getSection("TO");                
        string emailTo = string.Empty;
        foreach (string s in lstTo) {
          mail.To.Add(s);
          emailTo += s + ";";
        }

        from = datos.getSectionAsString("FROM").Trim('\n');
        mail.From = new MailAddress(from);                        

        subject = datos.getSectionAsString("SUBJECT").Trim('\n').Replace('\n', ' ').Replace('\r', ' ');
        mail.Subject = subject;       

        List<String> lstCc = datos.getSection("CC");
        string emailCC = string.Empty;
        foreach (string s in lstCc) {
          mail.CC.Add(s);
          emailCC += s + ";";
        }

        List<String> lstBcc = datos.getSection("BCC");
        string emailBCC = string.Empty;
        foreach (string s in lstBcc) {
          mail.Bcc.Add(s);
          emailBCC += s + ";";
        }

        sectionAttach = datos.getSection("ATTACH");
        string strAttachPath = string.Empty;
        foreach (string attachFile in sectionAttach) {          
          string file = attachFile;
          // An attachment path that no longer exists is looked up by its file name in the folder
          // of the message file. A message file moved together with its attachments still
          // resolves.
          if (!File.Exists(file)) {
            file = Path.GetDirectoryName(aFileName) + @"\" + Path.GetFileName(attachFile);
          }
          mail.Attachments.Add(new Attachment(file));
          strAttachPath += file + ";";
        }

        smtpFromText = datos.getSectionAsString("SMTP").Trim('\n');
        portFromText = datos.getSectionAsString("PORT").Trim('\n');
        format = datos.getSectionAsString("FORMAT").Trim('\n');
        smtpAuthenticate = datos.getSectionAsString("AUTHENTICATE").Trim('\n');
        uidForSmtp = datos.getSectionAsString("UID").Trim('\n');
        pwdForSmtp = datos.getSectionAsString("PWD").Trim('\n');
        useSSL = datos.getSectionAsString("USESSL").Trim('\n') == "1";

        mail.IsBodyHtml = format.ToUpper() == "HTML";
        
        // Port 465 with SSL goes through System.Web.Mail (CDO), because SmtpClient.EnableSsl only
        // upgrades a plain connection with STARTTLS and cannot open an implicit SSL connection.
        // Every other combination uses SmtpClient.
        if (this.useSSL && this.portFromText == "465") {
          this.doSendEmailUsingImplicitSSL(this.smtpFromText, this.portFromText, this.uidForSmtp, this.pwdForSmtp, emailTo, emailCC, emailBCC, this.subject, this.body, mail.IsBodyHtml ? System.Web.Mail.MailFormat.Html : System.Web.Mail.MailFormat.Text, strAttachPath);
        }
        else {
          this.doSendMailUsingExplicitSSL(mail);
          handedOff = this.sendAsync;
        }
      }
      catch (Exception e) {
        if (logger != null) {
          logger.logError(e, "Can't send the e-Mail. Message: ");          
        }
        throw;
      }
      finally {         
          if (!handedOff) {
            mail.Dispose();
          }
      }
    }

    private bool checkServerIdentity = true;

    private void doSendMailUsingExplicitSSL(MailMessage mail) {
      SmtpClient client = new SmtpClient();
      client.Host = this.smtpFromText;
      client.Port = System.Convert.ToInt32(portFromText);
      client.EnableSsl = this.useSSL;
      // The timeout text is in seconds: "10" gives 10000 ms. Non-numeric port or timeout text
      // throws, and doSendMail logs and rethrows it.
      client.Timeout = int.Parse(this.timeout) * 1000;
      client.SendCompleted += new SendCompletedEventHandler(client_SendCompleted);

      // Credentials are set only when a UID is present; otherwise the client keeps its defaults.
      if (this.uidForSmtp.Length > 0) {
        client.UseDefaultCredentials = false;            
        client.Credentials = new NetworkCredential(this.uidForSmtp,this.pwdForSmtp);
      }

      if (!this.TestConnForSmtpServer(this.smtpFromText, this.portFromText)) {
        throw new Exception("El host es inalcanzable (" + this.smtpFromText + ":" + this.portFromText + ")");
      }

      bool started = false;
      try {
        if (!this.sendAsync) {
          client.Send(mail);              
        }
        else { 
          // Each async send gets a token that client_SendCompleted removes, so the list holds the
          // sends still pending.
          Guid g = Guid.NewGuid();
          string s = g.ToString();
          this.tokenListForAsynMails.Add(s);                        
          client.SendCompleted += delegate { mail.Dispose(); client.Dispose(); };
          client.SendAsync(mail, s);
          started = true;
        }
      }
      finally {
        if (!started) {
          client.Dispose();
        }
      }
    }

    void client_SendCompleted(object sender, AsyncCompletedEventArgs e) {
      string s = (string)e.UserState;
      this.tokenListForAsynMails.Remove(s);
    }

    private void doSendEmailUsingImplicitSSL(string aServer, string aPort, string aUID, string aPwd, string aTo, string aCC, string aBCC, string aSubject, string aBody, System.Web.Mail.MailFormat aFormat, string aAttachmentPath) {

      // The reachability check runs before the message is built and can take up to 2 s.
      if (!this.TestConnForSmtpServer(aServer, aPort)) {
        throw new Exception("El host es inalcanzable (" + this.smtpFromText + ":" + this.portFromText + ")");
      }

      try {

        System.Web.Mail.MailMessage mail = new System.Web.Mail.MailMessage();
        mail.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserver", aServer);
        mail.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserverport", aPort);
        mail.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusing", "2");
        mail.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpauthenticate", "1");
        // basic authentication 
        mail.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusername", aUID);
        mail.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendpassword", aPwd);
        // use SSL for the connection (True or False)
        mail.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpusessl", "true");
  
      

        //Sender e-mail address.
        mail.From = aUID;
        // Recipient e-mail address. 
        mail.To = aTo;
        mail.Cc = aCC;
        mail.Bcc = aBCC;
        // Subject of e-mail 
        mail.Subject = aSubject;
        // Format of the body.
        mail.BodyFormat = aFormat;
        // Body of the e-mail.
        mail.Body = aBody;

       
        // attachment 
        if (aAttachmentPath.Trim() != "") {
          // Attachments arrive as one ';'-joined path list. The empty entry after the trailing ';'
          // is skipped.
          string[] lstAttach = aAttachmentPath.Split(';');
          foreach (string s in lstAttach) {
            if (!string.IsNullOrEmpty(s)) { 
              System.Web.Mail.MailAttachment attatch = new System.Web.Mail.MailAttachment(s);
              mail.Attachments.Add(attatch);
              mail.Priority = System.Web.Mail.MailPriority.High;
            }
          }
        }

        // To send the e-mail using above config details.
        System.Web.Mail.SmtpMail.SmtpServer = aServer + ":" + aPort;

        System.Web.Mail.SmtpMail.Send(mail);

      }
      catch (Exception e) {        
        if (logger != null) {
          logger.logError(e, "Can't send the e-Mail. Message: ");          
        }
        throw;
      }
    }

    public void setLogger(TbaxLogger aLogger) {
      logger = aLogger;
    }

    /// <summary>
    /// IPv4 only. Returns whether the connect attempt completed within 2000 ms, and the socket is
    /// closed either way.
    /// </summary>
    private bool TestConnForSmtpServer(string aSmtpServer, string aPort) {
      Socket s= new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);      
      bool b = s.BeginConnect(aSmtpServer, Int32.Parse(aPort), null, null).AsyncWaitHandle.WaitOne(2000,true);
      s.Close();
      return b;
    }
  }
}
