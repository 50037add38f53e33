namespace Brivivio.Foundation
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Web;
    using System.Web.Caching;
    using System.Web.UI;
    using Brivivio.BusinessMetaObjects;
    using Brivivio.DAL;

    /// <summary>
    /// xpApp es la aplicacion: banderas, parametros, rutas y objetos comunes (pool de conexiones,
    /// cache, usuarios en linea).
    /// Las rutas fisicas terminan en '\' y las virtuales en '/'. Al arrancar, todas cuelgan de la
    /// carpeta del programa (consola); un programa de consola cambia las que necesite antes de usarlas
    /// y crea DBConnPool (new TxpDBConnPool()) despues de fijar PathDBConnections.
    /// StartupForWebApp las calcula desde el request y crea DBConnPool.
    /// Solo metodos estaticos
    /// </summary>
    public sealed class xpApp
    {
        private const string cSessionUserKey = "xpApp.TheUser";
        private const string cDefaultThemeName = "default";

        #region Flags and settings
        public static bool IsConsoleApp = true;
        public static bool IsWebApp = false;
        public static bool IsTesting = false;
        public static bool IsStarted = false;
        public static bool IsDebugVersion = false;
        public static bool CheckUsersInDB = false;
        public static bool IsWindowsAuthentication = false;
        public static bool NeedImpersonation = false;
        public static bool IsImpersonated = false;
        public static string SuperUserUID = "";
        public static string SuperUserPWD = "";
        public static string SuperUserDOMAIN = "";

        public static TiLoginOptions LoginOption = TiLoginOptions.NoAuthentication;
        public static TiDirToLoadCS DirToLoadClientScripts = TiDirToLoadCS.Local;
        public static TiMainMenuKind MainMenuKind = TiMainMenuKind.Horizontal;
        /// <summary>
        /// Minutes.
        /// </summary>
        public static int SessionTimeout = 20;
        public static int NoOfDaysPwdIsValid = 90;
        public static int NumberOfRowsNavCache = 1000;
        public static int PageSizeForOneLevelView = 20;
        public static int PageSizeForMaster = 10;
        public static int PageSizeForDetail = 10;
        public static string Version = typeof(xpApp).Assembly.GetName().Version.ToString();
        public static string AppTitle = "";

        public static string MailServer = "127.0.0.1";
        public static int MailServerPort = 25;
        public static string MailFrom = "";

        /// <summary>
        /// The TxpClass subclass that holds users' records (TxpUser.ModelInstance); null for none.
        /// </summary>
        public static Type UserModelClass = null;
        public static SearchForRegUserDelegate SearchForRegUser = null;
        #endregion

        #region Paths
        public static string PathSite, PathSiteVirtual, PathAppVirtual, PathBINVirtual;
        public static string PathAppConfig, PathAppConfigLocal, PathDBConnections, PathLogs;
        public static string PathSecurity, PathSecurityUsersFile;
        public static string PathUsersConfig, PathUsersConfigTemplates;
        public static string PathUsersAvatar, PathUsersAvatarVirtual;
        public static string PathGlobalizationStrings;
        public static string PathExtras, PathExtrasVirtual, PathReportsFiles;
        public static string PathTemporal, PathTemporalForWebAccess, PathTemporalForWebAccessVirtual;
        public static string PathThemes, PathThemesVirtual, PathClientScriptsVirtual;
        public static string PathBLOBs, PathBLOBsVirtual;
        public static string PathCustomDialogs, PathCustomDialogsVirtual, PathCustomDialogsTemplate;
        public static string PathSiteContent, PathSiteContentVirtual, PathHelpContent;
        /// <summary>
        /// Folder where BLOB copies are left for replication; "" for none.
        /// </summary>
        public static string PathReplicationService = "";
        #endregion

        #region Objects
        public static TxpDBConnPool DBConnPool;
        /// <summary>
        /// The ASP.NET cache; null out of a web application.
        /// </summary>
        public static Cache Cache;
        public static Page ThePage;
        /// <summary>
        /// TTypeWrapper(Id, Name, Type) of each report class, filled by the application.
        /// </summary>
        public static ArrayList ReportsNames = new ArrayList();
        /// <summary>
        /// TTypeWrapper(ClassID, Name, Type) of each TxpClass subclass, filled by the application's
        /// class inventory; GetInstanceOfClassID looks here.
        /// </summary>
        public static ArrayList ClassesNames = new ArrayList();
        /// <summary>
        /// Processes running now, by key (e.g. the table an XL loader fills).
        /// </summary>
        public static Hashtable ProcessLocked = Hashtable.Synchronized(new Hashtable());

        private static Hashtable CultureResultSets = new Hashtable();
        private static Hashtable UsersOnLine = new Hashtable();
        private static Hashtable OpWsPaths;
        private static readonly object syncRoot = new object();
        #endregion

        static xpApp()
        {
            SetPaths(AppDomain.CurrentDomain.BaseDirectory, "/");
        }

        private xpApp(){}

        /// <summary>
        /// Every folder of the application under one physical and one virtual root.
        /// </summary>
        private static void SetPaths(string aPathSite, string aPathSiteVirtual)
        {
            PathSite = aPathSite.TrimEnd('\\', '/') + @"\";
            PathSiteVirtual = aPathSiteVirtual.TrimEnd('/') + "/";
            PathAppVirtual = PathSiteVirtual;
            PathBINVirtual = PathSiteVirtual + "bin/";
            PathAppConfig = PathSite + @"config\";
            PathAppConfigLocal = PathSite + @"configLocal\";
            PathDBConnections = PathAppConfigLocal + @"DBConnections\";
            PathLogs = PathSite + @"logs\";
            PathSecurity = PathAppConfig + @"security\";
            PathSecurityUsersFile = PathSecurity + "Users.config";
            PathUsersConfig = PathSite + @"usersConfig\";
            PathUsersConfigTemplates = PathUsersConfig + @"templates\";
            PathUsersAvatar = PathSite + @"avatars\";
            PathUsersAvatarVirtual = PathSiteVirtual + "avatars/";
            PathGlobalizationStrings = PathSite + @"globalization\";
            PathExtras = PathSite + @"extras\";
            PathExtrasVirtual = PathSiteVirtual + "extras/";
            PathReportsFiles = PathSite + @"reports\";
            PathTemporal = PathSite + @"temp\";
            PathTemporalForWebAccess = PathSite + @"tempWeb\";
            PathTemporalForWebAccessVirtual = PathSiteVirtual + "tempWeb/";
            PathThemes = PathSite + @"themes\";
            PathThemesVirtual = PathSiteVirtual + "themes/";
            PathClientScriptsVirtual = PathSiteVirtual + "scripts/";
            PathBLOBs = PathSite + @"blobs\";
            PathBLOBsVirtual = PathSiteVirtual + "blobs/";
            PathCustomDialogs = PathSite + @"dialogs\";
            PathCustomDialogsVirtual = PathSiteVirtual + "dialogs/";
            PathCustomDialogsTemplate = PathAppConfig + @"dialogs\";
            PathSiteContent = PathSite + @"content\";
            PathSiteContentVirtual = PathSiteVirtual + "content/";
            PathHelpContent = PathSite + @"help\content\";
        }

        #region Start up
        /// <summary>
        /// Starts the web application from its main page: paths from the request (application's
        /// physical folder and virtual root), cache, session timeout and the connection pool.
        /// aVersion "" keeps the framework's version.
        /// </summary>
        public static void StartupForWebApp(Page aPage, string aVersion, string aAppName, TiLoginOptions aLoginOption,
            Type aUserClass, TiDirToLoadCS aDirToLoadClientScripts)
        {
            lock (syncRoot)
            {
                ThePage = aPage;
                IsWebApp = true;
                IsConsoleApp = false;
                AppTitle = aAppName;
                if (aVersion.Length > 0)
                    Version = aVersion;
                LoginOption = aLoginOption;
                UserModelClass = aUserClass;
                DirToLoadClientScripts = aDirToLoadClientScripts;
                Cache = HttpRuntime.Cache;
                if (aPage.Session != null)
                    SessionTimeout = aPage.Session.Timeout;
                SetPaths(aPage.Request.PhysicalApplicationPath, aPage.Request.ApplicationPath);
                DBConnPool = new TxpDBConnPool();
                IsStarted = true;
            }
        }
        #endregion

        #region Users
        /// <summary>
        /// The user of the page's session. A new session gets a new user: the authenticated name
        /// (its data from the users file when logins are checked), or a guest reached through a
        /// temporal access link ("parmk" in the request).
        /// </summary>
        public static TxpUser GetCurrentUser(Page aPage)
        {
            TxpUser user = aPage.Session[cSessionUserKey] as TxpUser;
            if (user == null)
            {
                bool authenticated = aPage.User != null && aPage.User.Identity.IsAuthenticated;
                user = new TxpUser(authenticated ? aPage.User.Identity.Name : "Guest", cDefaultThemeName);
                user.aPage = aPage;
                user.RemoteHost = aPage.Request.UserHostAddress;
                user.SetCulture(xpString.ToString(aPage.Request.Headers["Accept-Language"]));
                new TxpUserSession(user);
                string tempAccessID = xpString.ToString(aPage.Request["parmk"]);
                if (tempAccessID.Length > 0)
                    user.PrepareForTemporalAccess(tempAccessID);
                else if (authenticated && LoginOption != TiLoginOptions.NoAuthentication)
                    user.CheckUser();
                user.SetPaths(aPage);
                lock (syncRoot)
                    UsersOnLine[user.UID.ToLower()] = user;
                aPage.Session[cSessionUserKey] = user;
            }
            user.aPage = aPage;
            ThePage = aPage;
            user.Session.SetLastOperDate();
            return user;
        }

        public static string GetUsersOnLine()
        {
            lock (syncRoot)
            {
                string[] uids = new string[UsersOnLine.Count];
                UsersOnLine.Keys.CopyTo(uids, 0);
                return string.Join(", ", uids);
            }
        }

        public static bool IsUserOnLine(string aUID)
        {
            lock (syncRoot)
                return UsersOnLine.ContainsKey(aUID.ToLower());
        }

        public static void LogoutUser(TxpUser aUser)
        {
            lock (syncRoot)
                UsersOnLine.Remove(aUser.UID.ToLower());
            if (aUser.aPage != null && aUser.aPage.Session != null)
                aUser.aPage.Session.Remove(cSessionUserKey);
        }

        /// <summary>
        /// Appends a user line to the users file (id = highest id + 1, role 2, enabled) before
        /// its closing tag; the file is created when missing.
        /// </summary>
        public static void AddUserToSecurityFile(string aUID, string aFirstName, string aLastName, string aEMail, ref string aNewUserID)
        {
            lock (syncRoot)
            {
                ArrayList lines = new ArrayList();
                xpCollectionManager.LoadFromFile(lines, PathSecurityUsersFile);
                if (lines.Count == 0)
                {
                    lines.Add("<users>");
                    lines.Add("</users>");
                }
                int maxId = 0, closeIdx = lines.Count;
                for (int i = 0; i < lines.Count; i++)
                {
                    string line = xpString.ToString(lines[i]);
                    if (line.ToLower().IndexOf("uid='") > -1)
                    {
                        string[] atts = line.Split('\'');
                        int id;
                        if (atts.Length > 1 && int.TryParse(atts[1], out id) && id > maxId)
                            maxId = id;
                    }
                    else if (line.Trim().ToLower() == "</users>")
                        closeIdx = i;
                }
                aNewUserID = (maxId + 1).ToString();
                lines.Insert(closeIdx, "\t<user id='" + aNewUserID + "'\tuid='" + aUID + "'\tfirstname='" + aFirstName
                    + "'\tlastname='" + aLastName + "'\temail='" + aEMail + "'\tidrol='2' enabled='1'/>");
                xpCollectionManager.SaveToFile(null, lines, PathSecurityUsersFile);
            }
        }

        public static void RemoveUserFromSecurityFile(string aUID)
        {
            lock (syncRoot)
            {
                ArrayList lines = new ArrayList();
                xpCollectionManager.LoadFromFile(lines, PathSecurityUsersFile);
                string implC = "uid='" + aUID.ToLower() + "'";
                for (int i = lines.Count - 1; i >= 0; i--)
                {
                    if (xpString.ToString(lines[i]).ToLower().IndexOf(implC) > -1)
                        lines.RemoveAt(i);
                }
                xpCollectionManager.SaveToFile(null, lines, PathSecurityUsersFile);
            }
        }
        #endregion

        #region Resources, classes, connections
        /// <summary>
        /// The strings of the manager's culture, loaded once per culture.
        /// </summary>
        public static TxpResourceSet GetCultureResultSet(TxpResourceManager aResManager)
        {
            string key = aResManager.TheCultureInfoName;
            lock (syncRoot)
            {
                TxpResourceSet res = CultureResultSets[key] as TxpResourceSet;
                if (res == null)
                {
                    res = new TxpResourceSet(aResManager);
                    CultureResultSets[key] = res;
                }
                return res;
            }
        }

        /// <summary>
        /// A resource string when there is no user yet (default strings).
        /// </summary>
        public static string GetTempResString(string aStringName)
        {
            return new TxpResourceManager().GetString(aStringName);
        }

        /// <summary>
        /// A new instance, for aUser, of the class registered in ClassesNames under aClassID; null
        /// when none is.
        /// </summary>
        public static TxpClass GetInstanceOfClassID(TxpUser aUser, string aClassID)
        {
            foreach (TTypeWrapper item in ClassesNames)
            {
                if (item.Id == aClassID)
                    return Activator.CreateInstance(item.TheType, new object[] { aUser }) as TxpClass;
            }
            return null;
        }

        /// <summary>
        /// A new connection to the main database, for work apart from MainDBCx (e.g. another thread).
        /// </summary>
        public static TxpDBConnection GetMainDBConnection()
        {
            return DBConnPool.GetDBConnectionWithName(DBConnPool.MainDBCx.Name);
        }

        /// <summary>
        /// The operation wrapper's path, from the "Id=Path" lines of PathAppConfig\OpWs.config;
        /// null for an unknown wrapper.
        /// </summary>
        public static TOpWMetaData GetOpWMetaData(string aOpWId)
        {
            lock (syncRoot)
            {
                if (OpWsPaths == null)
                {
                    OpWsPaths = new Hashtable();
                    xpCollectionManager.LoadFromFile(OpWsPaths, PathAppConfig + "OpWs.config");
                }
                string path = OpWsPaths[aOpWId] as string;
                return path == null ? null : new TOpWMetaData(aOpWId, path.Trim());
            }
        }
        #endregion
    }
}
