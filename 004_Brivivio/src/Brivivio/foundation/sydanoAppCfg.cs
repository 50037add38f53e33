/*
 * Holds the whole application's configuration and paths in one static class, and sends its logging
 * to a single shared logger. A public start method for a console, WCF or web app sets the
 * kind-of-app flag and the settings file name, then calls startUp. startUp sets the executable
 * path, derives every directory for that kind of app, and loads settings. loadSettings reads the
 * settings into the flags and values that other code reads, and it runs again when the watched
 * file changes. Later callers register type resolvers, config-change listeners and shutdown
 * listeners, and the logging wrappers forward to appLogger.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using System.Linq;

namespace Brivivio.foundation {
    /// <summary>
    /// All state is static and shared by every caller in the process. The start methods set it
    /// once, guarded by isStarted, and each loadSettings call overwrites the settings-derived
    /// fields in place.
    /// </summary>
    public static class sydanoAppCfg {
        /// <summary>
        /// Starts empty, is set from the start method's id argument, and is then replaced by
        /// AppData/Id from appInfo.config when that file exists.
        /// </summary>
        public static string id = String.Empty;
        public static string appName;
        public static string exeName;
        public static string appDesc;
        /// <summary>
        /// Filled by loadAppNominalInfo from pathConfig + "appInfo.config". It stays empty when
        /// that file is missing.
        /// </summary>
        public static readonly TbaxSettings appNominalInfo = new TbaxSettings();

        public static string fullEXEFileName;
        /// <summary>
        /// Main settings store. loadSettings reloads it from disk and reads most of the fields
        /// below from it.
        /// </summary>
        public static TbaxSettings settings = new TbaxSettings();
        /// <summary>
        /// An alias of settings that many reads use. Whenever settings is replaced, s has to be
        /// reassigned too, as startUpForWCFService does, or the two would refer to different
        /// objects.
        /// </summary>
        public static TbaxSettings s = settings;
        /// <summary>
        /// Receives the optional "&lt;name&gt;.custom&lt;ext&gt;" file next to the main settings
        /// file. loadSettings loads it only when that file exists.
        /// </summary>
        public static TbaxSettings configFile = new TbaxSettings();
        public static SettingsConfig settingsStoreSpec;
        public static bool isWebApp;
        public static bool isConsoleApp;
        public static bool isWCFApp;

        /// <summary>
        /// An empty value makes loadSettings build exeName + ".cfg". The WCF and web start methods
        /// set it before startUp, and onSettingsChange matches file-event names against it.
        /// </summary>
        private static string settingsFileName = String.Empty;
        public static bool blobServerUseService = true;
        public static bool usePwdsOfSYDANO70Tables = false;
        public static bool showFilterRowInGrids = false;
        public static int fastCatalogDefaultWidth = 550;
        public static int fastCatalogDefaultHeight = 350;
        public static bool mostrarUserToolsEnTB = true;
        public static bool mostrarDesignToolbarIcons = true;
        public static bool showFilterBarOnStart = true;
        public static int autologoutTimeout = 3600000;
        public static bool forceNumOfRowsInGrids = false;
        public static int numOfRowsInGrids = 30;

        public static string version;
        public static string customer;
        public static IbaxSecManager secMan;
        public static bool isStarted;
        private static readonly TbaxLogger appLogger = new TbaxLogger();
        public static TiWorkingMode workingMode;
        public static bool isTestUnitMode;
        public static bool isHTML5App;
        public static bool isEngine2App;
        public static bool isEngine3App;
        public static string clientSideFw;

        /// <summary>
        /// Listeners that onSettingsChange notifies on every file event from the settings folder,
        /// whether or not that event reloaded the settings.
        /// </summary>
        private static readonly List<IObjThatNeedToMonitorCfgFileChanges> objsThatMonitorsCfgFileChanges = new List<IObjThatNeedToMonitorCfgFileChanges>();

        //Global paths.
        public static string pathRoot;
        public static string pathAppLocalInfo;
        /// <summary>
        /// Filled by whichever setPaths* method matches the kind of app. The console and simple-web
        /// setters point almost all of these at a single directory. pathDBCx holds two directories
        /// joined by a comma.
        /// </summary>
        public static string path, pathBin, pathScripts, pathScriptsOpt, pathAppData, pathAppCodeCustomLogic,
            pathConfig, pathConfigLocal, pathDesignData, pathE2Design, pathE2UIDesign, pathE2CustomTemplates, pathE2Images, pathE3Images, pathE2TemplatesExport, pathE2TemplatesXLLoads, pathE2OpWCustomDesign, pathE2TemplatesReps,
            pathE3Design, pathE3GUITmplOpW, pathE3GUITmplMain, pathE3GUITmplSQL, pathGUITemplates, pathCustomTemplates, pathTemplatesExport, pathTemplatesXLLoads, pathTemplatesReps, pathAuxFiles, pathOpWCustomDesign, pathCustomDesign,
            pathThemes, pathTools,
            pathSecurity, pathLogs, pathTemp, pathDebug, pathDebugOpWHTML, pathDBCx, pathBLOBsService, pathBLOBsCache, pathBLOBsCacheTmpThumbs, pathSettings, pathUserLocalData, pathUIDesign, pathUserSettings,
            pathScriptsVersCheck, pathSessionHistory, pathUploadedFiles, pathScriptsRef, pathCustomScripts,
            pathTempAccess, pathUserTemp, pathUIBuilderTemplates, pathE3GUITmplJson, pathSQLScripts, pathTestData;
        //Paths virtuales.
        public static string pathVRoot, pathVDomain, pathVScripts, pathVCustomScripts, pathVTmpAccess;
        /// <summary>
        /// Created only when startUp is asked to watch configuration changes, which only
        /// startUpForWebApp requests. It stays null for console and WCF starts.
        /// </summary>
        private static TbaxFileMonitor fileMonitorCfgLocal;

        //Config cfg.
        public static int sessionTimeoutInSec;

        //Email.
        public static string emailFrom;
        public static string emailSMTPServer;
        public static int emailPort;
        public static bool emailUseAuthentication;
        public static bool emailUseSSL;
        public static string emailUID;
        public static string emailPWD;
        public static string emailServiceQueuePath;
        public static string emailDevelopEMailTo;
        public static bool emailUseService;

        //BLOBs.
        public static IbaxBLOBAuxiliar BLOBAuxiliar;
        public static string blobServerURL;
        public static string blobServerAppID;

        /// <summary>
        /// Runs at the end of every loadSettings call, including the first one during startUp. Its
        /// int result is ignored.
        /// </summary>
        private static Func<int> onAppSettingsChange;
        private static Action<string> onSaveLogMsgs;
        /// <summary>
        /// True while the watcher started by startSettingsFileMonitor is running. loadSettings
        /// reads it to decide whether to pause the watcher and restart it afterwards.
        /// </summary>
        private static bool fileMonitorCfgOn;

        //SecurityCfg.
        public static int pwdMinPwdLength;
        public static int pwdNoOfDaysPwdIsValid;
        /// <summary>
        /// The initial 6 only holds until loadSecSettings runs. That method's fallback for a
        /// missing key is 10.
        /// </summary>
        public static int pwdNumOfHistoryPwdsCantRepeat = 6;
        public static int pwdDaysBeforeDisableUnusedAccount;
        public static bool pwdRequestStrongPwd = true;
        public static bool showMyDataMenu;
        public static bool noSecurity;
        public static int heartBeatInSecs;
        public static int csMonitor;
        public static string customSettingsPath;

        public static int defaultIdRole4AutoRegister;

        //LogCfg.
        public static bool logSuspendLog2File;
        public static bool logSaveReqsInFile;
        public static bool logLogPerformance;
        public static bool logLogReqs;
        public static bool logLogOpsRequest;
        public static bool logLogWarnings;
        public static bool logLogSysInfo;
        public static bool logLogClassInfo;
        public static bool logLogClassEvsInfo;
        public static bool logLogErrors;
        public static bool logLogEmailMsgs;
        public static bool logLogEvents;
        public static bool logLogDataRequest;
        public static bool logLogCPUAndMemUse;
        public static bool logLogMethodsCall;
        public static int logBufferSize;
        public static int logNumOfSQLLogInsertsBeforeApply;
        public static int logNumOfSecsBeforeApplySQLLogsInserts;
        public static bool useResStringsCache = true;

        /// <summary>
        /// Objects whose public method named appIsEndingNow is invoked by doDestroy. Registration
        /// adds without checking for duplicates, so an object registered twice is notified twice.
        /// </summary>
        private static readonly List<object> objsThatNeedAppEndsNotification = new List<object>(2);

        /// <summary>
        /// Stays null unless doConfigLogSettings finds LogCPUUse on. logCPU depends on that same
        /// flag before it touches this object.
        /// </summary>
        public static CPUUsage cpu;

        public static bool forceToRefreshSecInfo;

        public static string relationalComboFilterOp;

        public static bool isSmallScreen;

        public static string pathClsAuxManualPags;

        public static bool forceUserWkPDF;

        // NUEVO. Usuario SUPER USUARIO.
        public static string secSuperUser;
        public static string secSuperUserDomain;
        public static string secSuperUserPwd;
        // FIN NUEVO.

        public static bool test_SuspendSecurityLoad;

        /// <summary>
        /// The order of steps matters. setEXEFullFileName sets path, exeName and pathVRoot, which
        /// setPaths needs. setPaths sets pathTemp and pathSettings, which the directory check and
        /// loadSettings need. The cipher receives its log callbacks before its first call. The
        /// kind-of-app flag and settingsFileName must already be set by the public caller.
        /// </summary>
        private static void startUp(string aIdApp, string aAppName, string aExeFullName, string aVRootURL, SettingsConfig aSettingsStoreSpec,
            bool aMonitorConfigChanges = true, Func<int> aOnSettingsChange = null, Action<string> aOnSaveLogMsgs = null) {
            // A second start of any kind returns here without changes, so the first caller fixes
            // the app kind, the paths and the settings file.
            if (isStarted) return;
            id = aIdApp;
            appName = aAppName;
            // With a null virtual root, pathVRoot becomes empty and pathVDomain is not assigned.
            setEXEFullFileName(aExeFullName, aVRootURL);
            setPaths();
            setSettingsStoreSpec(aSettingsStoreSpec);
            // pathTemp comes from sydanoAppCfgAux.getPathTemp inside setPaths, so this must follow
            // setPaths.
            sydanoOSFiles.assureDirExists(pathTemp);
            setOnSettingsChange(aOnSettingsChange);
            onSaveLogMsgs = aOnSaveLogMsgs;
            // These four delegates let sydanoCipher log and flush through this class.
            // logInfoInternal and logErrorInternal take a single string, which is the shape those
            // callbacks need.
            sydanoCipher.setLogMethods(logInfoInternal, logErrorInternal, getKindOfApp, flusLog);
            // A single cipherStr call with a throwaway input, handed to sydanoParallel.runTask so
            // the start sequence does not wait for its result.
            sydanoParallel.runTask(() => { sydanoCipher.cipherStr("dummy"); });
            // This is where the app kind is known and the working mode, the log settings, the
            // security values and the app info are first read.
            loadSettings();
            // WCF start-ups also pass through here. sessionTimeoutInSec is logged only for web
            // apps, after loadSecSettings has set it.
            if (isWebApp) {
                logSysInfo(sydanoDefaults.logAppWebStarting);
                logSysInfo($"Session timeout in seconds: {sessionTimeoutInSec}");
            } else if (isConsoleApp) {
                logSysInfo(sydanoDefaults.logAppConStarting);
            } else if (isWCFApp) {
                logSysInfo(sydanoDefaults.logAppWcfStarting);
            }
            // The watcher is set up inside a runTask call, so isStarted and the "started OK" log
            // line can come before the watcher exists. Nothing is set up when
            // aMonitorConfigChanges is false.
            sydanoParallel.runTask(() => {
                // The watcher covers every file under pathSettings. startSettingsFileMonitor then
                // sets fileMonitorCfgOn, and from then on loadSettings pauses the watcher around
                // each reload.
                if (aMonitorConfigChanges) {
                    fileMonitorCfgLocal = new TbaxFileMonitor(pathSettings);
                    fileMonitorCfgLocal.configure("*.*", true, null, null, null, onSettingsChange);
                    fileMonitorCfgLocal.startMonitor();
                    startSettingsFileMonitor();
                }
            });
            // Set only after the whole sequence, so a start method called again after this point
            // returns at its own guard.
            isStarted = true;
            logSysInfo(sydanoDefaults.logAppCfgStartedOK);
        }

        /// <summary>
        /// Also called from the StaticDestructor finalizer below. The work is handed to
        /// sydanoParallel.runTask: the end message is logged and flushed, the temp directory is
        /// removed, then every registered object is notified.
        /// </summary>
        public static void doDestroy() {
            sydanoParallel.runTask(() => {
                appLogger.logInfoAndFlush(sydanoDefaults.logAppEndsMsg);
                sydanoOSFiles.fastDeleteDir(pathTemp);
                // Capacidad de invocar un método de finalización en objetos que están cargados cuando 
                // acaba la aplicación.
                foreach (object obj in objsThatNeedAppEndsNotification) {
                    // GetMethod finds only a public method with this name. An object without one
                    // is skipped. If the name is overloaded, GetMethod throws
                    // AmbiguousMatchException.
                    MethodInfo info = obj.GetType().GetMethod("appIsEndingNow");
                    // Invoke is given null arguments, so the method found must take no parameters.
                    if (info != null) info.Invoke(obj, null);
                }
            });
        }

        // Monitor file change.
        private static void startSettingsFileMonitor() {
            // Assumes fileMonitorCfgLocal was created. loadSettings only reaches this through the
            // flag, which is only set after startUp has created the watcher.
            fileMonitorCfgLocal.startMonitor();
            fileMonitorCfgOn = true;
        }

        /// <summary>
        /// Clearing the flag here is what tells loadSettings, through its saved copy, whether to
        /// restart the watcher afterwards.
        /// </summary>
        private static void stopSettingsFileMonitor() {
            fileMonitorCfgLocal.stopMonitor();
            fileMonitorCfgOn = false;
        }

        /// <summary>
        /// Uses the directory of the given path, or else of the calling assembly's file, as the
        /// base for every path. Monitoring is off, the settings file defaults to "&lt;exe
        /// name&gt;.cfg", and the app id is a new GUID on each start.
        /// </summary>
        public static void startUpForConsoleApp(string aAppEXEPath = null, string aAppDescription = null) {
            if (isStarted) return;
            if (aAppDescription != null) appDesc = aAppDescription;
            isConsoleApp = true;
            // Any non-empty argument replaces the location of the assembly that called this
            // method.
            string pathJustForTests = aAppEXEPath;
            if (String.IsNullOrEmpty(pathJustForTests))
                pathJustForTests = Assembly.GetCallingAssembly().Location;
            // appName is the file name without extension: a path ending in "tool.exe" gives
            // "tool". The null virtual root leaves pathVRoot empty.
            startUp(Guid.NewGuid().ToString(), Path.GetFileNameWithoutExtension(pathJustForTests), pathJustForTests, null, SettingsConfig.InBin, false);
        }

        /// <summary>
        /// The given settings object replaces settings before startUp, and loadSettings then loads
        /// settings.config into that same object. Monitoring is off.
        /// </summary>
        public static void startUpForWCFService(string aId, TbaxSettings aSettings, bool aReqIsLocal, string aExePath, string aAppPath) {
            if (isStarted) return;
            isWCFApp = true;
            appName = aId;
            // checkApplicationWorkingMode sets Production for every non-web app, so this value is
            // replaced when startUp calls loadSettings.
            workingMode = aReqIsLocal ? TiWorkingMode.Develop : TiWorkingMode.Production;
            settings = aSettings; s = settings;
            // Must be assigned before startUp. setPathsForWCFApp derives pathAppData,
            // pathConfigLocal, the logs and the caches from it.
            pathAppLocalInfo = aAppPath;
            settingsFileName = "settings.config";
            // aId serves as both id and appName, and aExePath goes through setEXEFullFileName
            // before setPathsForWCFApp treats it as a directory.
            startUp(aId, aId, aExePath, null, SettingsConfig.InBin, false);
        }

        /// <summary>
        /// The only start method that turns on config-file watching. isWebApp is set before the
        /// isStarted check inside startUp, so a repeated call after a non-web start still flips
        /// this flag.
        /// </summary>
        public static void startUpForWebApp(string aIdApp, string aAppName, string aExeFullName, string aVRootURL, Func<int> aOnSettingsChange = null, Action<string> aOnSaveLogMsgs = null) {
            isWebApp = true;
            // customSettingsPath must be set before this call. It chooses the file name here, and
            // in setPathsForWebApp it moves pathSettings from cfgLocal to App_Data. For example,
            // "my.config" is read from pathAppData + "my.config".
            if (string.IsNullOrEmpty(customSettingsPath)) {
                settingsFileName = "settings.config";
            } else {
                settingsFileName = customSettingsPath;
            }

            // Web apps pass the virtual root URL through, which gives pathVRoot and pathVDomain,
            // and forward both callbacks.
            startUp(aIdApp, aAppName, aExeFullName, aVRootURL, SettingsConfig.WebAppsSettings, true, aOnSettingsChange, aOnSaveLogMsgs);
        }

        public static void setBLOBManager(IbaxBLOBAuxiliar aBLOBAuxiliar) {
            BLOBAuxiliar = aBLOBAuxiliar;
        }

        /// <summary>
        /// Picks the layout from the kind-of-app flags. Each flag is set by the matching start
        /// method before startUp, and none is assigned if no flag is set.
        /// </summary>
        private static void setPaths() {
            if (isWebApp) {
                setPathsForWebApp();
            } else if (isConsoleApp) {
                setPathsForConsoleApp();
            } else if (isWCFApp) {
                setPathsForWCFApp();
            }
        }

        /// <summary>
        /// Builds the web layout from path, the executable's directory. Root-level folders hang off
        /// pathRoot, per-machine data off pathAppLocalInfo (appInfo), and design data off App_Data.
        /// The virtual script URLs come from pathVRoot.
        /// </summary>
        private static void setPathsForWebApp() {
            //Paths raíz.
            string pathAppAux = Directory.GetParent(Path.GetDirectoryName(path)).FullName;
            // When path ends with a separator, GetDirectoryName only drops that separator and
            // GetParent moves up one level. For example, a path of D:\site\web\ gives a pathRoot
            // of D:\site\.
            pathRoot = pathAppAux + Path.DirectorySeparatorChar; 
            pathClsAuxManualPags = pathRoot + @"logic\classes\z_ClsAux\mPages\";
            pathAppLocalInfo = pathRoot + @"appInfo\";
            //Directorio de binarios.
            pathBin = path + @"bin\";
            //Directorio de tests.
            pathTestData = pathRoot + @"test\data\";
            //Directorio de scripts.
            pathScripts = path + sydanoDefaults.dirScriptsDir;
            pathScriptsOpt = path + sydanoDefaults.dirScriptsProd;
            //Directorio de datos de aplicación.
            pathAppData = path + @"App_Data\";
            //Directorio de scripts SQL.
            pathSQLScripts = pathRoot + @"logic\classes\z_SQLScripts\";
            //Directorio custom para el código de las páginas.
            pathAppCodeCustomLogic = path + @"App_Code\customLogic\";
            //URL propiamente dicha para los temas.
            pathThemes = path + @"themes\";
            //Directorios temporales.
            pathTempAccess = path + sydanoDefaults.fnTempAccess + @"\";
            //Directorio de Diseño Customizado.
            pathCustomDesign = path + sydanoDefaults.dirCustDesign + @"\";
            // Custom scripts sit inside the custom-design folder, which pathVCustomScripts mirrors
            // with the same two names in URL form.
            pathCustomScripts = pathCustomDesign + sydanoDefaults.fnCustomScripts + @"\";
            //Otros directorios.
            pathDesignData = pathAppData + sydanoDefaults.dirDesignData + @"\";
            // Machine-local config lives under appInfo\cfgLocal, outside the web folder. It is
            // also the default pathSettings and the base for the two database-connection folders.
            pathConfigLocal = pathAppLocalInfo + @"cfgLocal\";
            pathGUITemplates = pathAppData + @"uiTemplates\";
            pathTools = pathAppData + @"tools\";
            //Directorios E2.
            pathE2Design = pathAppData + "design" + @"\";
            pathE2UIDesign = pathE2Design + "uiDesign" + @"\";
            pathE2CustomTemplates = pathE2Design + "templates" + @"\";
            pathE2Images = pathE2Design + "imgs" + @"\";
            pathE2TemplatesExport = pathE2CustomTemplates + sydanoDefaults.dirTemplatesExport + @"\";
            pathE2TemplatesXLLoads = pathE2CustomTemplates + sydanoDefaults.dirTemplatesXLLoads + @"\";
            pathE2OpWCustomDesign = pathCustomDesign + sydanoDefaults.dirTemplatesOpWCustom + @"\";
            pathE2TemplatesReps = pathE2CustomTemplates + sydanoDefaults.dirTemplatesReps + @"\";
            //Directorios E3.
            pathE3Design = pathAppData + "pages" + @"\";
            pathE3GUITmplOpW = pathE3Design + "opw" + @"\";
            pathE3GUITmplMain = pathE3Design + "main" + @"\";
            pathE3GUITmplSQL = pathE3Design + "sqlTmpl" + @"\";
            pathE3GUITmplJson = pathE3Design + "jsonTmpl" + @"\";
            // The E3 images folder hangs off path, while the other E3 folders hang off
            // App_Data\pages.
            pathE3Images = path + "images" + @"\";
            //Más directorios de configuración.
            if (string.IsNullOrEmpty(customSettingsPath)) {
                // With a custom settings name, pathSettings switches to App_Data, so
                // startUpForWebApp reads that name from there and the watcher in startUp watches
                // App_Data.
                pathSettings = pathConfigLocal;
            } else {
                pathSettings = pathAppData;
            }
            // Two folders joined by a comma: the standard connections folder, then its custom
            // counterpart.
            pathDBCx = pathConfigLocal + @"dbConnections\," + pathConfigLocal + @"dbConnectionsCustom\";
            pathUserSettings = pathConfigLocal + @"userSettings\";
            //Directorios de trabajo temporal.
            pathBLOBsCache = pathAppLocalInfo + @"blobCache\";
            pathBLOBsCacheTmpThumbs = pathBLOBsCache + @"tmpThumbs\";
            pathUserTemp = pathAppLocalInfo + @"usrTmp\";
            pathUploadedFiles = pathUserTemp + @"upldFiles\";
            pathLogs = pathAppLocalInfo + @"logs\";
            pathSessionHistory = pathLogs + sydanoDefaults.dirSessionHistory + @"\";
            //Directorios con información compartida dinámica.
            pathConfig = pathDesignData + "cfg\\";
            pathDebug = pathAppLocalInfo + @"tmpDevFiles\dbug\";
            pathScriptsVersCheck = pathAppLocalInfo + @"tmpDevFiles\optmInf\";
            pathSecurity = pathDesignData + @"sec\";
            pathUIDesign = pathDesignData + @"uiDesign\";
            pathUIBuilderTemplates = pathDesignData + @"uiBuilders\";
            pathScriptsRef = pathDesignData + sydanoDefaults.dirScriptsRef + @"\";

            // The choice depends on the value isEngine2App holds when this runs. The Engine2
            // branch reuses the E2 folders built above.
            if (isEngine2App) {
                pathCustomTemplates = pathE2CustomTemplates;
                pathOpWCustomDesign = pathE2Design + sydanoDefaults.dirTemplatesOpWCustom + @"\";
            } else {
                pathCustomTemplates = pathDesignData + @"templates\";
                pathOpWCustomDesign = pathCustomDesign + sydanoDefaults.dirTemplatesOpWCustom + @"\";
            }

            pathTemplatesExport = pathCustomTemplates + sydanoDefaults.dirTemplatesExport + @"\";
            pathTemplatesXLLoads = pathCustomTemplates + sydanoDefaults.dirTemplatesXLLoads + @"\";
            pathTemplatesReps = pathCustomTemplates + sydanoDefaults.dirTemplatesReps + @"\";
            // pathDebug already ends with a separator, and this appends the opwHTML folder under
            // it.
            pathDebugOpWHTML = pathDebug + @"\opwHTML\";
            // This is the only folder this setter makes sure exists. startUp later makes sure of
            // pathTemp.
            sydanoIO.assureDirExistence(pathDebugOpWHTML);
            // Needs exeName, which setEXEFullFileName sets before setPaths runs.
            pathTemp = sydanoAppCfgAux.getPathTemp(exeName);
            pathAuxFiles = pathAppData + @"auxFiles\";
            //Directorios virtuales.
            pathVScripts = pathVRoot + "scripts/";
            pathVTmpAccess = pathVRoot + sydanoDefaults.fnTempAccess + "/";
            pathVCustomScripts = pathVRoot + sydanoDefaults.dirCustDesign + "/" + sydanoDefaults.fnCustomScripts + "/";
        }

        /// <summary>
        /// Points every folder at the executable's directory, so settings, logs, cache and design
        /// data all sit beside the executable. Only pathTemp and pathDBCx are computed differently.
        /// </summary>
        private static void setPathsForConsoleApp() {
            //Paths raíz.
            pathRoot = path;
            pathAppLocalInfo = path;
            //Directorio de binarios.
            pathBin = path;
            //Directorio de scripts.
            pathScripts = path;
            pathSQLScripts = path;
            //Directorio de datos de aplicación.
            pathAppData = path;
            //URL propiamente dicha para los temas.
            pathThemes = path;
            //Directorios temporales.
            pathTempAccess = path;
            //Directorio de Diseño Customizado.
            pathCustomDesign = path;
            pathCustomScripts = path;
            //Otros directorios.
            pathDesignData = path;
            pathConfigLocal = path;
            pathUploadedFiles = path;
            pathScriptsRef = path;
            //Directorios de trabajo temporal.
            pathUserTemp = path;
            pathGUITemplates = path;
            pathBLOBsCache = path;
            pathBLOBsCacheTmpThumbs = path;
            pathTools = path;
            //Más directorios de configuración.
            pathSettings = path;
            pathLogs = path;
            pathDBCx = path;
            pathSessionHistory = path;
            //Directorios con información compartida dinámica.
            pathConfig = path;
            pathDebug = path;
            pathSecurity = path;
            pathUIDesign = path;
            pathUserSettings = path;
            pathScriptsVersCheck = path;

            pathCustomTemplates = path;
            pathUIBuilderTemplates = path;
            pathAuxFiles = path;

            // Needs exeName, which setEXEFullFileName sets before setPaths runs.
            pathTemp = sydanoAppCfgAux.getPathTemp(exeName);

            // Replaces the plain path with a search result: a dbConnections folder beside the
            // executable, or one under the nearest ancestor appInfo. The result is empty when
            // neither is found.
            pathDBCx = calcPathDBCx4Console(pathDBCx);
        }

        /// <summary>
        /// Treats the given executable path as a folder. Binaries, scripts and themes hang off it,
        /// while data, settings, logs and caches hang off pathAppLocalInfo, which
        /// startUpForWCFService supplied.
        /// </summary>
        private static void setPathsForWCFApp() {
            //Paths raíz.
            pathRoot = path;
            // pathRoot keeps the directory that setEXEFullFileName derived, which is the parent of
            // aExePath. path is then reset to aExePath plus a separator. For example, D:\svc\app
            // gives path D:\svc\app\.
            path = fullEXEFileName + "\\";
            //Directorio de binarios.
            pathBin = path + @"bin\";
            //Directorio de tests.
            pathTestData = pathRoot + @"test\data\";
            //Directorio de scripts.
            pathScripts = path + sydanoDefaults.dirScriptsDir;
            // In the WCF layout pathAppData equals pathAppLocalInfo, so the design data, templates
            // and tools below all live under the app-local folder.
            pathScriptsOpt = path + sydanoDefaults.dirScriptsProd;
            //Directorio de datos de aplicación.
            pathAppData = pathAppLocalInfo;
            //Directorio de scripts SQL.
            pathSQLScripts = pathRoot + @"logic\classes\z_SQLScripts\";
            //Directorio custom para el código de las páginas.
            pathAppCodeCustomLogic = path + @"App_Code\customLogic\";
            //URL propiamente dicha para los temas.
            pathThemes = path + @"themes\";
            //Directorios temporales.
            pathTempAccess = path + sydanoDefaults.fnTempAccess + @"\";
            //Directorio de Diseño Customizado.
            pathCustomDesign = path + sydanoDefaults.dirCustDesign + @"\";
            // Mirrors the web layout, but relative to the reset path.
            pathCustomScripts = pathCustomDesign + sydanoDefaults.fnCustomScripts + @"\";
            //Otros directorios.
            pathDesignData = pathAppData + sydanoDefaults.dirDesignData + @"\";
            // There is no cfgLocal subfolder here, so the settings and the database-connection
            // folders sit directly in pathAppLocalInfo.
            pathConfigLocal = pathAppLocalInfo;
            pathGUITemplates = pathAppData + @"uiTemplates\";
            pathTools = pathAppData + @"tools\";
            //Más directorios de configuración.
            if (string.IsNullOrEmpty(customSettingsPath)) {
                // As in the web layout, a custom settings name moves pathSettings to pathAppData.
                // Here both values are the same folder.
                pathSettings = pathConfigLocal;
            } else {
                pathSettings = pathAppData;
            }
            // Two folders joined by a comma, in the same form as the web layout.
            pathDBCx = pathConfigLocal + @"dbConnections\," + pathConfigLocal + @"dbConnectionsCustom\";
            pathUserSettings = pathConfigLocal + @"userSettings\";
            //Directorios de trabajo temporal.
            pathBLOBsCache = pathAppLocalInfo + @"blobCache\";
            pathBLOBsCacheTmpThumbs = pathBLOBsCache + @"tmpThumbs\";
            pathUserTemp = pathAppLocalInfo + @"usrTmp\";
            pathUploadedFiles = pathUserTemp + @"upldFiles\";
            pathLogs = pathAppLocalInfo + @"logs\";
            pathSessionHistory = pathLogs + sydanoDefaults.dirSessionHistory + @"\";
            //Directorios con información compartida dinámica.
            pathConfig = pathDesignData + "cfg\\";
            pathDebug = pathAppLocalInfo + @"tmpDevFiles\dbug\";
            pathScriptsVersCheck = pathAppLocalInfo + @"tmpDevFiles\optmInf\";
            pathSecurity = pathDesignData + @"sec\";
            pathUIDesign = pathDesignData + @"uiDesign\";
            pathUIBuilderTemplates = pathDesignData + @"uiBuilders\";
            pathScriptsRef = pathDesignData + sydanoDefaults.dirScriptsRef + @"\";

            // This branch reads pathE2Design and pathE2CustomTemplates, which this method does not
            // assign, so they keep whatever values they already hold.
            if (isEngine2App) {
                pathCustomTemplates = pathE2CustomTemplates;
                pathOpWCustomDesign = pathE2Design + sydanoDefaults.dirTemplatesOpWCustom + @"\";
            } else {
                pathCustomTemplates = pathDesignData + @"templates\";
                pathOpWCustomDesign = pathCustomDesign + sydanoDefaults.dirTemplatesOpWCustom + @"\";
            }

            pathTemplatesExport = pathCustomTemplates + sydanoDefaults.dirTemplatesExport + @"\";
            pathTemplatesXLLoads = pathCustomTemplates + sydanoDefaults.dirTemplatesXLLoads + @"\";
            pathTemplatesReps = pathCustomTemplates + sydanoDefaults.dirTemplatesReps + @"\";
            // Unlike the web setter, this one does not create pathDebugOpWHTML.
            pathAuxFiles = pathAppData + @"auxFiles\";
            pathDebugOpWHTML = pathDebug + @"\opwHTML\";
            // Needs exeName, set by setEXEFullFileName from aExePath.
            pathTemp = sydanoAppCfgAux.getPathTemp(exeName);
        }

        /// <summary>
        /// Returns "&lt;dir&gt;,&lt;custom dir&gt;" for the database connections, or an empty
        /// string when none is found. The static pathDBCx is overwritten as a side effect.
        /// </summary>
        public static string calcPathDBCx4Console(string aPathDefault) {
            // The argument is expected to end with a separator, because "dbConnections" is
            // appended to it directly.
            pathDBCx = aPathDefault;
            // The first choice is a dbConnections folder directly inside the given folder. The
            // result then has no trailing separator, for example D:\a\bin\dbConnections.
            if (Directory.Exists(pathDBCx + "dbConnections")) {
                pathDBCx += "dbConnections";
            } else {
                // Walks up one folder per iteration, from the trimmed start, until a folder with
                // an appInfo child is found. For example, D:\a\b\bin stops at D:\a\b when
                // D:\a\b\appInfo exists.
                pathDBCx = pathDBCx.TrimEnd(new char[] { '\\' });
                while (!Directory.Exists(pathDBCx + "\\appInfo")) {
                    pathDBCx = System.IO.Path.GetDirectoryName(pathDBCx);
                    // At the drive root GetDirectoryName returns null, which ends the search. The
                    // concatenation below then yields only the relative tail
                    // \appInfo\cfgLocal\dbConnections\, which normally fails the check below.
                    if (pathDBCx == null) {
                        break;
                    }
                }
                // For example, D:\a\b becomes D:\a\b\appInfo\cfgLocal\dbConnections\.
                pathDBCx += @"\appInfo\cfgLocal\dbConnections\";
            }
            // When the folder is missing, a warning is logged and empty is returned, but the
            // static field keeps the path that was tested.
            if (!Directory.Exists(pathDBCx)) {
                logWarning("No se puede encontrar la ruta donde están las conexiones a la BD.");
                return string.Empty;
            } 

            // Replace changes every occurrence of "dbConnections" in the string, including any
            // inside parent folder names.
            string pathDBCx2 = pathDBCx.Replace("dbConnections", "dbConnectionsCustom");

            // The custom folder is added without checking that it exists. For example, the result
            // is D:\a\bin\dbConnections,D:\a\bin\dbConnectionsCustom.
            pathDBCx = pathDBCx + "," + pathDBCx2;
            return pathDBCx;
        }
        
        /// <summary>
        /// A public alternative to setPaths that callers use directly. It sets path and the roots
        /// itself, without setEXEFullFileName, and points almost every folder at aPathAppData.
        /// </summary>
        public static void setPathsForSimpleWebApp(string aPathRoot, string aPathAppData) {
            path = aPathRoot;
            pathRoot = aPathRoot;
            // pathAppLocalInfo and pathAppData both point at the data folder, so anything built
            // from either lands there.
            pathAppLocalInfo = aPathAppData;
            pathAppData = aPathAppData;

            //Cómputo de algunos paths relativos...
            string dirDataAbs = aPathAppData;
            

            //Directorios.
            pathBin = pathRoot + "\\bin\\";
            pathScripts = dirDataAbs;
            pathThemes = dirDataAbs;
            pathTempAccess = dirDataAbs;
            pathCustomDesign = dirDataAbs;
            pathCustomScripts = dirDataAbs;
            pathDesignData = dirDataAbs;
            pathConfigLocal = dirDataAbs;
            pathUploadedFiles = dirDataAbs;
            pathScriptsRef = dirDataAbs;
            //Directorios de trabajo temporal.
            pathUserTemp = dirDataAbs;
            pathGUITemplates = dirDataAbs;
            pathBLOBsCache = dirDataAbs;
            pathBLOBsCacheTmpThumbs = dirDataAbs;
            pathTools = dirDataAbs;
            //Más directorios de configuración.
            pathSettings = dirDataAbs;
            pathLogs = dirDataAbs;
            pathDBCx = dirDataAbs;
            pathSessionHistory = dirDataAbs;
            //Directorios con información compartida dinámica.
            pathConfig = dirDataAbs;
            pathDebug = dirDataAbs;
            pathSecurity = dirDataAbs;
            pathUIDesign = dirDataAbs;
            pathUserSettings = dirDataAbs;
            pathScriptsVersCheck = dirDataAbs;

            pathCustomTemplates = dirDataAbs;
            pathUIBuilderTemplates = dirDataAbs;
            pathAuxFiles = dirDataAbs;

            // Needs exeName, which this method does not set, so setEXEFullFileName or a start
            // method has to have run first.
            pathTemp = sydanoAppCfgAux.getPathTemp(exeName);
        }

        /// <summary>
        /// Public, so it can be called again later. It only resets path, exeName and the virtual
        /// root; none of the derived paths are rebuilt.
        /// </summary>
        public static void setEXEFullFileName(string aMainExeFullName, string aVRootURL = null) {
            fullEXEFileName = aMainExeFullName;
            // sydanoDQA.assurePath is applied to the directory part, and path is the base that
            // every setPaths* method builds on.
            path = sydanoDQA.assurePath(Path.GetDirectoryName(fullEXEFileName));
            exeName = Path.GetFileNameWithoutExtension(fullEXEFileName);

            //Path virtual.
            pathVRoot = aVRootURL != null ? sydanoURIInfo.getVRoot(aVRootURL) : string.Empty;
            // pathVDomain is assigned only when a virtual root was found. Otherwise it keeps its
            // previous value, which starts as null.
            if (pathVRoot.Length > 0) pathVDomain = sydanoURIInfo.getDomain(aVRootURL);
        }

        public static TbaxLogger getLogger() {
            return appLogger;
        }

        /// <summary>
        /// Receives every file event under pathSettings, but reloads settings only when the event's
        /// name contains settingsFileName. For example, "settings.custom.config" does not contain
        /// "settings.config", so editing the custom file alone does not trigger a reload.
        /// </summary>
        private static void onSettingsChange(object aSender, FileSystemEventArgs aE) {
            // IndexOf does a substring match, so the same name inside a subfolder's relative path
            // also matches.
            if (aE.Name.IndexOf(settingsFileName) > -1) {
                // The two-second pause happens on the thread that delivered the file event, before
                // the file is read again.
                Thread.Sleep(2000);
                loadSettings();
            }
            // Listeners are notified after any reload has finished, and also for files that did
            // not match.
            foreach (var obj in objsThatMonitorsCfgFileChanges) {
                obj.onSettingsChange(aE);
            }
        }

        /// <summary>
        /// Can be called at any time after startUp has set the paths. The working mode is decided
        /// first, because doConfigLogSettings reads it. Settings are read into the static fields,
        /// the app callback runs, and the watcher is restarted only if it was running when the call
        /// began.
        /// </summary>
        public static void loadSettings() {
            // The saved value decides the restart at the end, because stopSettingsFileMonitor
            // clears fileMonitorCfgOn.
            bool fileMonitorCfgOnLocal = fileMonitorCfgOn;
            // Pausing the watcher keeps file events from arriving while this method is reloading
            // settings.
            if (fileMonitorCfgOn) stopSettingsFileMonitor();

            // An empty name becomes "<exe name>.cfg". For example, the executable "tool" reads
            // "tool.cfg".
            if (settingsFileName.Length == 0) settingsFileName = exeName + ".cfg";
            string fName = pathSettings + settingsFileName;
            string ext = Path.GetExtension(fName);
            // The custom name inserts ".custom" before the extension. For example,
            // "settings.config" becomes "settings.custom.config", and "tool.cfg" becomes
            // "tool.custom.cfg", both in pathSettings.
            string defCxCustomFName = pathSettings + Path.ChangeExtension(settingsFileName, ".custom" + ext);
            // If the file is missing, the fallback is settings.config in pathConfigLocal. The
            // custom file name is still the one from pathSettings.
            if (!File.Exists(fName)) fName = pathConfigLocal + "settings.config";
            
            // The custom file goes into configFile, not into settings, so the values read below
            // come from the main file only.
            settings.loadFromFile(fName);
            // Cargo ficheros personalizados.
            if (File.Exists(defCxCustomFName)) configFile.loadFromFile(defCxCustomFName);

            // This runs before anything that reads workingMode, notably the log batching values in
            // doConfigLogSettings.
            checkApplicationWorkingMode();

            // Read after the paths were computed, so a change here does not alter the template
            // folders chosen in setPaths*.
            isEngine2App = settings.getBool("GUI", "isEngine2App", false);
            // E3.
            isEngine3App = settings.getBool("GUI_E3", "IsEngine3App", false);
            // The default filter operator comes from sydanoDefaults when the key is absent.
            relationalComboFilterOp = settings.s("GUI", "relationalComboFilterOp", sydanoDefaults.cCboDefaultFilterOpStartsWith);

            // E3.
            if (isEngine3App) isEngine2App = false;

            // This value is lower-cased on the next line, so the setting needs a default that is
            // not null.
            clientSideFw = settings.s(sydanoDefaults.settingsE2CSFw);

            // True only for Engine2 apps whose client framework is not "extjs34", compared in
            // lower case. Because Engine3 clears Engine2 just above, an Engine3 app is never HTML5
            // here.
            isHTML5App = isEngine2App && clientSideFw.ToLower() != "extjs34";
                                
            // The logger is configured before the log flags are read and before loadSecSettings,
            // so messages logged from here on use the reloaded settings.
            sydanoLoggerAux.configureLogger(appLogger, settings, onSaveLogMsgs, pathLogs);
            // Passes the alias s, which refers to the same object as settings unless one of them
            // was reassigned alone.
            doConfigLogSettings(s);
            // A missing UseCacheForStrings key keeps the cache on.
            useResStringsCache = s.getBool("GUI", "UseCacheForStrings", true);
            
            // Security Settings.
            loadSecSettings();

            //Algunas info nominal es cargada desde otros ficheros de configuración.
            loadAppNominalInfo();

            // Servicio de almacenamiento de Blobs.
            blobServerURL = s.getString(sydanoDefaults.settBLOBsConfigSection, sydanoDefaults.settBLOBsServerURL, string.Empty);
            // Makes sure the URL ends in the service file, comparing case-insensitively. For
            // example, "srv/blobs/" is trimmed to "srv/blobs" and becomes
            // "srv/blobs/blobMgrService.asmx". An empty setting becomes "/blobMgrService.asmx".
            if (!blobServerURL.ToLower().EndsWith("blobmgrservice.asmx")) {
                blobServerURL = blobServerURL.TrimEnd(new char[] { '/' });
                blobServerURL += "/blobMgrService.asmx";
            }
            // The application id sent to the blob server.
            blobServerAppID = s.getString(sydanoDefaults.settBLOBsConfigSection, sydanoDefaults.settBLOBsServerAppID, string.Empty);
            // Without a configured id, the app name converted by
            // sydanoString.getStrAsValidVarNamePascalCase is used. appName here may already have
            // been replaced by appInfo.config.
            if (string.IsNullOrEmpty(blobServerAppID)) {
                blobServerAppID = sydanoString.getStrAsValidVarNamePascalCase(appName);
            }
            // setTestUnitMode must run before this reload for the "_TEST" suffix to be added. Each
            // reload rebuilds the id from scratch, so the suffix does not pile up.
            if (isTestUnitMode) blobServerAppID += "_TEST";
            // A missing key keeps the service on.
            blobServerUseService = s.getBool(sydanoDefaults.settBLOBsConfigSection, sydanoDefaults.settBLOBsServerUseService, true);

            // SYDANO 7.0
            usePwdsOfSYDANO70Tables = s.getBool(sydanoDefaults.settSYDANO70Comp, sydanoDefaults.settSYDANO70CompUsePwdsOfSYDANO70Tables, false);

            //Settings relacionadas con las grids.
            showFilterRowInGrids = s.getBool(sydanoDefaults.settGUI, sydanoDefaults.settGUIShowFilterRowInGrids, false);
            // These two keep their current value as the default, so a key removed from the file
            // leaves the last value in place rather than going back to 550 and 350.
            fastCatalogDefaultWidth = s.getInt(sydanoDefaults.settGUI, sydanoDefaults.settGUIFastCatalogDefaultWidth, fastCatalogDefaultWidth);
            fastCatalogDefaultHeight = s.getInt(sydanoDefaults.settGUI, sydanoDefaults.settGUIFastCatalogDefaultHeight, fastCatalogDefaultHeight);

            // Mostrar iconos dependiendo de los permisos del USUARIO.
            mostrarUserToolsEnTB = s.getBool(sydanoDefaults.settGUI, sydanoDefaults.settGUIShowUserToolsInTBs, mostrarUserToolsEnTB);

            // Show design toolbar icons.
            mostrarDesignToolbarIcons = s.getBool(sydanoDefaults.settGUI, sydanoDefaults.settGUIShowDesignToolbarIcons, mostrarDesignToolbarIcons);

            // Show filter toolbar icons.
            showFilterBarOnStart = s.getBool(sydanoDefaults.settGUI, sydanoDefaults.settGUIShowFilterBarOnStart, showFilterBarOnStart);

            //Número de filas y ordenación que tendrán las grid por defecto.
            forceNumOfRowsInGrids = s.getBool(sydanoDefaults.settGUI, sydanoDefaults.settForceNumOfRowsInGrids, false);
            // Unlike the fields above, the row count falls back to a fixed 30, not to its current
            // value.
            numOfRowsInGrids = s.getInt(sydanoDefaults.settGUI, sydanoDefaults.settNumOfRowsInGrids, 30);
            // W_K_PDF.
            forceUserWkPDF = s.getBool(sydanoDefaults.settGUI, sydanoDefaults.settGUIForceWkPDF, false);

            // NUEVO. USUARIO SUPER USUARIO.
            secSuperUser = s.getString(sydanoDefaults.settSecurity, sydanoDefaults.settSuperUser, string.Empty);
            secSuperUserDomain = s.getString(sydanoDefaults.settSecurity, sydanoDefaults.settSuperUserDomain, string.Empty);
            secSuperUserPwd = s.getString(sydanoDefaults.settSecurity, sydanoDefaults.settSuperUserPwd, string.Empty);

            // Llamada a función invocada en Framework-logic (App_Code).
            if (onAppSettingsChange != null) {
                // Settings are fully updated before this call, so the callback sees the new
                // values.
                onAppSettingsChange();
            }

            // Restarts the watcher only when it was running on entry, which keeps the reload from
            // starting a watcher that was never set up.
            if (fileMonitorCfgOnLocal) startSettingsFileMonitor();
        }

        /// <summary>
        /// Public, so any settings object can be applied. The defaults turn on errors, events,
        /// class info and warnings, and turn off everything else. The buffer size defaults to 30.
        /// </summary>
        public static void doConfigLogSettings(TbaxSettings aSettings) {
            // Every flag here is overwritten on each call, so a key removed from the file goes
            // back to the default shown.
            logSuspendLog2File = aSettings.getBool("Log", "SuspendLog2File", false);
            logSaveReqsInFile = aSettings.getBool("Log", "SaveReqsInFile", false);
            logLogPerformance = aSettings.getBool("Log", "LogPerformance", false);
            logLogReqs = aSettings.getBool("Log", "LogReqs", false);
            logBufferSize = aSettings.getInt("Log", "BufferSize", 30);
            logLogSysInfo = aSettings.getBool("Log", "LogSysInfo", false);
            logLogErrors = aSettings.getBool("Log", "LogErrors", true);
            logLogEvents = aSettings.getBool("Log", "LogEvents", true);
            logLogDataRequest = aSettings.getBool("Log", "LogDataRequest", false);
            logLogClassInfo = aSettings.getBool("Log", "LogClassInfo", true);
            logLogClassEvsInfo = aSettings.getBool("Log", "LogClassEventsInfo", false);
            logLogEmailMsgs = aSettings.getBool("Log", "LogEmailMsgs", false);
            logLogOpsRequest = aSettings.getBool("Log", "LogOpsRequest", false);
            logLogWarnings = aSettings.getBool("Log", "LogWarnings", true);
            logLogCPUAndMemUse = aSettings.getBool("Log", "LogCPUUse", false);
            logLogMethodsCall = aSettings.getBool("Log", "LogMethodsCall", false);

            // Batching depends on the working mode, so that mode must already be set. Develop and
            // FrmDebug write each SQL log insert at once, with a five-second interval. Production
            // batches 30 inserts, with fifteen seconds.
            logNumOfSQLLogInsertsBeforeApply = isInDevOrFrmDebug() ? 1 : 30;
            logNumOfSecsBeforeApplySQLLogsInserts = isInDevOrFrmDebug() ? 5 : 15;

            // Each call with LogCPUUse on creates and runs a new CPUUsage object, then logs the
            // first reading through logCPU.
            if (logLogCPUAndMemUse) {
                cpu = new CPUUsage();
                cpu.run();
                logCPU();
            }
        }

        /// <summary>
        /// Reads the session, password and account rules from the security section. Its missing-key
        /// defaults are hard-coded here, except autologoutTimeout, which keeps its current value.
        /// </summary>
        private static void loadSecSettings() {
            // The minutes key is read only for the fallback below.
            int minutes = s.getInt(sydanoDefaults.settSecurity, sydanoDefaults.settSessionTimeoutInMin, -1);

            sessionTimeoutInSec = s.getInt(sydanoDefaults.settSecurity, sydanoDefaults.settSessionTimeoutInSec, -1);

            // A seconds value of zero or more wins. For example, with no seconds key and 20
            // minutes, the result is 1200. With neither key, it is 8000. A seconds value of 0
            // stays 0.
            if (sessionTimeoutInSec <= -1) { //Con la versión anterior de la conf sigue funcionando.
                if (minutes > -1) {
                    sessionTimeoutInSec = minutes * 60;
                } else {
                    sessionTimeoutInSec = 8000;
                }
            }

            // The current value is the default, so the field initializer applies only until a file
            // provides the key.
            autologoutTimeout = s.getInt(sydanoDefaults.settSecurity, sydanoDefaults.settAutologoutTimeout, autologoutTimeout);

            // This overrides the field's initial 6 with 10 when the key is missing.
            pwdNumOfHistoryPwdsCantRepeat = s.getInt(sydanoDefaults.settSecurity, sydanoDefaults.settSecNumPwdHistory, 10);
            pwdRequestStrongPwd = s.getBool(sydanoDefaults.settSecurity, sydanoDefaults.settSecStrongPwd, true);
            pwdMinPwdLength = s.getInt(sydanoDefaults.settSecurity, sydanoDefaults.settSecMinPwdLength, 8);
            pwdNoOfDaysPwdIsValid = s.getInt(sydanoDefaults.settSecurity, sydanoDefaults.settSecNoOfDaysPwdIsValid, 30);
            pwdDaysBeforeDisableUnusedAccount = s.getInt(sydanoDefaults.settSecurity, sydanoDefaults.settSecDaysBeforeDisableUnusedAccount, 30);
            showMyDataMenu = s.getBool(sydanoDefaults.settSecurity, sydanoDefaults.settSecShowMyData, true);
            noSecurity = s.getBool(sydanoDefaults.settSecurity, sydanoDefaults.settSecNoSecurity, false);
            heartBeatInSecs = s.getInt(sydanoDefaults.settSecurity, sydanoDefaults.settHeartBeatInSecs, 10);
            csMonitor = s.getInt(sydanoDefaults.settSecurity, sydanoDefaults.settCSMonitorInSecs, 10);

            // The default role id used for auto-registration is 2 when the key is absent.
            defaultIdRole4AutoRegister = s.getInt(sydanoDefaults.settSecurity, sydanoDefaults.settDefaultIdRole4AutoRegister, 2);

            forceToRefreshSecInfo = s.getBool(sydanoDefaults.settSecurity, sydanoDefaults.settDefaultForceToRefreshSecInfo, true);
        }

        /// <summary>
        /// The AppData values from appInfo.config overwrite id, appName, appDesc, version and
        /// customer, with each current value as the fallback. The mail settings are then read from
        /// the main settings in every case.
        /// </summary>
        private static void loadAppNominalInfo() {
            // pathConfig must already be set, so this depends on setPaths having run.
            string fName = pathConfig + "appInfo.config";
            // When the file is missing, those five fields keep the values from the start method.
            if (File.Exists(fName)) {
                appNominalInfo.loadFromFile(fName);
                id = appNominalInfo.s("AppData", "Id", id);
                appName = appNominalInfo.s("AppData", "Name", appName);
                appDesc = appNominalInfo.s("AppData", "Desc", appDesc);
                version = appNominalInfo.s("AppData", "Version", version);
                customer = appNominalInfo.s("AppData", "Customer", customer);
            }

            //Cargamos de la misma forma las cuestiones relacionadas con el correo.
            emailFrom = s.s(sydanoDefaults.settingsMailSection, sydanoDefaults.settingsMailFrom, string.Empty);
            // The server defaults to the loopback address and the port defaults to 25 when the
            // keys are absent.
            emailSMTPServer = s.s(sydanoDefaults.settingsMailSection, sydanoDefaults.settingsMailServer, "127.0.0.1");
            emailPort = s.getInt(sydanoDefaults.settingsMailSection, sydanoDefaults.settingsMailPort, 25);
            emailUseAuthentication = s.getBool(sydanoDefaults.settingsMailSection, sydanoDefaults.settingsMailUseAuthentication, false);
            emailUseSSL = s.getBool(sydanoDefaults.settingsMailSection, sydanoDefaults.settingsMailUseSSL, false);
            emailUID = s.s(sydanoDefaults.settingsMailSection, sydanoDefaults.settingsMailUID, string.Empty);
            emailPWD = s.s(sydanoDefaults.settingsMailSection, sydanoDefaults.settingsMailPWD, string.Empty);
            // The default queue folder is the service_MailQueue folder beside the executable's
            // directory, and sydanoDQA.assurePath is applied to the value that results.
            emailServiceQueuePath = sydanoDQA.assurePath(s.s(sydanoDefaults.settingsMailSection, sydanoDefaults.settingsMailServiceQueuePath, path + @"..\service_MailQueue\"));
            emailDevelopEMailTo = s.s(sydanoDefaults.settingsMailSection, sydanoDefaults.settingsMailDevEMail, string.Empty);
            emailUseService = s.getBool(sydanoDefaults.settingsMailSection, sydanoDefaults.settingsMailUseService, true);
        }

        /// <summary>
        /// Every console and WCF start ends in Production. For web apps, a recognised DEBUG/APPWM
        /// value wins. Otherwise a domain test runs, and if it finds nothing, the result is
        /// Production.
        /// </summary>
        private static void checkApplicationWorkingMode() {
            // This also replaces a mode set earlier by startUpForWCFService or setTestUnitMode
            // whenever loadSettings runs.
            if (!isWebApp) {
                workingMode = TiWorkingMode.Production;
                return;
            }

            //1) Si existe una clave AppWM en DEBUG nos servirá como valor prioritario para computar la
            //AppWorkingMode...
            string appWkMode = s.s("DEBUG", "APPWM", string.Empty).ToLower();
            // The value is lower-cased before matching. An empty value, or any value other than
            // the three below, falls through to the domain test.
            if (appWkMode.Length > 0) {
                // For example, "FrmDebug" in the file becomes "frmdebug" and selects FrmDebug.
                switch (appWkMode) {
                    case "production":
                        workingMode = TiWorkingMode.Production;
                        return;
                    case "develop":
                        workingMode = TiWorkingMode.Develop;
                        return;
                    case "frmdebug":
                        workingMode = TiWorkingMode.FrmDebug;
                        return;
                }
            }

            //2) Si no tiene el appWM en DEBUG hacemos prueba-error...Si tenemos la ruta a las DLL de forma relativa estamos
            //en modo "Develop"...
            if (pathVDomain.ToLower().IndexOf("localhost") > -1 || pathVDomain.ToLower().IndexOf("baxapps") > -1) {
                // pathScripts already ends in a separator, and the existence check is on its _fwk
                // subfolder.
                string pathLocalLib = pathScripts + @"\_fwk";
                // On a matching domain, the presence of that folder gives FrmDebug and its absence
                // gives Develop.
                if (Directory.Exists(pathLocalLib)) {
                    workingMode = TiWorkingMode.FrmDebug;
                } else {
                    workingMode = TiWorkingMode.Develop;
                }
                return;
            }
            // Any other domain gives Production.
            workingMode = TiWorkingMode.Production;
        }

        /// <summary>
        /// Has the single-string shape that sydanoCipher.setLogMethods needs, and records the
        /// message as system info.
        /// </summary>
        private static void logInfoInternal(string aLogMessage) {
            logSysInfo(aLogMessage);
        }

        public static void logClassInfo(string aLogMessage, params ILogContextProvider[] aCtxProvider) {
            appLogger.logClassInfo(aLogMessage, aCtxProvider);
        }

        public static void logClassEvsInfo(string aLogMessage, params ILogContextProvider[] aCtxProvider) {
            appLogger.logClassEvsInfo(aLogMessage, aCtxProvider);
        }

        public static void logInfo(string aLogMessage, params ILogContextProvider[] aCtxProvider) {
            appLogger.logInfo(aLogMessage, aCtxProvider);
        }

        public static void logSysInfo(string aLogMessage, params ILogContextProvider[] aCtxProvider) {
            appLogger.logSysInfo(aLogMessage, aCtxProvider);
        }

        public static void logDataRequest(string aLogMessage, params ILogContextProvider[] aCtxProvider) {
            appLogger.logDataRequest(aLogMessage, aCtxProvider);
        }

        public static void logDebug(string aLogMessage, params ILogContextProvider[] aCtxProvider) {
            appLogger.logDebugInfo(aLogMessage, aCtxProvider);
        }

        public static void logEmailInfo(string aLogMessage, params ILogContextProvider[] aCtxProvider) {
            appLogger.logEmailInfo(aLogMessage, aCtxProvider);
        }

        /// <summary>
        /// This is the only wrapper that checks a flag here. The others forward to appLogger
        /// whatever the log settings.
        /// </summary>
        public static void logPerformanceInfo(string aLogMessage, params ILogContextProvider[] aCtxProvider) {
            if (logLogPerformance)
                appLogger.logProfileInfo(aLogMessage, aCtxProvider);
        }

        /// <summary>
        /// The event id indexes sydanoDefaults.logEvents. The entry must be a string, or the cast
        /// throws.
        /// </summary>
        public static void logEvent(int aIdEvent, params ILogContextProvider[] aCtxProvider) {
            // The same id is passed on with the looked-up message, so the logger gets both.
            string evMsg = sydanoDefaults.logEvents[aIdEvent];
            appLogger.logEvent(aIdEvent, evMsg, aCtxProvider);
        }

        public static void logOper(string aLogMessage, params ILogContextProvider[] aCtxProvider) {
            appLogger.logOper(aLogMessage, aCtxProvider);
        }

        public static void logRequest(string aLogMessage, params ILogContextProvider[] aCtxProvider) {
            appLogger.logRequest(aLogMessage, aCtxProvider);
        }

        public static void logConsoleMsg(string aMsg, params ILogContextProvider[] aCtxProvider) {
            appLogger.logConsoleMsg(aMsg, aCtxProvider);
        }

        public static void logErrorInternal(string aMsg) {
            appLogger.logError(aMsg);
        }

        public static void logError(string aMsg, params ILogContextProvider[] aCtxProvider) {
            appLogger.logError(aMsg, aCtxProvider);
        }

        public static void logError(System.Exception aExc, string aMsg = null, params ILogContextProvider[] aCtxProvider) {
            appLogger.logError(aExc, aMsg, aCtxProvider);
        }

        public static void logWarning(string aLogMessage, params ILogContextProvider[] aCtxProvider) {
            appLogger.logWarning(aLogMessage, aCtxProvider);
        }


        /// <summary>
        /// Returns without logging when CPU logging is off, or when the reading is below 0.01 in
        /// absolute value. Otherwise it logs the reading as "CPU: &lt;value&gt;%" under the CPU
        /// event id.
        /// </summary>
        public static void logCPU(params ILogContextProvider[] aCtxProvider) {
            // The flag also makes sure cpu was created by doConfigLogSettings before it is read
            // below.
            if (!logLogCPUAndMemUse) return;
            if (Math.Abs(cpu.cpu) < 0.01) return;
            string cpuMsg = cpu.cpu + "%";
            appLogger.logEvent(sydanoDefaults.logIdEv_CPU, "CPU: " + cpuMsg, aCtxProvider);
        }

        public static void flusLog() {
            appLogger.flushLogs();
        }

        public static void flusLogNow() {
            appLogger.flushLogsNow();
        }

        /// <summary>
        /// WCF starts, like starts that have not happened yet, return an empty string because only
        /// the console and web flags are checked.
        /// </summary>
        public static string getKindOfApp() {
            if (isConsoleApp) return "console";
            if (isWebApp) return "webapp";
            return String.Empty;
        }


        /// <summary>
        /// Switches to Develop at once, but the next loadSettings recomputes the mode. For console
        /// starts, that turns it back to Production.
        /// </summary>
        public static void setTestUnitMode(bool aIsTestUnitMode) {
            isTestUnitMode = aIsTestUnitMode;
            workingMode = TiWorkingMode.Develop;
        }

        /// <summary>
        /// Listeners are kept for the life of the process and called for every settings-folder
        /// event. This method does not check for duplicates.
        /// </summary>
        public static void registerObjThatMonitorCfgFiles(IObjThatNeedToMonitorCfgFileChanges aObj) {
            objsThatMonitorsCfgFileChanges.Add(aObj);
        }

        /// <summary>
        /// Only stores the value; startUp sets it from each start method's choice.
        /// </summary>
        public static void setSettingsStoreSpec(SettingsConfig aSettingsStoreSpec) {
            settingsStoreSpec = aSettingsStoreSpec;
        }

        /// <summary>
        /// The callback runs at the end of every later loadSettings call. Passing null turns it
        /// off.
        /// </summary>
        public static void setOnSettingsChange(Func<int> aOnSettingsChange) {
            onAppSettingsChange = aOnSettingsChange;
        }

        //********** Funciones para algunos clientes específicos que serán de gran utilidad...**********.
        public static void saveFixedCulture(string aFixCult) {
            //Guardamos en el settings.config la culture fija que el usuario ha seleccionado.
            settings.setString("Globalization", "FixedLanguageSpec", aFixCult, true);
        }

        /// <summary>
        /// The stored value always has the "E2" prefix. For example, "Tabs" is saved as "E2Tabs".
        /// </summary>
        public static void saveMenuType(string aMenuStyle) {
            //Guardamos en el settings.config el estilo de menú que el usuario ha seleccionado.
            settings.setString("GUI", "MenuE2Style", "E2" + aMenuStyle, true);
        }

        /// <summary>
        /// Replaces the custom sprite sheet with the theme's copy when that copy exists, and does
        /// nothing otherwise. For example, the theme "gray" copies imgAll.gray.png over imgAll.png.
        /// </summary>
        public static void changeCSSSprites(string aThemeName) {
            string spritesName = pathThemes + @"\custom\imgAll.png";
            string themeSpritesName = string.Format(pathThemes + @"\custom\imgAll.{0}.png", aThemeName);
            // The overwrite flag allows an existing imgAll.png to be replaced.
            if (File.Exists(themeSpritesName)) File.Copy(themeSpritesName, spritesName, true);
        }

        public static string getPathToLogFile() {
            return appLogger.getFullLogFileName();
        }

        public static void waitUntilLogIsOver() {
            appLogger.waitUntilLogIsOver();
        }

        /// <summary>
        /// Resolvers that getType tries in the order they were registered.
        /// </summary>
        private static readonly List<GetTypeDelegate> getTypesMethods = new List<GetTypeDelegate>(8);

        /// <summary>
        /// Delegate equality compares the target and the method, so registering the same method on
        /// the same instance twice is ignored.
        /// </summary>
        public static void registerGetTypeMethod(GetTypeDelegate aGetTypeMethod) {
            // The check goes over the whole list on each registration.
            if (getTypesMethods.IndexOf(aGetTypeMethod) > -1) return;
            getTypesMethods.Add(aGetTypeMethod);
        }

        /// <summary>
        /// The first resolver that returns a type wins. With no resolvers, or when all return null,
        /// the result is null.
        /// </summary>
        public static Type getType(string aTypeName) {
            // Resolvers are called in the order they were registered, so an earlier one hides a
            // later one that knows the same name.
            foreach (GetTypeDelegate getTypeMethod in getTypesMethods) {
                Type res = getTypeMethod(aTypeName);
                if (res != null) return res;
            }
            return null;
        }

        /// <summary>
        /// Returns null when no resolver knows the name. Otherwise it creates an instance with the
        /// constructor that matches the given arguments.
        /// </summary>
        public static object getInstanceByString(string aType, params object[] aArgs) {
            Type inst = getType(aType);
            if (inst == null) return null;
            // If no public constructor fits aArgs, Activator.CreateInstance throws rather than
            // returning null.
            return Activator.CreateInstance(inst, aArgs);
        }

        /// <summary>
        /// Written only by si.
        /// </summary>
        private static string storedInfo;

        /// <summary>
        /// Replaces storedInfo with all the arguments joined in order. With no arguments, it holds
        /// an empty string.
        /// </summary>
        public static void si(params string[] aD) {
            // The reset is needed because the loop below appends.
            storedInfo = String.Empty;
            // The loop variable s hides the static settings alias inside this loop.
            foreach (string s in aD) storedInfo += s;
        }

        /// <summary>
        /// Reads the mode last set by a start method, loadSettings or setTestUnitMode.
        /// </summary>
        public static bool isProductionMode() {
            return workingMode == TiWorkingMode.Production;
        }

        /// <summary>
        /// Develop and FrmDebug both count, so this is true whenever the mode is not Production.
        /// </summary>
        public static bool isInDevOrFrmDebug() {
            return workingMode == TiWorkingMode.Develop || workingMode == TiWorkingMode.FrmDebug;
        }

        /// <summary>
        /// Has no effect in Production mode.
        /// </summary>
        public static void showLogFile() {
            if (!isProductionMode()) {
                appLogger.showLogFile();
            }
        }

        /// <summary>
        /// Returns an empty name in Production, so callers must handle an empty result.
        /// </summary>
        public static string getLogFileName() {
            return isProductionMode() ? String.Empty : appLogger.getFullLogFileName();
        }

        public static string getLogFileNameForSession(string aUID, string aLoginDateAsStr) {
            return appLogger.getFullLogFileNameForSession(aUID, aLoginDateAsStr);
        }

        /// <summary>
        /// Objects are kept in a list for the life of the process, and doDestroy notifies them in
        /// the order they were added.
        /// </summary>
        public static void registerObjThatNeedsAppEndsNotification(object aObj) {
            objsThatNeedAppEndsNotification.Add(aObj);
        }

        /// <summary>
        /// The static field keeps this object reachable, so its finalizer and the doDestroy call in
        /// it cannot run before the class's static state is released.
        /// </summary>
        private static readonly StaticDestructor sd = new StaticDestructor();
        /// <summary>
        /// A nested type whose only job is to run doDestroy from its finalizer.
        /// </summary>
        private class StaticDestructor {
            /// <summary>
            /// A finalizer runs on the finalizer thread, and doDestroy hands the actual cleanup on
            /// to sydanoParallel.runTask.
            /// </summary>
            ~StaticDestructor() {
                doDestroy();
            }
        }

        /// <summary>
        /// Returns an empty string in Production. Otherwise it lists the xtheme-*.css files under
        /// path\themes\extjs\css as comma-separated entries of the form ['file.css',
        /// 'description'], with a line break before and after.
        /// </summary>
        public static string getThemeList() {
            // Production mode ends here without touching the file system.
            if (!isInDevOrFrmDebug()) return String.Empty;
            // The local path hides the static field of the same name, so the field is reached
            // through the class name.
            string path = sydanoAppCfg.path + @"themes\extjs\css\";
            string prefix = "xtheme-";
            string fName = prefix + "*.css";
            // The leading line break means that with no files the result is two line breaks.
            StringBuilder res = new StringBuilder("\n");
            // The file list comes from sydanoOSFiles.getFiles with the "xtheme-*.css" pattern.
            string[] fNames = sydanoOSFiles.getFiles(path, fName);
            string sep = String.Empty;
            // Entries follow the order of the file array. The separator is empty for the first
            // entry and a comma after it.
            foreach (string fullName in fNames) {
                string shortName = Path.GetFileName(fullName);
                // The description is the file name without its extension and without "xtheme-",
                // then passed through sydanoString.separateCapitalizedWords.
                string descr = sydanoString.separateCapitalizedWords(Path.GetFileNameWithoutExtension(fullName).Replace(prefix, String.Empty));
                // Names go between single quotes as they stand. For example, two files give
                // ['a.css', 'A'],['b.css', 'B'].
                res.Append(String.Format("{0}['{1}', '{2}']", sep, shortName, descr));
                sep = ",";
            }
            // The closing line break pairs with the leading one that the builder started with.
            res.Append("\n");
            return res.ToString();
        }
    }
}
