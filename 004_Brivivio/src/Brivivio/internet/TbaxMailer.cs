using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Brivivio.foundation;

namespace Brivivio.internet {
  /// <summary>
  /// Builds a sectioned message text and either writes it as a UTF-8 file into the service queue
  /// folder, or writes it to a temp file that TbaxMailSender sends on a background thread.
  /// Recipient and attachment lists are instance fields shared between calls.
  /// </summary>
  public sealed class TbaxMailer  {
    private string from;
    private string smtpServer;
    private int port = 25;
    private string serviceQueuePath;
    private string uid;
    private string pwd;
    private bool useAuthentication;
    private bool useSSL;
    private bool useService;
    private string developEMailTo;

    private List<string> lstTo = new List<string>();
    private List<string> lstCC = new List<string>();
    private List<string> lstBCC = new List<string>();
    private List<string> lstAttach = new List<string>();
    private List<string> lstAttachTemp= new List<string>();

    private TbaxMailSender mailSender = new TbaxMailSender();

    private TbaxLogger logger;
    private ILogContextProvider[] logCtxProv;

    public TbaxMailer() {
      init(null);
    }    
    public TbaxMailer(ILogContextProvider[] aLogCtxProv) {
      init(aLogCtxProv);
    }
    public TbaxMailer(ILogContextProvider aClass)
    {
      init(new ILogContextProvider[] { aClass });
    }

    /// <summary>
    /// Each setting falls back to the default shown when the mail section lacks it. useService
    /// defaults to true, so unconfigured mail goes to the queue folder.
    /// </summary>
    private void init(ILogContextProvider[] aLogCtxProv) {
      logCtxProv = aLogCtxProv;
      from = sydanoAppCfg.s.s(sydanoDefaults.settingsMailSection, sydanoDefaults.settingsMailFrom, String.Empty);
      smtpServer = sydanoAppCfg.s.s(sydanoDefaults.settingsMailSection, sydanoDefaults.settingsMailServer, "127.0.0.1");
      port = sydanoAppCfg.s.getInt(sydanoDefaults.settingsMailSection, sydanoDefaults.settingsMailPort, 25);
      useAuthentication = sydanoAppCfg.s.getBool(sydanoDefaults.settingsMailSection, sydanoDefaults.settingsMailUseAuthentication, false);
      useSSL = sydanoAppCfg.s.getBool(sydanoDefaults.settingsMailSection, sydanoDefaults.settingsMailUseSSL, false);
      uid = sydanoAppCfg.s.s(sydanoDefaults.settingsMailSection, sydanoDefaults.settingsMailUID, String.Empty);
      pwd = sydanoAppCfg.s.s(sydanoDefaults.settingsMailSection, sydanoDefaults.settingsMailPWD, String.Empty);
      // The default queue is a service_MailQueue folder one level above sydanoAppCfg.path.
      serviceQueuePath = sydanoDQA.assurePath(sydanoAppCfg.s.s(sydanoDefaults.settingsMailSection, sydanoDefaults.settingsMailServiceQueuePath, sydanoAppCfg.path + "..\\service_MailQueue\\"));
      developEMailTo = sydanoAppCfg.s.s(sydanoDefaults.settingsMailSection, sydanoDefaults.settingsMailDevEMail, String.Empty);
      useService = sydanoAppCfg.s.getBool(sydanoDefaults.settingsMailSection, sydanoDefaults.settingsMailUseService, true);

      setLogger(sydanoAppCfg.getLogger());
    }

    /// <summary>
    /// Defines SMTP server options:
    /// </summary>
    public void setServerSettings(string aServer, int aPort, string aFrom, bool aUseAuthentication = false, string aUID = null, string aPWD = null, bool aUseService = true, string aServiceQueuePath = null, bool aUseSSL = false) {
      // Every field except the queue path is overwritten by the arguments, so omitted optional ones
      // become null rather than keeping the configured values. An omitted queue path and
      // developEMailTo are left as configured.
      this.smtpServer = aServer;
      this.port = aPort;
      this.from = aFrom;
      this.uid = aUID;
      this.pwd = aPWD;
      this.useSSL = aUseSSL;
      this.useAuthentication = aUseAuthentication;
      this.useService = aUseService;
      this.serviceQueuePath = aServiceQueuePath ?? this.serviceQueuePath;
    }

