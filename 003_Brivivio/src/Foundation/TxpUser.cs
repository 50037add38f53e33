namespace Brivivio.Foundation
{
  using System;
  using System.Collections;
  using System.IO;
  using System.Xml;
  using System.Web;
  using System.Web.Security;
  using System.Data.Odbc;
  using System.Security.Principal;
  using System.Globalization;
  using System.Reflection;
  using System.Text;
  using Brivivio.BusinessMetaObjects;
  using Brivivio.DAL;
  using Brivivio.Internet;
  
  /// <summary>
  /// Holds one user's identity, role directives, paths, settings and log. File writes that need
  /// more rights run between FullPermissionLogin.ImpersonateNow and Undo, with Undo in a finally
  /// block.
  /// </summary>
  public sealed class TxpUser  {
    private string _IdUser = "";
    private string _IdRol = "";
    private string _UID = "";
    private bool _NeedToChangePwd = false;
    private bool NeedToChangeEMail;

    private string _RemoteHost;

    public string PWD = "";
    public DateTime PWDCreationDate;
    public string FirstName = "";
    public string LastName = "";
    public string email = "";
    public TxpAttribute EmailAttr = null;
    public bool Enabled = false;
    public string ImageURL = "";
    public string _ImageFileName = string.Empty;
    public string SessionName = "";
    public Hashtable Vars = new Hashtable();
    public Hashtable Settings = new Hashtable();
    public Hashtable Directives = new Hashtable();
    public Hashtable SessionData = new Hashtable();
    public Hashtable TextWidths = new Hashtable();
    public Hashtable TextHeights = new Hashtable();
    public string PathConfig;
    public string PathTempForWebAccess = "";
    public string PathTempForWebAccessVirtual = "";
    public System.Web.UI.Page aPage;
    public TxpUserSession Session;
    public string DirUserFilesRoot;
    public string DirUserFilesData;
    public string DirUserFilesDataVirtual;
    public string ThemeName;
    public string ThemePath;
    public string ThemePathPhysical;
    public string PathClientScriptsVirtual;
    public string PathAppVirtual;
    public string PathToExtrasVirtual;
    public string PathSiteVirtual;
    public string PathSite;
    public string PathSiteContent;
    public string PathCultureResources;
    public string PathCultureResourcesVirtual;
    public bool IsWebApp;
    public System.Globalization.CultureInfo TheCultureInfo;
    public TxpResourceManager ResManager;
    public TxpClass ModelInstance;
    public TxpAttribute UserIDAttr;
    public TxpAppLogger AppLogger;
    public bool IsTemporalUser = false;
    public string TempAccessID = "";
    public bool TemporalUserExpiryOnLogout = false;
    public bool ValidTempAccess = false;
    public string TemporalAccessFile = "";
    public string TmpDirectAccessURL = "";
    private Hashtable FastCatalogsClassesStack = new Hashtable();
    public TxpFullPermissionLogin FullPermissionLogin;
    public Hashtable Menus;
    public bool PersistCredentials = false;

    // Propiedades
    public string IdUser {
      get { 
        return _IdUser;
      }
      // Setting IdUser recomputes the per-user paths, creates missing directories under
      // impersonation, and then loads UserSettings.config from the new folder. FullPermissionLogin
      // must already exist; the constructor creates it first.
      set { 
        _IdUser = value;
        PathConfig = xpApp.PathUsersConfig + _IdUser + "\\";
        PathTempForWebAccess = xpApp.PathTemporalForWebAccess + _IdUser + "\\";
        PathTempForWebAccessVirtual = xpApp.PathTemporalForWebAccessVirtual + _IdUser + "/";
        if (!Directory.Exists(this.PathConfig)) {
          this.FullPermissionLogin.ImpersonateNow();
          try {
            Brivivio.foundation.sydanoOSFiles.createDir(this.PathConfig);
          }
          finally {
            this.FullPermissionLogin.Undo();
          }
        }
        if (!Directory.Exists(this.PathTempForWebAccess)) {
          this.FullPermissionLogin.ImpersonateNow();
          try {
            Brivivio.foundation.sydanoOSFiles.createDir(this.PathTempForWebAccess);
          }
          finally {
            this.FullPermissionLogin.Undo();
          }
        }
        LoadSettings();
      }
    }
    
    public string IdRol {
      get {
        return this._IdRol;
      }
      // Directives from the role file are added into the existing Directives table and nothing is
      // cleared. A missing role file leaves the current entries untouched.
      set {
        this._IdRol = value;
        LoadSecurityDirectives();
      }
    }

    public string UID {
      get {
        return this._UID;
      }
      set {
        // The log file follows the UID once AppLogger exists. That is why the constructor creates
        // the logger before assigning UID.
        _UID = value;
        if (AppLogger != null)
          AppLogger.LogFileName = _UID;
      }
    }

    public string Name {
      get {
        return FirstName + " " + LastName;
      }
    }

    public string RemoteHost {
      get {
        return _RemoteHost;
      }
      set {
        _RemoteHost = value;
      }
    }

    public bool NeedToChangePwd {
      get {
        return this._NeedToChangePwd;
      }
    }

    public string ImageFileName {
      get {
        // The fallback always fills _ImageFileName, so only the first read performs the lookup.
        if (_ImageFileName.Length == 0) {
          GetUserImageURL();
        }
        return _ImageFileName;
      }
    }

    /// <summary>
    /// Desktop use creates the user with UID "Desktop" and no theme.
    /// </summary>
    public TxpUser() : this("Desktop", "")
    {
    }

    public TxpUser (string aUID, string aDefaultThemeName) {
      this.IsWebApp = xpApp.IsWebApp;

      AppLogger = new TxpAppLogger();
      FullPermissionLogin = new TxpFullPermissionLogin();
      AppLogger.SetFullPermissionLogin(FullPermissionLogin);

      // FirstName keeps the value exactly as passed, before any backslash handling of the UID.
      this.FirstName = aUID;
      this.Menus = new Hashtable();
      if (aUID.IndexOf('\\') > -1) {
        xpString.GetToken(ref aUID, "", @"\");
      }
      this.UID = aUID;

      // texto en el idioma seleccionado del cliente
      this.ResManager = new TxpResourceManager();

      if (this.IsWebApp) {
        AppLogger.LogFileName = this.UID;
        this.ThemeName = aDefaultThemeName;
        this.ThemePath = xpApp.PathThemesVirtual + this.ThemeName + "/";
        this.ThemePathPhysical = xpApp.PathThemes + this.ThemeName + @"\";
        this.PathConfig = xpApp.PathUsersConfig; // PARA EXTRAS SIEMPRE SE ACCESAN LOS ARCHIVOS DE CONFIG DE USUARIO "SUPERVISOR"
        this.PathClientScriptsVirtual = ""; // SE SETEA HASTA QUE EL USUARIO SE VALIDE EN LA FUNCION UTILIZADA EN LOS ACCESOS DIRECTOS
      }
      else { // WindowsForms
        // The desktop log file takes the executable's file name, replacing the UID-based name set
        // above.
        AppLogger.LogFileName = System.IO.Path.GetFileName(System.Windows.Forms.Application.ExecutablePath);
      }
      
      // solo si se mando llamar el modelo
      if (xpApp.UserModelClass != null) {
        try {
          AppLogger.LogInfo("About to create User.ModelInstance.");
          // The model class must have a constructor taking this user. The user-id attribute is
          // "UID", falling back to "UserID".
          this.ModelInstance = System.Activator.CreateInstance(xpApp.UserModelClass, new object[] {this}) as TxpClass;
          UserIDAttr = ModelInstance["UID"];
          if (UserIDAttr == null)
            UserIDAttr = ModelInstance["UserID"];
          AppLogger.LogInfo("User.ModelInstance created.");
        } catch (Exception ex) {
          AppLogger.LogError(ex.Message + ": " + ex.InnerException.Message);
          AppLogger.CommitTran();
          throw ex;
        }
      }
    }

    public bool GetBoolDirectiveVal(string aDirectiveName) {
      // si no esta habilitada la validacion en directivas devolver true por default
      if (xpApp.LoginOption == TiLoginOptions.NoAuthentication)
        return true;

			object aObj = this.Directives[aDirectiveName];
			// si la bandera no esta en el archivo de config.. ponerla en false
			if (aObj == null) {
				return false;
      }

      // Only "1" or "true" in any case is true. Any other stored value is false, and so is a
      // missing directive.
      return aObj.ToString() == "1" || aObj.ToString().ToLower() == "true";
    }

    public bool GetBoolDirectiveValWithUniqueID(string aDirectiveName) {
      int ii = Convert.ToInt32(aDirectiveName);
      // Worked example: "100300012" gives ii = 100300012, ii / 100000 = 1003 and jj = 3. Removing
      // "1003" leaves "00012", which parses as 12, so the directive looked up is "3.12".
      int jj = Convert.ToInt32(ii / 100000 - 1000);
      aDirectiveName = aDirectiveName.Replace((1000 + jj).ToString(), "");
      aDirectiveName = jj.ToString() + "." + System.Convert.ToInt32(aDirectiveName).ToString();
      return GetBoolDirectiveVal(aDirectiveName);
    }

    public string GetStringDirectiveVal(string aDirectiveName) {
      object aObj = this.Directives[aDirectiveName];

      if (aObj == null || xpString.ToString(aObj) == "")  {
        return "";
      }
      else {
        string sObj = this.ReplaceCommonMacros(aObj.ToString());
        // A literal backslash followed by n in the config becomes a real line break.
        sObj = sObj.Replace("\\n", "\n");
        return sObj;
      }
    }

    public bool IsThereASessionNow() {
      this.AppLogger.BeginTran();
      this.AppLogger.LogInfo("Check if a session already exists");
      this.AppLogger.LogInfo("Users in collection: " + xpApp.GetUsersOnLine());
      this.AppLogger.LogInfo("User to check: " + this.UID.ToLower());
      this.AppLogger.CommitTran();
      return xpApp.IsUserOnLine(this.UID);
    }

    public void LoadSecurityDirectives() {
      FileInfo f = new FileInfo(xpApp.PathSecurity + this.IdRol + ".config");
      if (f.Exists) {
        LoadRolDirectives(f);
      }
    }

    public void Logout() {
      Logout(false);
    }

    public void Logout(bool normalMode) {
      // Impersonation is taken before the log transaction and released after it is committed. Both
      // happen in finally, so an exception during logout still restores the identity.
      this.FullPermissionLogin.ImpersonateNow();
      this.AppLogger.BeginTran();

      try {
        this.AppLogger.LogInfo("Logout process started...");
        this.AppLogger.LogInfo("About to remove user from session list...");
        xpApp.LogoutUser(this);
        this.AppLogger.LogInfo("User removed from session list.");
        System.Web.Security.FormsAuthentication.SignOut();
        this.AppLogger.LogInfo("Logout OK.");
        this.AppLogger.MarkBlockEnd();
        xpEventLog.LogLogoutEvent(this);

        // The temporary access file is deleted only for temporary users whose Expiry entry was not
        // "none".
        if (this.IsTemporalUser && TemporalUserExpiryOnLogout && File.Exists(TemporalAccessFile)) {
          File.Delete(TemporalAccessFile);
        }
      }
      finally {
        this.AppLogger.CommitTran();
        this.FullPermissionLogin.Undo();
      }
    }

    public void SetUserImageURL() {
      this.ImageURL = GetUserImageURL(this.IdUser);
    }

    public string GetUserImageURL() {
      return GetUserImageURL(this.IdUser);
    }

    public string GetUserImageURL(string aIdUser) {
      string aURL = "";
      // The lookup runs in three steps. First the first "UserAvatar.<id>.*" in the avatar folder,
      // then a "UserImage.*" in the user's config folder, which is moved into the avatar folder,
      // and finally noImage.gif. ImageURL and _ImageFileName on this instance are always
      // overwritten, even when aIdUser is another user.
      if (Directory.Exists(xpApp.PathUsersAvatar)) {
        string[] sFiles =  Directory.GetFiles(xpApp.PathUsersAvatar, "UserAvatar." + aIdUser + ".*");
        if (sFiles.Length > 0) {
          aURL = xpApp.PathUsersAvatarVirtual + Path.GetFileName(sFiles[0]);
          _ImageFileName = xpApp.PathUsersAvatar + Path.GetFileName(sFiles[0]);
        }
      }

      if (aURL == "") {
        string sPathUserDir = xpApp.PathUsersConfig + aIdUser + @"\";
        if (Directory.Exists(sPathUserDir)) {
          string[] sFiles =  Directory.GetFiles(sPathUserDir, "UserImage.*");
          if (sFiles.Length > 0) {
            FullPermissionLogin.ImpersonateNow();
            try {
              aURL = xpApp.PathUsersAvatar + "UserAvatar." + aIdUser + Path.GetExtension(sFiles[0]);
              _ImageFileName = xpApp.PathUsersAvatar + "UserAvatar." + aIdUser + Path.GetExtension(sFiles[0]);
              File.Copy(sFiles[0], aURL);
              File.Delete(sFiles[0]);
            }
            finally {
              FullPermissionLogin.Undo();
            }
          }
        }
      }

      if (aURL == "") {
        aURL = xpApp.PathUsersAvatarVirtual + "noImage.gif";
        _ImageFileName = xpApp.PathUsersAvatar + "noImage.gif";
      }

      this.ImageURL = aURL;

      return aURL;
    }

    public TxpUser GetUserFromUserTablePKVal(string aPKVal) {
      TxpUser aUser = new TxpUser();
      if (aUser.ModelInstance.LoadRecord(aPKVal)) {
        aUser.UID = aUser.UserIDAttr.AsString;
        aUser.GetUserDataFromFile(false);
        return aUser;
      }

      return null;
    }

    //
    //  Private Methods
    //

    private void LoadRolDirectives(FileInfo RolDir)  {
      bool FileNotEncrypted = false;
      StreamReader DirFile = RolDir.OpenText();
			string FileData = "";
      try {
        FileData = DirFile.ReadToEnd();
        // A file beginning with ";Directives" is read as plain text and encrypted in place after
        // loading. Any other file is decrypted, so every role file ends up encrypted after its
        // first load.
        if (FileData.StartsWith(";Directives")) {
          FileNotEncrypted = true;
        }
        else {
          DirFile.Close();
          DirFile = RolDir.OpenText();
          FileData = DirFile.ReadToEnd();
          FileData = xpCrypt.DecryptString(FileData);
        }
      }
      finally {
        DirFile.Close();
      }

      string[] sTokens = FileData.Split(new Char[] {'\r','\n'});

      // Empty lines and lines starting with ';' are skipped, and anything after a ';' is dropped,
      // so values cannot contain ';'. The key is the text before the first '='. A repeated key
      // keeps the last value.
      foreach (string sLine in sTokens) {
        string sData = sLine;
        if (sData != "" && sData.IndexOf(";") != 0) {
          // validar comentarios al final de las lineas
          string[] Lin = sData.Split(new char[] {';'});
          if (Lin[0].IndexOf('=') > -1) {
            // empezar a cargar todos los datos
            sData = Lin[0].Trim();
            string Key = xpString.GetToken(ref sData, "", "=");
            this.Directives[Key] = sData;
          }
        }
      }

      if (FileNotEncrypted) {
        xpCrypt.EncryptFile(this, RolDir.DirectoryName + @"\" + RolDir.Name);
      }
	  }

    public bool GetUserDataFromFile() {
      return GetUserDataFromFile(true);
    }

    public bool GetUserDataFromFile(bool aRetreivePassword) {
      bool Result;
      
      // si se valida contra tabla de usuarios
      if (xpApp.CheckUsersInDB) {
        // A lookup that succeeds still fails for a disabled user.
        Result = GetUserDataFromDB(aRetreivePassword) && (Enabled == true);
      }
      else {
        // si se vlida contra XML
        Result = GetUserDataFromDirectives(aRetreivePassword) && (Enabled == true);
      }

      // Any error logged during the lookup overrides the result.
      if (this.AppLogger.InErrorState) {
        return false;
      }

      if (Enabled == false) {
        LogError(GetResString("InvalidUser"));
        xpEventLog.LogLoginEvent(this, xpEventLog.cIdxEvLoginWrongUser);
        return false;
      }

      return Result;
    }

    private bool GetUserDataFromDirectives(bool aRetreivePassword) {
      AppLogger.LogInfo("Begin getting user data from XML");

      System.IO.FileInfo f = new FileInfo(xpApp.PathSecurityUsersFile);
      NeedToChangeEMail = false;

      if (!f.Exists) {
        AppLogger.LogInfo("No users file on " + xpApp.PathSecurityUsersFile);
        AppLogger.LogInfo(this.GetResString("ShowInternalSystemErrorMsg", "10"));
        return false;
      }
      else {
        try {
          string implC = UID.ToLower();

          // recuperar informacion del archivo de usuarios
          StreamReader st = f.OpenText();
          string line;
          try {
            while ((line = st.ReadLine()) != null) {
              if (line.Length > 11) {
                string ln = line.Trim().ToLower();
                // The search starts at index 12 of the trimmed, lower-cased line, and lines of 11
                // characters or fewer are skipped. The match is on the quoted uid attribute; the
                // exact case-insensitive compare below then confirms it.
                int m = ln.IndexOf("uid='" + implC + "'", 12);
                if (m > -1) {
                  // Values sit at odd indexes when split on single quotes. In the long layout they
                  // are id, uid, firstname, lastname, email, idrol and enabled at 1 to 13. The
                  // short layout has no last name or e-mail, so the role and enabled flag sit at 7
                  // and 9. No value may contain a single quote.
                  string[] atts = line.Split(new char[]{'\''});
                  int comp = String.Compare(implC, atts[3], true);
                  if (comp == 0) {
                    this.IdUser			 = atts[1];
                    this.UID				 = atts[3];
                    this.FirstName = atts[5];

                    if (ln.IndexOf("firstname") > -1) {
                      this.LastName		= atts[7];
                      this.email			= atts[9];
                      this.IdRol			= atts[11];
                      this.Enabled		= atts[13] == "1";
                    } 
                    else {
                      this.LastName		= "";
                      this.email			= "";
                      this.IdRol			= atts[7];
                      this.Enabled		= atts[9] == "1";
                    }

                    if (aRetreivePassword) {
                      GetPasswordFromFile();
                    }
                    else {
                      this.PWD = "";
                    }

                    // si pedimos el user de la tabla se obtiene informacion del usuario
										if (this.ModelInstance != null) {
											try {
												LoadUserDataFromClassModel();
											} catch (Exception ex) {
                        AppLogger.LogError("Error loading user data from db table " + this.ModelInstance.NameForCode + ":" + ex.Message);
                        AppLogger.LogInfo(this.GetResString("ShowInternalSystemErrorMsg", "50"));
												return false;
											}
										}
									
                    return true;
                  }
                }
              }
            }
          } 
          finally {
            st.Close();
            // This runs after st.Close() because ChangeEMail rewrites the same users file. It
            // fires when SetDataFromModelInstance found a different, non-empty e-mail in the
            // table.
            if (NeedToChangeEMail) {
              this.ChangeEMail(this.email);
            }
          }
          NeedToChangeEMail = false;

          // si pedimos el user de la tabla se obtiene informacion del usuario y se registra de nuevo el que no 
          // este, con Rol 2
          if (xpApp.LoginOption == TiLoginOptions.UserCanExistsInUsersTable && this.ModelInstance != null) {
            // Under UserCanExistsInUsersTable, a user found only in the table is added to the
            // users file. AddUserToSecurityFile gives that user role "2".
            if (this.ModelInstance.LoadRecordWHERE(this.ModelInstance.NameForCode + "." + this.UserIDAttr.FieldName + " = '" + implC.Replace("'", "''") + "'")) {
              this.AppLogger.LogInfo("User found in table '" + this.ModelInstance.NameForCode + "'. Creating user in XML...");
              this.AddUserToSecurityFile(implC, "", "", "");
              this.AppLogger.LogInfo("User created OK.");
              return true;
            }
          }

          LogError(GetResString("InvalidUser"));
          xpEventLog.LogLoginEvent(this, xpEventLog.cIdxEvLoginWrongUser);
          return false;
        }
        finally {
          if (!this.AppLogger.InErrorState) {
            AppLogger.LogInfo("End getting user data from XML.");
          }
        }
      }
    }

    private bool GetUserDataFromDB(bool aRetreivePassword) {
      AppLogger.LogInfo("Begin getting user data from Database");

      // DB mode requires a users model class, and its absence is an exception rather than a failed
      // login.
      if (ModelInstance == null) {
        string sErr = "Tried to get data from Database but ModelInstance == null, there is NO Users Class in SYDANO model.";
        AppLogger.LogError(sErr);
        throw new Exception(sErr);
      }

      try {
        if (this.LoadUserDataFromClassModel()) {
          if (aRetreivePassword) {
            this.GetPasswordFromFile();
          }
          else {
            this.PWD = "";
          }
          return true;
        }

        LogError(GetResString("InvalidUser"));
        xpEventLog.LogLoginEvent(this, xpEventLog.cIdxEvLoginWrongUser);
        return false;
      } catch (Exception ex) {
        AppLogger.LogError("Error loading user data from db table " + ModelInstance.NameForCode + ":" + ex.Message);
        AppLogger.LogInfo(this.GetResString("ShowInternalSystemErrorMsg", "50"));
        return false;
      }
      finally {
        if (!AppLogger.InErrorState) {
          AppLogger.LogInfo("End getting user data from DB.");
        }
      }
    }

    private void LoadRecordFromModelInstance() {
      ModelInstance.LoadRecordWHERE(ModelInstance.NameForCode + "." + UserIDAttr.FieldName + " = '" + UID + "'");
      SetDataFromModelInstance();
    }

    private void SetDataFromModelInstance() {
      AppLogger.LogInfo("SetDataFromModelInstance.");
      try {
        if (ModelInstance == null)
          return;

        TxpAttribute FirstNameAttr, LastNameAttr, aEmailAttr;
        FirstNameAttr = this.ModelInstance["FirstName"];
        if (FirstNameAttr != null)
          FirstName = FirstNameAttr.AsString;
        

        LastNameAttr = ModelInstance["LastName"];
        if (LastNameAttr != null) {
          LastName = LastNameAttr.AsString;
        }

        aEmailAttr = ModelInstance.GetEMailAttr();
        if (aEmailAttr != null) {
          NeedToChangeEMail = false;
          // Only a non-empty table e-mail replaces the current one. A difference sets
          // NeedToChangeEMail so the users file is updated afterwards.
          if (aEmailAttr.AsString != "") {
            NeedToChangeEMail = email != aEmailAttr.AsString;
            email = aEmailAttr.AsString;
          }
          EmailAttr = aEmailAttr;
        }
        
        // These are read after FirstName, so "Nombre" beats "Name" and "Name" beats "FirstName".
        // For the last name, "Apellido Paterno" beats "ApPaterno", which beats "ApPat", then
        // "Apellidos", then "LastName". The last attribute present wins.
        FirstNameAttr = ModelInstance["Name"];
        if (FirstNameAttr != null)
          FirstName = FirstNameAttr.AsString;

        FirstNameAttr = ModelInstance["Nombre"];
        if (FirstNameAttr != null)
          FirstName = FirstNameAttr.AsString;

        LastNameAttr = ModelInstance["Apellidos"];
        if (LastNameAttr != null)
          LastName = LastNameAttr.AsString;
          
        LastNameAttr = ModelInstance["ApPat"];
        if (LastNameAttr != null)
          LastName = LastNameAttr.AsString;

        LastNameAttr = ModelInstance["ApPaterno"];
        if (LastNameAttr != null)
          LastName = LastNameAttr.AsString;
          
        LastNameAttr = ModelInstance["Apellido Paterno"];
        if (LastNameAttr != null)
          LastName = LastNameAttr.AsString;
        
        if (xpApp.CheckUsersInDB) {
          // Assigning IdUser runs its setter, which may create directories and reloads
          // UserSettings.config. Assigning IdRol reloads role directives.
          IdUser = ModelInstance.PK.Value;

          TxpAttribute A;

          A = ModelInstance["IdSecurityRole"];
          // In DB mode the users class must provide IdSecurityRole, plus either Enabled or
          // Habilitado. A missing column throws rather than defaulting.
          if (A != null)
            IdRol = A.AsString;
          else {
            string sErr = "SYDANOFramework: Users Class need to have IdSecurityRole FK Column.";
            AppLogger.LogError(sErr);
            throw new Exception(sErr);
          }

          A = ModelInstance["Enabled"];
          if (A == null)
            A = ModelInstance["Habilitado"];

          if (A != null)
            Enabled = A.AsBoolean;
          else {
            string sErr = "SYDANOFramework: Users Class need to have a data column named: \"Enabled\" or \"Habilitado\" (Data type: bool).";
            AppLogger.LogError(sErr);
            throw new Exception(sErr);
          }

          TxpDBConnection cx = xpApp.DBConnPool.MainDBCx;
          // Every DB-mode load empties SecurityRole and rebuilds it from Roles.config. Roles added
          // to that table by other means do not survive a login.
          cx.ExecSQL("TRUNCATE TABLE SecurityRole");

          XmlTextReader doc = new XmlTextReader(xpApp.PathSecurity + @"\Roles.config");
          // A null XmlResolver stops the reader from resolving external entities or DTDs
          // referenced by Roles.config.
          doc.XmlResolver = null;
          doc.MoveToContent();
          while (doc.Read()) {
            if (string.Compare(doc.Name, "rol", true) == 0) {
              if (doc.GetAttribute("id").Length > 0) {
                // Role names have their quotes doubled before going into the SQL text.
                string sSQL = "EXEC xp_InsertSecRole " + doc.GetAttribute("id") + ", '" + (doc.GetAttribute("name") ?? "").Replace("'", "''") + "'";
                cx.ExecSQL(sSQL);
              }
            }
          }
          doc.Close();
        }
      } 
      finally {
        AppLogger.LogInfo("End SetDataFromModelInstance.");
      }
    }

    public string GetPwdHashed(string aPwd) {
      AppLogger.LogInfo("UID info: " + UID.Trim().ToLower());
      // The hash covers the password plus the trimmed, lower-cased UID. Equal passwords therefore
      // give different hashes for different users, and a change to a UID's letters, not just its
      // case, no longer matches the stored hash.
      return xpCrypt.ComputeHash(aPwd + UID.Trim().ToLower());
    }

    private string GetPwdToStore(string aDefaultPwd, DateTime aDefaultCreationDate) {
      return GetPwdToStore(aDefaultPwd, aDefaultCreationDate, false);
    }

    private string GetPwdToStore(string aDefaultPwd, DateTime aDefaultCreationDate, bool aPwdIsHashed) {
      if (aDefaultPwd.Length > 0) {
        // This overwrites PWD and PWDCreationDate on the instance, so callers see PWD become the
        // stored hash. An empty aDefaultPwd keeps the current PWD, and DateTime.MinValue keeps the
        // current date. When aPwdIsHashed is false, whatever PWD now holds is hashed.
        PWD = aDefaultPwd;
      }
      if (aDefaultCreationDate != DateTime.MinValue) {
        PWDCreationDate = aDefaultCreationDate;
      }
      if (aPwdIsHashed == false)
        PWD = GetPwdHashed(PWD);
      // Stored form is "<hash>~yyyy MM dd HH:mm:ss". GetPasswordFromFile splits on '~' and parses
      // with the same pattern, so the two formats must change together.
      return PWD + "~" + PWDCreationDate.ToString("yyyy MM dd HH:mm:ss");
    }

    private void GetPasswordFromFile() {
      // In testing mode PWD is left unchanged and no password file is read or created.
      if (xpApp.IsTesting) {
        return;
      }
      FileInfo f = new FileInfo(xpApp.PathAppConfigLocal + "UsersPwd.config");
      Hashtable aPasswords = new Hashtable();
      // A missing file or missing entry gets a fixed default password for this IdUser, saved and
      // encrypted under impersonation. GetDefaultPwd also leaves that hash in PWD.
      if (!f.Exists) {
        // si no existe el archivo le damos un password por default
        aPasswords[IdUser] = GetDefaultPwd();
        this.FullPermissionLogin.ImpersonateNow();
        try {
          xpCollectionManager.SaveToFile(this, aPasswords, f.FullName);
          xpCrypt.EncryptFile(this, f.FullName);
        }
        finally {
          this.FullPermissionLogin.Undo();
        }
        aPasswords.Clear();
      }
      else {
        string Data = xpString.ReadStringFromFile(f.FullName);
        Data = xpCrypt.DecryptString(Data);
        aPasswords = xpCollectionManager.GetHashtableFromString(Data, '\n');
        if (aPasswords[IdUser] != null) {
          string[] aPwdData = aPasswords[IdUser].ToString().Split(new char[] {'~'});
          this.PWD = aPwdData[0];
          if (aPwdData.Length > 1) {
            this.AppLogger.LogInfo("Pwd date: " + aPwdData[1]);
            try {
              // CultureInfo("") is the invariant culture, so parsing does not depend on the
              // server's regional settings.
              this.PWDCreationDate = DateTime.ParseExact(aPwdData[1], "yyyy MM dd HH:mm:ss", new System.Globalization.CultureInfo("", true));
            } catch (Exception ex) {
              this.AppLogger.LogInfo("Error parsing date: " + ex.ToString());
              this.PWDCreationDate = System.DateTime.Now;
              // forzar y grabar la nueva fecha, 
              ChangePassword(this.PWD, true);
            }
          }
          else {
            this.PWDCreationDate = System.DateTime.Now;
            // forzar y grabar la nueva fecha, 
            ChangePassword(this.PWD);
            return;
          }
        }
        else {
          aPasswords[IdUser] = GetDefaultPwd();
          this.FullPermissionLogin.ImpersonateNow();
          try {
            xpCollectionManager.SaveToFile(this, aPasswords, f.FullName);
            xpCrypt.EncryptFile(this, f.FullName);
          }
          finally {
            this.FullPermissionLogin.Undo();
          }
        }
      }
    }

    private string GetDefaultPwd() {
      return GetPwdToStore("a", System.DateTime.Now);
    }

    public bool ChangePassword(string aNewPwd) {
      return this.ChangePassword(aNewPwd, false);
    }

    public bool ChangePassword(string aNewPwd, bool aPwdIsHashed) {
      try {
        FileInfo fInfo;
        Hashtable aPasswords = new Hashtable();
        fInfo = new FileInfo(xpApp.PathAppConfigLocal + "UsersPwd.config");

        this.LogInfo("Changing password for: " + this.UID);
        // Entries are keyed by IdUser, so IdUser must be set before calling. The whole file is
        // decrypted, updated and re-encrypted on each change.
        aNewPwd = GetPwdToStore(aNewPwd, System.DateTime.Now, aPwdIsHashed);
        this.LogInfo("New password prepared.");
        if (!fInfo.Exists) {
          aPasswords.Add(IdUser, aNewPwd);
        }
        else {
          string Data = xpString.ReadStringFromFile(fInfo.FullName);
          Data = xpCrypt.DecryptString(Data);
          aPasswords = xpCollectionManager.GetHashtableFromString(Data, '\n');
          aPasswords[IdUser] = aNewPwd;
        }
        this.FullPermissionLogin.ImpersonateNow();
        try {
          xpCollectionManager.SaveToFile(this, aPasswords, fInfo.FullName);
          xpCrypt.EncryptFile(this, fInfo.FullName);
        }
        finally {
          this.FullPermissionLogin.Undo();
        }

        xpEventLog.LogChangePassword(this, xpEventLog.cIdxEvChangePwdOK, this.UID);
        return true;
      }
      catch (Exception ex) {
        AppLogger.LogError(ex.Message);
        AppLogger.LogInfo(this.GetResString("ShowInternalSystemErrorMsg", "60"));
        xpEventLog.LogChangePassword(this, xpEventLog.cIdxEvChangePwdErr, ex.Message);
        return false;
      }
    }

    public string GetWorkSpacesCondition(string aClassID) {
      string aCondition = "";
      object aObj = this.Directives["WorkSpacesToRead_" + aClassID];
      string idWorkSpaces = "";
      if (aObj != null) {
        idWorkSpaces = aObj.ToString();
      }

      // Example: "3,7" gives "s_WorkSpace IN (3,7)" and "3" gives "s_WorkSpace = 3". A missing or
      // empty directive gives "", meaning no workspace filter.
      if (idWorkSpaces != "") {
        if (idWorkSpaces.IndexOf(',') > -1)
        {
          aCondition = "s_WorkSpace IN (" + idWorkSpaces + ")";
        } 
        else
        {
          aCondition = "s_WorkSpace = " + idWorkSpaces;
        }
      }
      return aCondition;
    }

    public TxpAttribute FieldByName(string aFieldName) {
      if (ModelInstance != null)
        return ModelInstance.FieldByName(aFieldName);
      return null;
    }

    public void RemoveUserFromSecurityFile(string aUID) {
      xpApp.RemoveUserFromSecurityFile(aUID);
    }

    public void AddUserToSecurityFile(string aUID, string aFirstName, string aLastName, string aEMail) {
      string NewUserID = "";
      xpApp.AddUserToSecurityFile(aUID, aFirstName, aLastName, aEMail, ref NewUserID);

      // The new user gets the id returned by xpApp, role "2" and the enabled flag. A password
      // entry is then created if none exists.
      this.IdUser = NewUserID;
      this.UID = aUID;
      this.FirstName = aFirstName;
      this.LastName = aLastName;
      this.email = aEMail;
      this.IdRol = "2";
      this.Enabled = true;
      this.GetPasswordFromFile();
    }

    public bool CheckUser(string aPWD, string aCha) {
      this.AppLogger.LogFileName = this.UID;
      if (this.GetUserDataFromFile()) {
        // In testing mode any password is accepted once the user data loads.
        if (this.ArePWDEqualTo(aPWD, aCha) || xpApp.IsTesting) {
          return true;
        }

        if (!this.AppLogger.InErrorState) {
          LogInfo(this.GetResString("InvalidPassword"));
          xpEventLog.LogLoginEvent(this, xpEventLog.cIdxEvLoginWrongPwd);
        }

        return false;
      }
      return false;
    }
    
    private bool ArePWDEqualTo(string aPwd, string aCha) {
      int a = 0;
      string pad = string.Empty;
      if (aCha.Length > 0) {
        a = aCha.IndexOf('a');
        pad = aCha.Substring(0, a);
      }
      // A non-empty aCha is split at its first 'a'. The text before it goes in front of the stored
      // hash, and the rest, starting at that 'a', goes after it. Example: aCha "xyaz" expects aPwd
      // == "xy" + PWD + "az". An empty aCha compares against PWD alone.
      string strInfo = pad + PWD + aCha.Substring(a);
      
      bool eq = strInfo == aPwd;

      if (!eq)
        LogInfo("Wrong pwd for: " + UID);

      return eq;
    }

    public bool CheckUser() {
      this.AppLogger.LogFileName = this.UID;
      // This checks only that the user exists and is enabled; the password is neither read nor
      // compared.
      return GetUserDataFromFile(false);
    }

    // Logging methods
    public void LogInfo(string aMsg) {
      AppLogger.LogInfo(aMsg);
    }

    public void LogClientEvent(string aMsg) {
      AppLogger.LogClientEvent(aMsg);
    }
    
    public void LogCodeBlockBegin(string aMsg) {
      AppLogger.LogCodeBlockStart(aMsg);
    }

    public void LogCodeBlockEnd(string aMsg) {
      AppLogger.LogCodeBlockEnd(aMsg);
    }

    /// <summary>
    /// The message goes through string.Format, so literal braces in aMsg must be doubled even when
    /// no data is passed.
    /// </summary>
    public void LogInfo(string aMsg, params object[] aData) {
      AppLogger.LogInfo(string.Format(aMsg, aData));
    }
    
    /// <summary>
    /// The same rule applies here: braces in aMsg must be doubled. That includes resource strings
    /// passed directly, such as InvalidUser.
    /// </summary>
    public void LogError(string aMsg, params object[] aData) {
      AppLogger.LogError(string.Format(aMsg, aData));
    }

    public void SetLogDebugMarker(string aDMaker) {
      AppLogger.DebugMarker = aDMaker;
    }
    
    public string LastLogMessage {
      get {
        return AppLogger.LastMessage;
      }
    }

    public void SetCulture() {
      SetCulture("");
    }

    public void SetCulture(string aCultureSpec) {
      this.ResManager.SetCulture(aCultureSpec);
    }

    public string GetCultureID() {
      return this.ResManager.TheCultureInfoName;
    }

    public void SetSecureDirectivesSettings(System.Web.UI.Control ctrl) {
      string DirName;

      // aplicar directivas de visibilidad de SYDANO
      DirName = "View" + ctrl.ID.Remove(0,3);
      ctrl.Visible = this.GetBoolDirectiveVal(DirName);

      System.ComponentModel.PropertyDescriptorCollection Props = System.ComponentModel.TypeDescriptor.GetProperties(ctrl);

      DirName = "Edit" + ctrl.ID.Remove(0,3);
      bool EditDir = this.GetBoolDirectiveVal(DirName);

      // Only the first property found is set. ReadOnly takes the inverse of the edit right, and
      // HasPermission or Enabled take it directly.
      System.ComponentModel.PropertyDescriptor prop = Props.Find("ReadOnly", true);
      if (prop != null) {
        prop.SetValue(ctrl, !EditDir);
      }
      else {
        prop = Props.Find("HasPermission", true);
        if (prop != null) {
          prop.SetValue(ctrl, EditDir);
        }
        else {
          prop = Props.Find("Enabled", true);
          if (prop != null) {
            prop.SetValue(ctrl, EditDir);
          }
        }
      }
    }
    
    // sustituidor de paramteros comunes
    public string ReplaceCommonMacros(String aStr) {
      if (this.ModelInstance != null) {
        string StringToken = "";
        string NewValue = "";
        // Tokens look like "%%UDT.Field%%" and take the user's model field value. An unknown field
        // leaves a visible "FIELD NOT FOUND" marker in the text. Each pass must remove its token
        // or the loop would not end.
        int i = aStr.IndexOf(@"UDT.");
        while (i > 0) {
          StringToken = xpString.GetToken(ref aStr, @"%%UDT.", @"%%", false, false);
          TxpAttribute Attr = this.ModelInstance.FieldByName(StringToken);
          if (Attr != null) {
            if (Attr.IsDate) {
              if (Attr.AsString != "" ) {
                NewValue = Attr.GetValue4SQLWHERE(); // fecha formateada en yyyyMMdd
              }
              else {
                NewValue = "00010101";
              }
            } 
            else {
              if (Attr.AsString != "")
                NewValue = Attr.AsString;
              else
                NewValue = "-5000000005";
            }
          }
          else {
            NewValue = "<<FIELD NOT FOUND UDT." + StringToken + ">>";
          }
          aStr = aStr.Replace(@"%%UDT." + StringToken + @"%%", NewValue);
			    i = aStr.IndexOf(@"UDT.");
        }

        // If no '%' is left after the UDT pass, the fixed macros are skipped.
        if (aStr.IndexOf("%") < 0)
					return aStr;
      }

      // The double-percent forms must be replaced before the single-percent ones. Otherwise
      // "%%UID%%" would first match "%UID%" and be left as "%value%".
      aStr = aStr.Replace(@"%%IdUser%%", this.IdUser);
      aStr = aStr.Replace(@"%%IdRol%%", this.IdRol);
      aStr = aStr.Replace(@"%%UID%%", this.UID);
      aStr = aStr.Replace(@"%%Now%%", System.DateTime.Now.ToString());
			aStr = aStr.Replace(@"%%Yesterday%%", System.DateTime.Now.Subtract(new TimeSpan(1,0,0,0)).ToString());
			aStr = aStr.Replace("%IdUser%", this.IdUser);
      aStr = aStr.Replace("%IdRol%", this.IdRol);
      aStr = aStr.Replace("%UID%", this.UID);
      aStr = aStr.Replace("%Now%", System.DateTime.Now.ToString());

      return aStr;
    }

    public string GetResString(string aStringName) {
      return this.ResManager.GetString(aStringName);
    }

    public string GetResString(string aStringName, params object[] aData) {
      return this.ResManager.GetString(aStringName, aData);
    }

    public bool CreateTheUser() {
      bool AllOk;
      AllOk = this.CreateUserInDB();
      if (AllOk) {
        AllOk = this.LoadUserDataFromClassModel();
        if (AllOk) {
          // Si no esta en BD se agrega al XML de usuarios
          if (!xpApp.CheckUsersInDB) {
            AppLogger.LogInfo("Creating user in directives...");
            try {
              AddUserToSecurityFile(this.UID, this.FirstName, this.LastName, this.email);
              AppLogger.LogInfo("User created ok.");
            } 
            catch (Exception ex) {
              // The XML entry and the new table row are both removed so a failed creation leaves
              // neither behind.
              AllOk = false;
              AppLogger.LogCodeBlockStart("Error adding user to security file. Deleting changes...");
              RemoveUserFromSecurityFile(UID);
              if (ModelInstance != null) {
                  ModelInstance.Delete();
              }
              AppLogger.LogError("The error adding user was: (see next lines)");
              AppLogger.LogError(string.Format(GetResString("SystemError"), ex.Message));
              if (ex.Message.IndexOf("data to decrypt is invalid") > -1) {
                AppLogger.LogError("(pwd file may be encripted with different algorithm)");
              }
              AppLogger.LogCodeBlockEnd("-----------------------------------------------------------");
              AppLogger.LogInfo(GetResString("ShowInternalSystemErrorMsg", "2"));
            }
          }
        }
        else {
          // Hubo algun error en el cargado
          if (ModelInstance != null) {
              ModelInstance.Delete();
          }
        }
      }
      
      return AllOk;
    }
    
    private bool LoadUserDataFromClassModel() {
      AppLogger.LogInfo("LoadUserDataFromClassModel: " + ModelInstance.TableName + ".");
      try {
        if (ModelInstance != null) {
          // formatear todas las variables para que puedad utilizarse dentro del SQL
          string S = UID;
          // UID itself is replaced by its SQL-escaped form. Later reads of UID, including the hash
          // salt, see that form.
          xpString.StringSafeForSQL(ref S);
          UID = S;

          int i = ModelInstance.DBCx.ExecScalar("SELECT COUNT(*) FROM " + ModelInstance.TableName + " WHERE " + UserIDAttr.FieldName + " = '" + UID + "'");
          if (i > 0) {
            AppLogger.LogInfo("User exists in table " + ModelInstance.TableName + ".");
            LoadRecordFromModelInstance();
            return true;
          }
          else {
            bool IsValid = false;
            // Si el correo esta OK en esta etapa es necesario saber que pasa con los correos invalidos, que no se saben ni como se llaman
            EmailAttr = ModelInstance.GetEMailAttr();
            if (EmailAttr != null) {
              S = email;
              xpString.StringSafeForSQL(ref S);
              email = S;
              // When no row has this UID, the user is matched by e-mail. The row is linked to this
              // UID only if exactly one row matches, so repeated e-mails are left unlinked.
              string eMailCondition = EmailAttr.FieldName + " LIKE '" + email + "'";
              
              // solucion para los que dieron correo repetido
              if (ModelInstance.LoadRecordWHERE(ModelInstance.NameForCode + "." + eMailCondition)) {
                IsValid = ModelInstance.DBCx.ExecScalar("SELECT COUNT(*) FROM " + ModelInstance.TableName + " WHERE " + eMailCondition) == 1;
                if (IsValid) {
                  // debemos actualizar el idUser en el correo regitrado
                  ModelInstance.UpdateRecordFast(UserIDAttr.FieldName + " = '" + UID + "'");
                }
              }
            }
            else {
              IsValid = false;
            }

            // solo preguntar si no se encontro el correo
            if (!IsValid && xpApp.SearchForRegUser != null) {
              AppLogger.LogInfo("Searching for user in table " + ModelInstance.TableName + "...");

              String userKey = xpApp.SearchForRegUser(this);
              IsValid = userKey.Length > 0;
              if (IsValid) {
                AppLogger.LogInfo("User EXISTS in table " + ModelInstance.TableName + ".");
                if (ModelInstance.LoadRecord(userKey)) {
                  // update FKValue to avoid signup the user in the next login
                  ModelInstance.UpdateRecordFast(UserIDAttr.FieldName + " = '" + UID + "'");
                }
              }
              else {
                AppLogger.LogInfo("User DOES NOT EXIST in table " + ModelInstance.TableName + ".");
              }
            }

            // si no esta en la tabla de usuarios entonces lo damos de alta
            if (!IsValid) {
              // Only in XML mode does an unknown user get a new table row here. In DB mode the
              // user must already exist.
              if (!xpApp.CheckUsersInDB) {
                IsValid = CreateUserInDB();
              }
            }
            return IsValid;
          }
        }
        // With no ModelInstance there is nothing to check, and the result is true.
        return true;
      }
      finally {
        AppLogger.LogInfo("End LoadUserDataFromClassModel: " + ModelInstance.TableName + ".");
      }
    }

    private bool CreateUserInDB() {
      this.AppLogger.LogInfo("Creating user in table " + this.ModelInstance.TableName + "...");
      
      this.CompleteModelInstanceDataForNewUser();
      bool Result = this.ModelInstance.InsertRecord();
      if (!Result) {
        AppLogger.LogError(ModelInstance.LastOperResponse);
      }
      return Result;
    }

    /// <summary>
    /// New users get role 2 and are enabled. Name fields are filled in every column variant the
    /// class has.
    /// </summary>
    private void CompleteModelInstanceDataForNewUser() {
      UserIDAttr.AsString = UID;
      TxpAttribute A = ModelInstance["FirstName"];
      if (A != null)
        A.AsString = FirstName;
      A = ModelInstance["LastName"];
      if (A != null)
        A.AsString = LastName;
      A = ModelInstance.GetEMailAttr();
      if (A != null)
        A.AsString = email;
      A = ModelInstance["Name"];
      if (A != null)
        A.AsString = FirstName;
      A = ModelInstance["Nombre"];
      if (A != null)
        A.AsString = FirstName;
      A = ModelInstance["Apellidos"];
      if (A != null)
        A.AsString = LastName;
      A = ModelInstance["ApPat"];
      if (A != null)
        A.AsString = LastName;
      A = ModelInstance["Apellido Paterno"];
      if (A != null)
        A.AsString = LastName;
      A = ModelInstance["IdSecurityRole"];
      if (A != null)
        A.AsInt = 2;
      A = ModelInstance["Enabled"];
      if (A == null)
        A = ModelInstance["Habilitado"];
      if (A != null)
        A.AsBoolean = true;
    }

    public TxpAttribute this[string aFieldName] {
      get {
        if (this.ModelInstance != null) {
          // "uid" and "userid" in any case return the attribute picked in the constructor,
          // whichever of the two the class actually has.
          if (aFieldName.ToLower() == "uid" || aFieldName.ToLower() == "userid")
            return UserIDAttr;
          else
            return this.ModelInstance.FieldByName(aFieldName);
        }
        else
          return null;
      }
    }

    public string GetFileNameWithCurrentCultureSpec(string aDir, string aName, string aExt) {
      string aFileName = aName;
      // The lookup tries name + full culture + ext, then name + language + ext, then name +
      // "default" + ext. It returns only the file name, or "" when none exists.
      if (System.IO.File.Exists(aDir + aFileName + this.ResManager.CultureName + aExt)) {
        return aFileName + this.ResManager.CultureName + aExt;
      }
      else {
        if (System.IO.File.Exists(aDir + aFileName + this.ResManager.Lang + aExt)) {
          return aFileName + this.ResManager.Lang + aExt;
        }
        else {
          if (System.IO.File.Exists(aDir + aFileName + "default" + aExt)) {
            return aFileName + "default" + aExt;
          }
          else {
            return "";
          }
        }
      }
    }

    public bool FileExistsInCurrentCultureSpecDir(string aFileName) {
      return System.IO.File.Exists(this.PathCultureResources + aFileName);
    }

    public void SaveSetting(Hashtable aData) {
      // aData must carry "_s_CfgFileName", "_s_VarName" and "_s_Value". A missing user file is
      // seeded from the template. A missing template is created from the first values saved.
      string ConfigName = aData["_s_CfgFileName"] + ".config";
      string UsrConfigPath = xpApp.PathUsersConfig + this.IdUser.ToString() + @"\" + ConfigName;
      FileInfo f = new FileInfo(UsrConfigPath);
      bool CreateConfigFromScratch = false;
      if (!f.Exists) {
        FileInfo T = new FileInfo(xpApp.PathUsersConfigTemplates + ConfigName);
        if (T.Exists) {
          T.CopyTo(UsrConfigPath);
        }
        else {
          CreateConfigFromScratch = true;
        }
      }
      Hashtable aC = new Hashtable();
      if (!CreateConfigFromScratch) {
        xpCollectionManager.LoadFromFile(aC, UsrConfigPath);
      }
      aC[aData["_s_VarName"]] = aData["_s_Value"];
      xpCollectionManager.SaveToFile(this, aC, UsrConfigPath);
      string TemplateConfig = xpApp.PathUsersConfigTemplates + ConfigName;
      if (!File.Exists(TemplateConfig)) {
        xpCollectionManager.SaveToFile(this, aC, TemplateConfig);
      }
    }

    public void SaveSettings() {
      string FilePath = xpApp.PathUsersConfig + this.IdUser.ToString() + @"\UserSettings.config";
      xpCollectionManager.SaveToFile(this, Settings, FilePath);
    }

    public void LoadSettings() {
      LoadSettings(this.Settings, "UserSettings.config");
    }

    public void LoadSettings(Hashtable aTable, string aFileName) {
      LoadSettings(aTable, aFileName, false); 
    }

    public void SaveSettings(Hashtable aData, string aFileName) {
      this.SaveSettings(aData, aFileName, false);
    }

    public void LoadSettings(Hashtable aTable, string aFileName, bool aForceToUseTheTemplate) {
      string FilePath;
      FilePath = xpApp.PathUsersConfig + this.IdUser.ToString() + @"\" + aFileName;
      FileInfo aFInfo = new FileInfo(FilePath);
      // Forcing the template reads it in place without copying. Otherwise a missing user file is
      // copied from the template. With no template, aTable is left untouched.
      if (aForceToUseTheTemplate || !aFInfo.Exists) {
        FileInfo T = new FileInfo(xpApp.PathUsersConfigTemplates + aFileName);
        if (T.Exists) {
          if (aForceToUseTheTemplate) {
            FilePath = T.FullName;
          }
          else {
            try {
              this.FullPermissionLogin.ImpersonateNow();
              T.CopyTo(FilePath);
            }
            finally {
              this.FullPermissionLogin.Undo();
            }
          }
        }
        else {
          return;
        }
      }
      xpCollectionManager.LoadFromFile(aTable, FilePath);
    }

    public void SaveSettings(Hashtable aData, string aFileName, bool aForceToUseTheTemplate) {
      string FilePath;
      
      // Forcing the template writes only the template. Otherwise the user file is written, and the
      // template too if it does not yet exist.
      if (!aForceToUseTheTemplate) {
        FilePath = xpApp.PathUsersConfig + this.IdUser.ToString() + @"\" + aFileName;
        xpCollectionManager.SaveToFile(this, aData, FilePath);
      }

      string TemplateConfig = xpApp.PathUsersConfigTemplates + aFileName;
      if (aForceToUseTheTemplate || !File.Exists(TemplateConfig)) {
        xpCollectionManager.SaveToFile(this, aData, TemplateConfig);
      }
    }

    public TxpOpWData GetOpW(string aId)  {
      TxpOpWData aOpW = (TxpOpWData)this.SessionData["OpW." + aId];
      // A missing entry means the session data was lost. The page is asked to reload and null is
      // returned, so callers must handle null; aPage must be set.
      if (aOpW == null) {
        this.aPage.RegisterStartupScript("ReloadParentPage", "<script>alert('Reconectando con la sesión.'); parent.parent.location.reload(true);</script>");
      }
      return aOpW;
    }

    public string VarValue(string aName)  {
      return xpString.ToString(Vars[aName]);
    }

    public string GetHelpIndexFileName() {
      return xpApp.PathAppConfig + GetFileNameWithCurrentCultureSpec(xpApp.PathAppConfig, "helpIndex.", ".config");
    }

    public void SetPathClientScripts() {
      if (xpApp.DirToLoadClientScripts == TiDirToLoadCS.Local) {
        this.PathClientScriptsVirtual = xpApp.PathClientScriptsVirtual;
      }
      else {
        this.PathClientScriptsVirtual = "/xpcClientSide.v20/scripts/";
      }
    }

    public void SendEMail(string aSubject, string aBody) {
      xpMailer.SendMail(this, email, aSubject, aBody);
    }

    public bool ChangeEMail(string aNewEMail) {
      AppLogger.LogInfo("Begin changing user data from XML");
      try {
        System.IO.FileInfo f = new FileInfo(xpApp.PathSecurityUsersFile);

        if (!f.Exists) {
          return false;
        }

        ArrayList aSource = new ArrayList();
        xpCollectionManager.LoadFromFile(aSource, f.FullName);

        string implC = UID.ToLower();
        for (int i = 0; i < aSource.Count; i++) {
          string line = xpString.ToString(aSource[i]);
          if (line.Length > 11) {
            string ln = line.Trim().ToLower();
            int m = ln.IndexOf("uid='" + implC + "'", 12);
            if (m > -1) {
              // The whole line is rewritten in the long layout, so a short-layout entry gains last
              // name and e-mail fields. Only the first matching line changes, and the file is
              // saved at once.
              line = "\t<user id='" + this.IdUser + "'\tuid='" + this.UID + "'\tfirstname='" + this.FirstName + "'\tlastname='" + this.LastName + "'\temail='" + aNewEMail + "'\tidrol='" + this.IdRol + "' enabled='" + (this.Enabled ? "1" : "0") + "'/>";
              aSource[i] = line;
              xpCollectionManager.SaveToFile(this, aSource, f.FullName);
              // ahora se realiza el update en la base de datos.
              if (this.ModelInstance != null && this.EmailAttr != null) {
                try {
                  // The table update doubles quotes in the new e-mail. A failure there is logged
                  // but does not undo the file change.
                  this.ModelInstance.UpdateRecordFast(this.EmailAttr.FieldName + "= '" + (aNewEMail ?? "").Replace("'", "''") + "'");
                } catch (Exception ex) {
                  LogError("Can't change email on DB, ERROR: " + ex.Message);
                }
              }
              this.email = aNewEMail;
              AppLogger.LogInfo("User data changed on XML OK");
              xpEventLog.LogChangeEMail(this, xpEventLog.cIdxEvChangeEMailOK, this.UID);
              return true;
            }
          }
        }
      } catch (Exception ex) {
          LogError("User e-mail change ERROR: " + ex.Message);
          xpEventLog.LogChangeEMail(this, xpEventLog.cIdxEvChangeEMailErr, ex.Message);
      }
      return false;
    }

    public bool SaveUserDataInXML() {
      AppLogger.LogInfo("Begin changing user data with actual data in XML");
      try {
        System.IO.FileInfo f = new FileInfo(xpApp.PathSecurityUsersFile);

        if (!f.Exists) {
          return false;
        }

        ArrayList aSource = new ArrayList();
        xpCollectionManager.LoadFromFile(aSource, f.FullName);

        string implC = UID.ToLower();
        for (int i = 0; i < aSource.Count; i++) {
          string line = xpString.ToString(aSource[i]);
          if (line.Length > 11) {
            string ln = line.Trim().ToLower();
            int m = ln.IndexOf("uid='" + implC + "'", 12);
            if (m > -1) {
              line = "\t<user id='" + this.IdUser + "'\tuid='" + this.UID +"'\tfirstname='" + this.FirstName + "'\tlastname='" + this.LastName + "'\temail='" + this.email + "'\tidrol='" + this.IdRol + "' enabled='" + (this.Enabled ? "1" : "0") + "'/>";
              aSource[i] = line;
              xpCollectionManager.SaveToFile(this, aSource, f.FullName);
              AppLogger.LogInfo("User data changed on XML OK");
              xpEventLog.LogChangeEMail(this, xpEventLog.cIdxEvChangeEMailOK, this.UID);
              return true;
            }
          }
        }
      } catch (Exception ex) {
          LogError("User date change ERROR: " + ex.Message);
          xpEventLog.LogChangeEMail(this, xpEventLog.cIdxEvChangeEMailErr, ex.Message);
      }
      return false;
    }

    public void SetPaths(System.Web.UI.Page aPage) {
      this.PathAppVirtual = xpApp.PathAppVirtual;
      this.PathToExtrasVirtual = xpApp.PathExtrasVirtual;
      this.PathSiteVirtual = xpApp.PathSiteVirtual;
      this.ThemePath = xpApp.PathThemesVirtual + this.ThemeName + "/";
      this.PathSite = xpApp.PathSite;
      this.PathSiteContent = xpApp.PathSiteContent;
      this.ThemePathPhysical = xpApp.PathThemes + this.ThemeName + @"\";
      this.PathCultureResources = this.ResManager.ResourcePath;
      this.PathCultureResourcesVirtual = this.ResManager.ResourcePathVirtual;
    }

    public TxpClass GetFastCatalogClass(string aClassId, string aFastCatalogIdx) {
      TxpClass aCls;
      aCls = this.FastCatalogsClassesStack[aClassId + "_" + aFastCatalogIdx] as TxpClass;

      // Instances are cached per class id and catalog index for the life of this user object.
      if (aCls == null) {
        aCls = xpApp.GetInstanceOfClassID(this, aClassId);
        this.FastCatalogsClassesStack[aClassId + "_" + aFastCatalogIdx] = aCls;
      }
      return aCls;
    }

    public void PrepareForTemporalAccess(string aTempAccessID) {
      this.ValidTempAccess = false;
      this.IsTemporalUser = true;
      this.TempAccessID = aTempAccessID;
      // Assigning IdUser creates that id's folders and loads its settings, like any other user.
      this.IdUser = "-8888";
      this.FirstName = xpApp.GetTempResString("usrGuestFirstName");
      this.TemporalAccessFile = xpApp.PathAppConfigLocal + @"\" + @"TemporalAccessReg\" + aTempAccessID + ".config";
      // Without the access file the user stays marked temporary but ValidTempAccess stays false.
      if (!File.Exists(this.TemporalAccessFile)) {
        this.LogInfo("Temporal access no longer valid: " + aTempAccessID);
        return;
      }

      Hashtable aData = new Hashtable();
      xpCollectionManager.LoadFromFile(aData, this.TemporalAccessFile);
      // Rol, URL and Params must all be present in the access file. An Expiry of exactly "none"
      // keeps the file on logout; any other value, or none at all, removes it.
      this.IdRol = aData["Rol"].ToString();
      this.TmpDirectAccessURL = aData["URL"].ToString() + "?" + aData["Params"].ToString();
      this.TemporalUserExpiryOnLogout = xpString.ToString(aData["Expiry"]) != "none";
      this.ValidTempAccess = true;
    }

    public bool IsPwdExpired {
      get {
        // TimeSpan.Days counts whole days only. With NoOfDaysPwdIsValid = 30, an age of 30 days 23
        // hours is still valid and 31 days is expired. Passwords never expire under
        // NoAuthentication or Windows authentication.
        if (((DateTime.Now - this.PWDCreationDate).Days > xpApp.NoOfDaysPwdIsValid) && (xpApp.LoginOption != TiLoginOptions.NoAuthentication) && !xpApp.IsWindowsAuthentication) {
          return true;
        }
        else {
          return false;
        }
      }
    }

    public bool IsAdmin {
      get {
        // Role "1" is the only role treated as administrator.
        return this.IdRol == "1";
      }
    }

    public void SaveTemporalFile(string aFileName, string aData) {
      xpString.WriteStringToANSIFile(aData, this.PathTempForWebAccess + aFileName);
    }

    public string ReadTemporalFile(string aFileName) {
      return this.ReadTemporalFile(aFileName, true);
    }

    public string ReadTemporalFile(string aFileName, bool aDeleteFile) {
      string FilePath = this.PathTempForWebAccess + aFileName;
      this.FullPermissionLogin.ImpersonateNow();
      string aData;
      try {
        aData = xpString.ReadStringFromFile(FilePath);

        // The default deletes the file once read, so each temporary file is consumed once.
        if (aDeleteFile)
          File.Delete(FilePath);
      }
      finally {
        this.FullPermissionLogin.Undo();
      }
      return aData;
    }

    public Hashtable GetHashtableFromTemporalFile(string aFileName) {
      return this.GetHashtableFromTemporalFile(aFileName, true);
    }

    public Hashtable GetHashtableFromTemporalFile(string aFileName, bool aDeleteFile) {
      string aData = this.ReadTemporalFile(aFileName, aDeleteFile);
      return xpCollectionManager.GetHashtableFromString(aData, '\n');
    }


    public string Setting(string aSettingKey) {
      return xpString.ToString(this.Settings[aSettingKey]);
    }

    public string GetStringForInternalSystemError(string aCode) {
      return string.Format(ResManager.GetString("ShowInternalSystemErrorMsg"), aCode);
    }

    public void BeginLogClientEvents() {
      this.AppLogger.BeginLogClientEvents();
    }

    public void EndLogClientEvents() {
      this.AppLogger.EndLogClientEvents(this);
    }
  }
}