    private bool checkServerIdentity = false;
    public void setCheckServerIdentity(bool aCheck) {
      checkServerIdentity = aCheck;
    }

    public void setLogger(TbaxLogger aLogger) {
      logger = aLogger;
      mailSender.setLogger(logger);
    }

    public void clearAll() {
        this.clearAllAddresses();
        this.clearAllAttachs();
    }

    public void clearAllAddresses() {
      clearTo();
      clearCC();
      clearBCC();
    }

    public void clearTo() {
      this.lstTo.Clear();
    }    
    /// <summary>
    /// Empty strings are ignored, so split lists with trailing ';' add nothing. A null address
    /// throws on Length.
    /// </summary>
    public void addTo(string aAddress) {
      if (aAddress.Length > 0) { this.lstTo.Add(aAddress); }
    }

    public void clearCC()
    {
      this.lstCC.Clear();
    }
    public void addCC(string aAddress)
    {
      if (aAddress.Length > 0) { this.lstCC.Add(aAddress); }
    }

    public void clearBCC()
    {
      this.lstBCC.Clear();
    }
    public void addBCC(string aAddress)
    {
      if (aAddress.Length > 0) { this.lstBCC.Add(aAddress); }
    }

    public void clearAttach()
    {
      this.lstAttach.Clear();
    }
    public void addAttach(string aFileName)
    {
      if (aFileName.Length > 0) { this.lstAttach.Add(aFileName); }
    }


    public bool sendMailAsText(string aSubject, string aBody)
    {
      return this.sendMailWithFormat(aSubject, aBody, false);
    }
    public bool sendMailAsText(string aEMailTo, string aSubject, string aBody, string aAttach = null) {
      return doSendMailWithParams(aEMailTo, aSubject, aBody, aAttach, false);
    }

    public bool sendMail(string aSubject, string aBody) {
        return this.sendMailWithFormat(aSubject, aBody, true);
    }
    public bool sendMail(string aEMailTo, string aSubject, string aBody, string aAttach = null)
    {        
      return doSendMailWithParams(aEMailTo, aSubject, aBody, aAttach, true);
    }

    /// <summary>
    /// Clears earlier recipients and attachments first. clearAllAttachs deletes the files named in
    /// lstAttach as well as the list entries. "a@x; b@y;" yields two To entries, because the empty
    /// tail is dropped by addTo.
    /// </summary>
    private bool doSendMailWithParams(string aEMailTo, string aSubject, string aBody, string aAttach, bool aAsHTML) {
      this.clearAllAddresses();
      this.clearAllAttachs();
      string[] lstTmp= aEMailTo.Split(';');
      foreach (string s in lstTmp)
      {
        this.addTo(s.Trim());
      }
      if (aAttach != null)
      {
        lstTmp = aAttach.Split(';');
        foreach (string s in lstTmp)
        {
          this.addAttach(s.Trim());
        }
      }
      return sendMailWithFormat(aSubject, aBody, aAsHTML);
    }    
    /// <summary>
    /// Every non-blank line of the supervisor file is added as a BCC on each send, before the
    /// message text is built.
    /// </summary>
    private bool sendMailWithFormat(string aSubject, string aBody, bool aAsHTML) {
      string fileWithEMails = sydanoAppCfg.pathConfigLocal + sydanoDefaults.fnMailServiceSupervisorEMails;
      if (File.Exists(fileWithEMails)) {
        string content = sydanoString.readStringFromFile(fileWithEMails);
        string[] lst = content.Split('\n');
        foreach (string s in lst)
        {
          if (s.Trim().Length > 0) { this.addBCC(s.Trim()); }
        }
      }

      // prepareMsgToSendMail clears the address lists, so only the returned text carries the
      // recipients from here on.
      string[] mail = this.prepareMsgToSendMail(aSubject, aBody, aAsHTML);
     
      if (useService) { 
        return this.sendMailWithExternalService(mail);
      }
      else {
        return this.sendMailInternal(mail);
      }
    }

    /// <summary>
    /// Returns { id, message text }. Each section is a bracketed header line followed by its
    /// values, one per line. When developEMailTo is set, [TO] holds only that address and [CC] and
    /// [BCC] stay empty. The real recipients then appear only in the log.
    /// </summary>
    private string[] prepareMsgToSendMail(string aSubject, string aBody, bool aAsHTML) {
      string id= sydanoString.getGuid();
      StringBuilder sbLog = new StringBuilder("EMAIL FOR SENT ID: " + id + "\r\n--------------------------\r\n", 8096);

      StringBuilder sb = new StringBuilder(8096);
      sb.Append("[ID]\r\n");
      sb.Append(id + "\r\n");
      sb.Append("[APPNAME]\r\n");
      sb.Append(sydanoAppCfg.appName + "\r\n");
      string lst = String.Empty;
      foreach (string s in this.lstTo)
      {
        lst += s + "\r\n";
      }
      sb.Append("[TO]\r\n");
      if (developEMailTo.Length > 0)
      {
        sb.Append(developEMailTo + "\r\n");
        sbLog.AppendLine("/To Sent to develop EMail:\"" + developEMailTo + "\" but the real \"To\" is: " + lst);
      }
      else {
        sb.Append(lst + "\r\n");
      }
      sbLog.AppendLine("/To:" + lst);


      lst = String.Empty;
      foreach (string s in this.lstCC)
      {
        lst += s + "\r\n";
      }
      sb.Append("[CC]\r\n");
      if (developEMailTo.Length > 0)
      {
        sbLog.AppendLine("/CC: avoid CC because sent to develop EMail:\"" + developEMailTo + "\" but the real \"CC\" is:");
      }
      else {
        sb.Append(lst + "\r\n");
      }
      sbLog.AppendLine("/CC:" + lst + "\r\n");

      lst = string.Empty;
      foreach (string s in this.lstBCC)
      {
        lst += s + "\r\n";
      }
      sb.Append("[BCC]\r\n");
      if (developEMailTo.Length > 0)
      {
        sbLog.AppendLine("/BCC: avoid BCC because sent to develop EMail:\"" + developEMailTo + "\" but the real \"BCC\" is: ");
      }
      else {
        sb.Append(lst + "\r\n");
      }
      sbLog.AppendLine("/Bcc:" + lst + "\r\n");

      string destFile;
      sb.Append("[ATTACH]\r\n");
      foreach (string s in this.lstAttach)
      {
        // Attachments are copied into sydanoAppCfg.pathTemp under their bare file name. The copy is
        // skipped when the source already is that path, since File.Copy onto itself fails. Two
        // attachments with the same name from different folders overwrite each other.
        destFile= sydanoAppCfg.pathTemp + Path.GetFileName(s);            
        if (s.CompareTo(destFile) != 0) {
          File.Copy(s, destFile, true);              
        }
        sb.Append(destFile + "\r\n");
        this.lstAttachTemp.Add(destFile);
      }

      sb.Append("[FROM]\r\n");
      sb.Append(from + "\r\n");
     
      sb.Append("[SUBJECT]\r\n");
      sb.Append(aSubject + "\r\n");

      sb.Append("[BODY]\r\n");
      sb.Append(aBody + "\r\n");

      sb.Append("[FORMAT]\r\n");
      sb.Append(aAsHTML ? "HTML\r\n" : "Text\r\n");

      sb.Append("[SMTP]\r\n");
      // An empty server name is written as localhost.
      if (this.smtpServer.Length > 0)
      {
        sb.Append(this.smtpServer + "\r\n");
      }
      else
      {
        sb.Append("localhost\r\n");
      }

      sb.Append("[PORT]\r\n");
      sb.Append(this.port + "\r\n");

      sb.Append("[AUTHENTICATE]\r\n");
      sb.Append((this.useAuthentication == true) ? "1\r\n" : "0\r\n");
      sb.Append("[UID]\r\n");
      sb.Append(this.uid + "\r\n");
      sb.Append("[PWD]\r\n");
      sb.Append(this.pwd + "\r\n");

      sb.Append("[USESSL]\r\n");
      sb.Append((this.useSSL == true) ? "1\r\n" : "0\r\n");

      sbLog.AppendLine("\t/From:" + from + "\n\t/Server:" + this.smtpServer + "\n\t/Port:" + this.port + "\n\t/Authenticate:" + this.useAuthentication.ToString() + "\n\t/SSL:" + this.useSSL.ToString()
                       + "\n\t/Format:" + (aAsHTML ? "HTML" : "Text")
                       + "\n\t/Subject:" + aSubject + "\n\t/Body:" + aBody);

      // The log holds the real recipients and the body but not UID or PWD.
      sydanoAppCfg.logEmailInfo(sbLog.ToString(), logCtxProv);

      clearAllAddresses();
      return new string[] { id, sb.ToString() };
    }

    /// <summary>
    /// Returns true once the file is written into the queue folder; delivery is left to the
    /// service. Write errors are logged and rethrown.
    /// </summary>
    private bool sendMailWithExternalService(string[] aMailData) {
      String s= aMailData[1];
      try{
        sydanoString.writeStringToUTF8File(s, sydanoOSFiles.getTempFileNameInPath(this.serviceQueuePath, ".txt"));
        sydanoAppCfg.logEmailInfo("Mail PUT in " + this.serviceQueuePath + " for email service to process.", logCtxProv);
      }
      catch (Exception ex) {
        sydanoAppCfg.logError(ex, "Error sending mail: ", logCtxProv);
        throw;
      }
      finally
      {
        clearAllAddresses();
      }
      return true;
    }
    /// <summary>
    /// Returns true before anything is sent, so the outcome reaches only the log. The spec file is
    /// deleted in doSendMailInternal whether sending succeeded or not.
    /// </summary>
    private bool sendMailInternal(string[] aMailData) {
      String id = aMailData[0];
      String msg = aMailData[1];
      string fileName = sydanoOSFiles.getTempFileNameInPath(sydanoAppCfg.pathTemp, ".emailspc");
      sydanoString.writeStringToFile(msg, fileName);
      
      List<string> data = new List<string> { id, fileName };
      data.AddRange(lstAttach);
      data.AddRange(lstAttachTemp);
      lstAttach.Clear();
      lstAttachTemp.Clear();
      sydanoThreads.runAsync(doSendMailInternal, data.ToArray(), "Sending Mail Async Id: " + id);

      return true;
    }
    private void doSendMailInternal(object aMailDataFileName)  {
      string[] mailData = aMailDataFileName as string[];
      string aId = mailData[0];
      string aMailFileName = mailData[1];
      try {
        // "10" is the timeout in seconds. The send runs synchronously inside this background
        // thread.
        mailSender.processFileWithMessage(aMailFileName, this.checkServerIdentity, false, "10");
        sydanoAppCfg.logEmailInfo(string.Format(sydanoDefaults.mailLogMsgOK, aId), logCtxProv);
      }
      catch (Exception ex) {                         
        String s= sydanoDefaults.errErrorSendingMail + "\n" + string.Format(sydanoDefaults.mailLogMsgErr, aId);
        sydanoAppCfg.logError(ex, s, logCtxProv);        
        throw new TbaxException(s + ex.Message, ex);
      }
      finally
      {
        File.Delete(aMailFileName);
        // Temp copies are removed only after the background send, because the sender reads them
        // from pathTemp. For queued mail the copies stay for the service and are deleted on the
        // next doSendMailWithParams call.
        for (int i = 2; i < mailData.Length; i++) { sydanoOSFiles.deleteFile(mailData[i]); }
      }
    }    
    private void clearAllAttachs() {
      foreach (string s in lstAttach)
      {
        sydanoOSFiles.deleteFile(s);
      }
      lstAttach.Clear();
      foreach (string s in lstAttachTemp)
      {
        sydanoOSFiles.deleteFile(s);
      }
      lstAttachTemp.Clear();
    }

    /// <summary>
    /// Always checks server identity, regardless of setCheckServerIdentity.
    /// </summary>
    internal void processFileWithMessage(string aFileName) {
      mailSender.processFileWithMessage(aFileName, true, false, "10");
    }

  }
}
