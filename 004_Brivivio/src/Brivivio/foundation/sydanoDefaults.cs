/*
 * Holds the framework's fixed values and offers one method, getMIMETypeOfExt, that turns a file
 * extension into a MIME type. Most members are strings: file, directory and template names, format
 * strings with {n} placeholders, ~~ macro tokens, settings keys and user or log messages. Static
 * field initializers run in the order they appear, so a field built from another field must come
 * after it; const members are exempt. The static constructor then fills four lookup maps (MIME
 * types, application names, log event names and client-side type names) and sets three element
 * indexes. It runs once, before the first use of any static field or method; reading a const does
 * not trigger it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Security.Principal;
using System.Data.OleDb;

using System.Security.AccessControl;
using System.Security.Cryptography;

//BAXF_Framework
namespace Brivivio.foundation  //> ***********************************************************************************
{

    /// <summary>
    /// Every member is static, so an instance of this sealed class carries no state of its own.
    /// Values marked const are copied into each assembly that reads them when that assembly is
    /// compiled, so changing one means rebuilding those callers. Static readonly values are read at
    /// run time, and plain static fields can be reassigned by any code.
    /// </summary>
    public sealed class sydanoDefaults 
    {// -----------------------------------------------------------------------------------------------------

        /// <summary>
        /// ctxLevelChoose, ctxLevelOpW and ctxLevelOpWRole are const and can appear as case labels.
        /// ctxLevelGlobal is static readonly and cannot. ctxLevelGlobal and ctxLevelOpW both hold
        /// 0, so comparing a level against either gives the same answer.
        /// </summary>
        public const int ctxLevelChoose = -1;
        public static readonly int ctxLevelGlobal     = 0;
        public const int ctxLevelOpW         = 0;
        public const int ctxLevelOpWRole     = 2;

        /// <summary>
        /// These three have no initializer and are set to 0, 1 and 2 in the static constructor. A
        /// static readonly field may only be assigned there or in its own initializer. Because that
        /// constructor runs before the first read of any static field, callers never see ctxElAttrs
        /// or ctxElCmds at their default of 0.
        /// </summary>
        public static readonly int ctxElCC;
        public static readonly int ctxElAttrs;
        public static readonly int ctxElCmds;

        public static readonly string ctxLevelFoundKey  = "settingsLevelBehav";

        public static readonly string cfgFileNameUsed = "CfgFileNameUsed_internal";

        public static readonly string strConsole = "Console";

        /// <summary>
        /// The test identity is kept entirely as strings, including the numeric id and role.
        /// testIdUser "-999999" is a different value from directAccessIdUserDefault (int -9999)
        /// further down, so the two identities do not match each other.
        /// </summary>
        public static readonly string testIdUser    = "-999999";
        public static readonly string testUserName  = "-TEST";
        public static readonly string testUserUID   = "-TEST";
        public static readonly string testUserIdRole= "1";
        public static readonly string testIdOpWDefa = "TU";

        // Security constants ...
        public static readonly string secClassCanInsert = "1";
        /// <summary>
        /// Permission defaults are the strings "1" and "0", not booleans, so any check against them
        /// is a string comparison. All five class-level defaults hold "1".
        /// </summary>
        public static readonly string secClassCanEdit = "1";
        public static readonly string secClassCanDelete = "1";
        public static readonly string secClassCanExportToXL = "1";
        public static readonly string secClassCanBeInMetaQuery = "1";

        /// <summary>
        /// Attribute defaults use both flag values: visible and editable are "1", while required
        /// and hidden-in-meta-query are "0".
        /// </summary>
        public static readonly string secAttrVisible = "1";
        public static readonly string secAttrCanEdit = "1";
        public static readonly string secAttrRequired = "0";
        public static readonly string secAttrHiddenInMetaQuery = "0";

        public static readonly string secCmdCanExecCmd = "1";

        /// <summary>
        /// Ends in an underscore, so it works as the leading part of a longer key rather than as a
        /// complete value.
        /// </summary>
        public static readonly string secStrCanExecCmd = "CanExecCmd_";


        //  Template names .....................................................
        public static readonly string templateNameLogin          = "login";
        /// <summary>
        /// Only the two new-password templates carry a file extension (.txt and .htm). The others
        /// are bare names, and the dot in templateNameFastCatalog sits inside the name itself.
        /// </summary>
        public static readonly string templateNameGenericCC      = "genericCC";
        public static readonly string templateNameGenericOpW     = "genericOpW";
        public static readonly string templateNameGenericOpWContainer = "genericOpWCont";
        public static readonly string templateNamePortal         = "portal";
        public static readonly string templateNameNewPwdEmailSubject = "newPwdEmailSubject.txt";
        public static readonly string templateNameNewPwdEmailBody    = "newPwdEmailBody.htm";
        public static readonly string templateNameMainPageLayoutFileName = "appLayout";
        public static readonly string templateNameFastCatalog    = "fastCat.Style01";
        public static readonly string templateNameMainPage       = "mainPage";

        //  Instance Names .....................................................
        public static readonly string uibInstOpWBuilder          = "TuibOpW{0}";

        //  Namespaces .....................................................
        public static readonly string namespaceUIBuilders = "Brivivio.uiBuilders.";
        /// <summary>
        /// namespaceUIBuilders and namespaceSecManagers end with a dot, so appending a type name
        /// gives a full name; for example namespaceUIBuilders + "grid" yields
        /// "Brivivio.uiBuilders.grid". namespaceBRules has no trailing dot, so joining a name to it
        /// needs the dot added.
        /// </summary>
        public static readonly string namespaceSecManagers= "Brivivio.securityManagers.";
        public static readonly string namespaceBRules     = "App_Code.classes";

        // Debug strings ......................................................
        public static readonly string strDebugBRLoadedOriginSpecLoaded = "LOADED";
        public static readonly string strDebugBRLoadedOriginSpecStatic = "STATIC";

        public static readonly string strBRClassPrefix          = "TBR_";
        /// <summary>
        /// The two primary-key tags mirror each other: strPKTagForSQLs is the suffix form "_pk" and
        /// strPKTagForValues is the prefix form "pk_".
        /// </summary>
        public static readonly string strPKTagForSQLs           = "_pk";
        public static readonly string strPKTagForValues         = "pk_";
        /// <summary>
        /// Each tag template takes the URL as its only argument, {0}. For example,
        /// string.Format(strTagScript, "a.js") gives a script element whose src is "a.js". The \"
        /// escapes put literal double quotes into the markup.
        /// </summary>
        public static readonly string strTagScript              = "<script src=\"{0}\" type=\"text/javascript\"></script>";
        public static readonly string strTagLinkCSS             = "<link   href=\"{0}\" rel=\"stylesheet\" type=\"text/css\" />";
        public static readonly string strTagCSSURL              = "url({0})";
        /// <summary>
        /// The two image tags have no placeholder and fixed relative paths, so they are used
        /// exactly as written. They use single quotes, so they need no escaping.
        /// </summary>
        public static readonly string strTagBLOBTextValueImg    = "<img src='themes/custom/images/TextValue.jpg'/>";
        public static readonly string strTagBLOBValueImg        = "<img src='themes/custom/images/BLOBValue.png'/>";
        public static readonly string strCantFindMethodName     = "Can't find method with name: {0}";
        public static readonly string strInvalidFilterMacro     = "Invalid filter macro: {0}";
        public static readonly string strCategoryOfConstantStrings = "const";
        public static readonly string strInvalidTagInScriptsRefFile = "Invalid entry in script files ref: src or href missing.";
        /// <summary>
        /// strIdOpWNotInInventory and strIdClassNotInInventory take the id as {0}. The inventory
        /// file names in their text are typed in by value rather than built from fnOpWInventory and
        /// fnClassInventory, so renaming those files leaves these messages as they are.
        /// </summary>
        public static readonly string strIdOpWNotInInventory    = "IdOpW {0} not found in Inventory (opwInventory.config).";
        public static readonly string strUserGUISettingsNotFound = "User GUI Settings not found, even the defaults are missing.";
        public static readonly string strIdClassNotInInventory  = "IdClass {0} not found in Inventory (classInventory.config)";

        // Files and Directories...
        public static readonly string[] brDlls = { "FLibX5.00.Foundation.dll", "FLibX5.01.DAL.dll", "FLibX5.02.BMO.dll" };

        public static readonly string dirScriptsDir = "scripts";
        public static readonly string dirScriptsRef = "scriptsRef";
        public static readonly string dirScriptsProd = "scriptsOpt";
        public static readonly string dirScriptsOpwsAndCC = "opws";
        public static readonly string dirSessionHistory = "sessionHistory";
        /// <summary>
        /// dirReportsTemplates and dirTemplatesReps both hold "reps" but are separate fields, so
        /// changing one does not change the other.
        /// </summary>
        public static readonly string dirReportsTemplates = "reps";
        /// <summary>
        /// This is a verbatim string ending in a backslash, so a file name can be appended
        /// directly: dirToExtJSCSS + "a.css" gives extjs\css\a.css.
        /// </summary>
        public static readonly string dirToExtJSCSS = @"extjs\css\";
        public static readonly string dirCustDesign = "_";
        public static readonly string dirServiceLogQueue = "service_LogQueue";
        public static readonly string dirTemplatesExport = "export";
        public static readonly string dirTemplatesXLLoads = "xlLoads";
        public static readonly string dirTemplatesOpWCustom = "copw";

        public static readonly string dirBLOBsDocIconsDirName = "docIcons";
        public static readonly string dirDesignData = "designData";

        public static readonly string dirTemplatesReps = "reps";

        public static readonly string scriptCatPortal = "portal";

        public static readonly string macGetScriptsForCategory = "getscriptsforcategory";
        public static readonly string macFilterUser = "user";
        /// <summary>
        /// The two date filter macros are const and so can serve as switch case labels;
        /// macFilterUser is static readonly and cannot. All the macro names are lower case.
        /// </summary>
        public const string macFilterToday = "today";
        public const string macFilterYesterday = "yesterday";

        public static readonly string fnClassInventory      = "classInventory.config";
        public static readonly string fnRegisteredCC        = "regCCs.config";
        public static readonly string fnRegisteredCCCmds    = "ccCommands.config";
        public static readonly string fnOpWInventory        = "opwInventory.config";
        public static readonly string fnOpWInventoryV2      = "opwInventoryV2.config";
        public static readonly string fnLayout              = "clsLayout";
        public static readonly string fnClass               = "class";
        public static readonly string fnAttrs               = "attrs";
        public static readonly string fnCmds                = "cmds";
        public static readonly string fnOpWLayout           = "opwLayout";
        /// <summary>
        /// These script name patterns are filled by position. For example, Format(fnScriptCCDesign,
        /// 12, "grid", 3) gives "opw_12_cc_grid_role_3.js", and Format(fnScriptCCCustomScript, 12,
        /// "grid") gives "cs_opw_12_cc_grid.js".
        /// </summary>
        public static readonly string fnScriptCCCustomScript= "cs_opw_{0}_cc_{1}.js";
        public static readonly string fnScriptCCDesign      = "opw_{0}_cc_{1}_role_{2}.js";
        /// <summary>
        /// Takes two arguments, the OpW id and the role; Format(fnScriptOpWDesign, 12, 3) gives
        /// "opw_12_role_3.js".
        /// </summary>
        public static readonly string fnScriptOpWDesign     = "opw_{0}_role_{1}.js";
        /// <summary>
        /// These suffixes line up with keys in colMIMETypes. An extension such as "js_MP" or
        /// "css_C" lowercases to "js_mp" or "css_c", and the MIME map holds both, so
        /// getMIMETypeOfExt resolves them to the script or stylesheet type.
        /// </summary>
        public static readonly string fnMinifiedExtension   = "_M";
        public static readonly string fnMinified4ProdExtension = "_MP";
        public static readonly string fnCondensedScriptsExtension = "_C";
        public static readonly string fnSecurityRoles       = "roles.config";
        public static readonly string fnDefaultXLLoad       = "defaultXLLoad.config";
        public static readonly string fnXLLoadTemplate      = "template.config";
        public static readonly string fnCustomScripts       = "customScripts";
        public static readonly string fnTempAccess          = "z_tmp";        
        /// <summary>
        /// Appends "OpW" to its one argument; Format(fnOpWTemplate, "generic") gives "genericOpW".
        /// </summary>
        public static readonly string fnOpWTemplate         = "{0}OpW";
        public static readonly string fnReportsCommonDesignFiles = "commonDesign";
        public static readonly string fnReportsReportTemplatePrefix = "report";
        public static readonly string fnMailServiceSupervisorEMails = "mailServiceSupervisorEmails.config";        
        public static readonly string fnFormHTMLElementsTemplate    = "formHTMLElementsTemplate.htm";        

        // Style
        public static readonly string themeSpritesMarkerBegin = "/************* Sprites *****************/";
        /// <summary>
        /// Verbatim string, so the single backslash between folder and file name is kept as
        /// written.
        /// </summary>
        public static readonly string themeCustomStyleCSSFileName = @"custom\style.css";

        // MIME types relation for extension .........................
        private static readonly Dictionary<string, string> colMIMETypes = new Dictionary<string, string>();
        /// <summary>
        /// Unlike colMIMETypes, this map is public and has no helper that normalizes keys. The
        /// default string comparer is case-sensitive and the keys are lower case with no dot, so a
        /// lookup of "XLSX" or ".xlsx" finds nothing.
        /// </summary>
        public  static readonly Dictionary<string, string> appNamesByExt = new Dictionary<string, string>();

        /// <summary>
        /// The constructor fills this map from the logIdEv_* values as they stand when it runs.
        /// Reassigning one of those public ints later does not rekey the map.
        /// </summary>
        public static readonly Dictionary<int, string> logEvents = new Dictionary<int, string>();
        

        // LOG Messages ........................................
        public static readonly string logAppWebStarting            = "**************** App Web starting... ****************";
        public static readonly string logAppCfgStartedOK              = "AppCfg started OK.";
        public static readonly string logAppWebStartedOK              = "**************** App Web Started OK. ****************";
        public static readonly string logAppConStarting            = "**************** Console App starting... ****************";
        public static readonly string logAppConStartedOK              = "**************** Console App Started OK. ****************";
        public static readonly string logAppWcfStarting            = "**************** WCF App starting... ****************";
        public static readonly string logAppEndsMsg                = "***************       App Ends           ***************";

        /// <summary>
        /// The dashes are verbatim text; the "\r\n" is concatenated separately so that a real
        /// carriage return and line feed end the separator. The closing separator holds the same
        /// text.
        /// </summary>
        public static readonly string logMsgSeparatorIni           = @"-----------------------------------------------------------------------" + "\r\n";
        public static readonly string logMsgSeparatorEnd           = @"-----------------------------------------------------------------------" + "\r\n";


        public static readonly string logCreatingDBCxManager       = "Creating Cx Manager OK.";
        public static readonly string logSetPathUIDesign           = "UI Design path set to: {0}";
        public static readonly string logSecSettingsLoadedOK       = "Sec. Settings config OK.";
        public static readonly string logCipherKeysLoaded          = "Keys for cipher loaded OK.";
        public static readonly string logSecManLoaded              = "Sec Man using: TbaxSecMan{0}";

        public static readonly string logMenuLoadedOK              = "Loaded menu template OK.";

        public static readonly string logSessionFound              = "Session found: {0} ( {1} )";
        public static readonly string logWorkingOpW                = "Working OpW: {0} ( {1} )";
        public static readonly string logServingAppLayout          = "Serving App Layout.";
        public static readonly string logRequestOper               = "Requesting oper: {0}";
        /// <summary>
        /// The class and object event markers each take two arguments joined by a dot, for example
        /// Format(logEvStart, "Cls", "onSave") gives "** START Cls Ev. Cls.onSave.".
        /// </summary>
        public static readonly string logEvStart                   = "** START Cls Ev. {0}.{1}.";
        public static readonly string logEvEnds                    = "** ENDS  Cls Ev. {0}.{1}. OK.";
        public static readonly string logEvStartOpW                = "** START OpW Ev. {0}.{1}.";
        public static readonly string logEvEndsOpW                 = "** ENDS  OpW Ev. {0}.{1}. OK.";

        /// <summary>
        /// The command log lines take three arguments: the two dotted name parts and the command id
        /// in {2}.
        /// </summary>
        public static readonly string logExecCmdStart              = "** START Command {0}.{1} (Id={2})";
        public static readonly string logExecCmdEnds               = "** ENDS  Command {0}.{1} (Id={2}). OK.";

        public static readonly string logExecMethodFromCSStart     = "** START Method invoked from Client-Side {0}.{1} Params={2}";
        public static readonly string logExecMethodFromCSEnds      = "** ENDS  Method invoked from Client-Side {0}.{1} Params={2}. OK.";

        /// <summary>
        /// Uses {1} twice and has no {2}. Format(logPrepareBR, 5, 2) gives "5 BRs prepared. Lvl 2
        /// with 2 Asmbly.", and a third argument would not appear.
        /// </summary>
        public static readonly string logPrepareBR                 = "{0} BRs prepared. Lvl {1} with {1} Asmbly.";
        /// <summary>
        /// Needs five arguments, {0} through {4}: the class, start row, page size, sort fields and
        /// sort directions, in that order.
        /// </summary>
        public static readonly string logGetRecordsFromDBStarts    = "Starts {0}.getRecordsFromDB: Starts:{1} | PageSize:{2} | aSortFields: {3}| aSortDirections: {4}";
        public static readonly string logGetRecordsFromDBEnds      = "Ends {0}.getRecordsFromDB, total rows found: {1}";
        public static readonly string logValidatingReqAttrsStart   = "Validating req attrs starts.";
        public static readonly string logValidatingReqAttrsFail    = "Validating req attrs Fail: {0}";
        public static readonly string logValidatingReqAttrsEnds    = "Validating req attrs ends OK.";
        public static readonly string logSessionStarts             = "***** Session starts. Login ok. ***** ";
        public static readonly string logSessionEnds               = "***** Session ends. Logout ok. ***** ";
        public static readonly string logCreatingScriptRefDispatcherFilesStarts = "Crating ScriptRefDispatcher and optimize scripts and references STARTS.";
        public static readonly string logCreatingScriptRefDispatcherFilesEnds   = "Crating ScriptRefDispatcher and optimize scripts and references ENDS.";
        public static readonly string logStartingMinfyScripts      = "Minify Scripts STARTS in Background.";
        public static readonly string logMinfyScriptsEnds          = "Minify Scripts ENDS.";

        public static readonly string logSessionEndsCauseDuplicateLogin = "Session ends because duplicate login with UID: {0}";

        public static readonly string logFileName2Copy2Table       = ".2sql.log";
        public static readonly string logMetadataMsgSeparator      = "^:::";

        public static readonly string logFlushCommand4LogCustomMethod = "flush";
        public static readonly string LogFirstCall4LogCustomMethod = "1stcall";

        /// <summary>
        /// Takes three arguments; {1} and {2} are joined by a dot after the dash.
        /// </summary>
        public static readonly string logCmdExecuteNotGranted = "El usuario no tiene permiso para ejecutar el comando: {0} - {1}.{2}";

        // Sockets ....................................................
        public static readonly string socketsExitCommands           = "exit|quit|bye";
        public static readonly string socketsFileReceiveConfirmationMsgPrefix = "Rec: ";
        /// <summary>
        /// Built at type initialization from the prefix above, so the prefix must stay declared
        /// first. Format(socketsFileReceiveConfirmationMsg, 1024, "a.txt") gives "Rec: 1024 bytes,
        /// file: a.txt".
        /// </summary>
        public static readonly string socketsFileReceiveConfirmationMsg = socketsFileReceiveConfirmationMsgPrefix + "{0} bytes, file: {1}";
        public static readonly string socketsOtherSideOK            = "OK";

        
        // Server Side RunTime HTML Macros .............................................
        public static readonly string rtMacroLinkToCCDesigner       = "~~jsLinkToCCDesigner~~";
        /// <summary>
        /// Every runtime macro token is wrapped in double tildes on both sides. The client-side
        /// marks further down only open with them.
        /// </summary>
        public static readonly string rtMacroLanguage               = "~~Language~~";
        public static readonly string rtMacroGetCCDesignScriptRef   = "~~getCCDesignScriptRef~~";
        public static readonly string rtMacroNewSessionId           = "~~getNewSessionId~~";
        public static readonly string rtMacroBackgroundDesignElements   = "~~backgroundDesignElements~~";
        public static readonly string rtMacroAppWorkingMode         = "~~AppWorkingMode~~";
        public static readonly string rtMacroIdUser                 = "~~IdUser~~";
        public static readonly string rtMacroUID                    = "~~UID~~";
        public static readonly string rtMacroIdRole                 = "~~IdRole~~";
        public static readonly string rtMacroRole                   = "~~Role~~";
        public static readonly string rtMacroAppVersion             = "~~AppVersion~~";
        public static readonly string rtMacroAppName                = "~~AppName~~";
        public static readonly string rtMacroAutoLoginUID           = "~~AutoLoginUID~~";
        public static readonly string rtMacroAutoLoginPWD           = "~~AutoLoginPWD~~";
        public static readonly string rtMacroUsePWDBAX70            = "~~UsePwdSYDANO70~~";

        public static readonly string rtForceNumOfRowsInGrids       = "~~forceNumOfRowsInGrids~~";
        public static readonly string rtNumOfRowsInGrids            = "~~numOfRowsInGrids~~";
        public static readonly string rtShowFilterRowInGrids        = "~~showFilterRowInGrids~~";
        public static readonly string rtFastCatalogDefaultWidth = "~~fastCatalogDefaultWidth~~";
        public static readonly string rtFastCatalogDefaultHeight = "~~fastCatalogDefaultHeight~~";

        public static readonly string rtMostrarUserToolsEnTB        = "~~mostrarUserToolsEnTB~~";
        public static readonly string rtMostrarDesignToolbarIcons   = "~~mostrarDesignToolbarIcons~~";
        public static readonly string rtShowFilterBarOnStart        = "~~mostrarFilterBarOnStart~~";
        
        public static readonly string rtThemeList               = "~~ThemeList~~";
        public static readonly string rtAutologoutTimeout       = "~~AutologoutTimeout~~";
        /// <summary>
        /// This field holds the token text ~~MinPwdLength~~, the same word as the settings key
        /// settSecMinPwdLength, so any template has to use that spelling to match it.
        /// </summary>
        public static readonly string rtMacroMaxPwdLength       = "~~MinPwdLength~~";
        public static readonly string rtMacroUseStrongPwd       = "~~UseStrongPwd~~";

        public static readonly string rtMacroCCSupport          = "~~CCSupport~~";
        public static readonly string rtMacroContentSection1    = "~~ContenidoSection1~~";
        public static readonly string rtMacroContentSection2    = "~~ContenidoSection2~~";
        public static readonly string rtMacroIsHTML5App         = "~~IsHTML5App~~";

        public static readonly string rtMacroFwGUITheme         = "~~FwGUITheme~~";
        public static readonly string rtMacroFwGUI              = "~~FwGUI~~";
        
        
        /// <summary>
        /// These client-side marks start with "~~" but have no closing pair. errNoUIDFound2ResetPwd
        /// is built by prefixing strClientSideError2ShowMark to its own text.
        /// </summary>
        public static readonly string strClientSideError2ShowMark   = "~~err:";
        public static readonly string strClientSideDoRelogin        = "~~dorlgn";
        public static readonly string strClientSideDoLogout         = "~~dologoutoul";
        public static readonly string strClientSideLoading          = "Cargando...";
        public static readonly string strNoSecurityId = "~~nosec";

        public static readonly string strDuplicateLoginNotification= @"Se accesó con el mismo usuario desde otra terminal, ésta sesión queda deshabilitada.";

        // SQL Statements
        public static readonly string sql_zUser_Table = "Usuario";                //  Login credentials
        /// <summary>
        /// The two user table names differ: "Usuario" in sql_zUser_Table and "z_UserD" here. The
        /// select query below reads from Usuario.
        /// </summary>
        public static readonly string sql_zUserD_Table = "z_UserD";                //  Login credentials
        public static readonly string sqlSELECT_zUserD_SYDANO70 = @" SELECT TOP 1 UD.Pwd As d1, UD.UserID as d2, UD.IdSecurityRole, UD.IdUsuario " +
                                                               @" FROM Usuario AS UD " +
                                                               @" WHERE (UD.IdUsuario = @IdU) OR (UD.UserID = @UID)";
        /// <summary>
        /// Calls the stored procedure z_SaveUIDD with four named parameters, which the caller must
        /// bind.
        /// </summary>
        public static readonly string sqlUPDATE_zUserD = "EXEC z_SaveUIDD @IdUsuario, @d1, @d2, @d3";





        /// <summary>
        /// These three queries are concatenated at type initialization, so sql_zUser_Table must be
        /// declared above them. If it were moved below, it would still be null at that point and
        /// the text would read "... FROM  WHERE ...", because null concatenates as an empty string.
        /// </summary>
        public static readonly string sqlGetSelectedUsers                = "SELECT IdUsuario, eMail, UserId FROM " + sql_zUser_Table + " WHERE Seleccion = 1";
        public static readonly string sqlGetUser                = "SELECT IdUsuario, eMail, UserId FROM " + sql_zUser_Table + " WHERE IdUsuario = @IdUsuario";
        public static readonly string sqlGetUser2ResetPwd       = "SELECT IdUsuario, eMail, UserId FROM " + sql_zUser_Table + " WHERE UserId = @UID";


        //  Config Settings
        public static readonly string settingsLanguageDefault   = "Globalization,DefaultLang,es";
        /// <summary>
        /// Each settings spec packs three comma-separated parts: section, key and default value.
        /// "GUI,Theme,xtheme-blue.css", for example, holds section GUI, key Theme and value
        /// xtheme-blue.css. The GUI section matches the const guiCfgE3_GUISect.
        /// </summary>
        public static readonly string settingsThemeSpec         = "GUI,Theme,xtheme-blue.css";
        public static readonly string settingsE2ThemeSpec       = "GUI,E2ThemeRef,scripts/jqh5/jQWidgets/styles/jqx.orange.css";
        public static readonly string settingsE2ThemeName       = "GUI,E2ThemeName,orange";
        public static readonly string settingsE2CSFw            = "GUI,E2ClientSideFw,ExtJS34";
        public static readonly string settingsE2IsE2            = "GUI,isEngine2App,0";
        public static readonly string settingsE2PortalStyle     = "GUI,E2PortalStyle,01";
        public static readonly string settingsE2LoginStyle      = "GUI,E2LoginStyle,01";
        public static readonly string settingsE2AppMainPageStyle = "GUI,E2AppMainPageStyle,01";

        /// <summary>
        /// The E3 specs use the section name GUI_E3 rather than GUI.
        /// </summary>
        public static readonly string settingsE3ThemeSpec       = "GUI_E3,Theme,ui-darkness";
        public static readonly string settingsE3PortalStyle     = "GUI_E3,PortalStyle,01";
        public static readonly string settingsE3LoginStyle      = "GUI_E3,LoginStyle,01";
        public static readonly string settingsE3AppMainPageStyle = "GUI_E3,AppMainPageStyle,mpMenuWin10";


        /// <summary>
        /// The flag values are not spelled one way: this spec uses "true", while settingsE2IsE2 and
        /// settingsE2ValidateDuplicateSess use "0".
        /// </summary>
        public static readonly string settingsIsUniqueTheme     = "GUI,UniqueTheme,true";

        /// <summary>
        /// The third part is a {0} placeholder instead of a literal value.
        /// </summary>
        public static readonly string settingsLogServiceQueuePath= "Log,ServiceQueuePath,{0}";

        public static readonly string settingsE2ValidateDuplicateSess = "GUI,E2ValidateDuplicateSess,0";

        /// <summary>
        /// Unlike the packed specs above, these are plain names: one section name followed by bare
        /// key names.
        /// </summary>
        public static readonly string settingsMailSection       = "Mail";
        public static readonly string settingsMailFrom          = "From";
        public static readonly string settingsMailServer        = "SmtpServer";
        public static readonly string settingsMailPort          = "Port";
        public static readonly string settingsMailUseAuthentication = "UseAuthentication";
        public static readonly string settingsMailUseSSL        = "UseSSL";
        public static readonly string settingsMailUID           = "UID";
        public static readonly string settingsMailPWD           = "PWD_CF";
        public static readonly string settingsMailServiceQueuePath = "ServiceQueuePath";
        public static readonly string settingsMailUseService = "UseExternalService";
        public static readonly string settingsMailDevEMail = "DevelopEMailTo";

        public static readonly string settBLOBsConfigSection    = "BLOBsConfig";
        public static readonly string settBLOBsConfigParamCachePath    = "BLOBsCache";
        public static readonly string settBLOBsSYDANO70Path        = "BLOBsSYDANO70Path";
        public static readonly string settBLOBsServerURL        = "BLOBsServerURL";
        public static readonly string settBLOBsServerAppID      = "BLOBsServerAppID";
        public static readonly string settBLOBsServerUseService = "BLOBsServerUseService";

        public static readonly string settSYDANO70Comp             = "SYDANO70Comp";
        public static readonly string settSYDANO70CompUsePwdsOfSYDANO70Tables = "UsePwdsOfSYDANO70Tables";

        /// <summary>
        /// Copies the const guiCfgE3_GUISect, which is declared further down. Order does not matter
        /// here because a const is fixed at compile time; a static readonly field in the same place
        /// would still be null at this point.
        /// </summary>
        public static readonly string settGUI                   = guiCfgE3_GUISect;
        public static readonly string settGUIShowFilterRowInGrids = "ShowFilterRowInGrids";
        public static readonly string settForceNumOfRowsInGrids = "ForceNumOfRowsInGrids";
        public static readonly string settNumOfRowsInGrids      = "NumOfRowsInGrids";
        public static readonly string settGUIUseWkPDF           = "UseWkPDF";
        public static readonly string settGUIForceWkPDF          = "ForceWkPDF";
        public static readonly string settGUIFastCatalogDefaultWidth = "FastCatalogDefaultWidth";
        public static readonly string settGUIFastCatalogDefaultHeight = "FastCatalogDefaultHeight";
        public static readonly string settGUIShowUserToolsInTBs = "ShowUserToolsInTBs";
        public static readonly string settGUIShowDesignToolbarIcons="ShowDesignToolbarIcons";
        public static readonly string settGUIShowFilterBarOnStart = "ShowFilterBarOnStart";

        public static readonly string settSecurity              = "Security";
        public static readonly string settSecNumPwdHistory      = "NumOfPasswordHistoryToCheck";
        public static readonly string settSecStrongPwd          = "ReqStrongPassword";
        public static readonly string settSecMinPwdLength       = "MinPwdLength";
        public static readonly string settSecNoOfDaysPwdIsValid = "NumOfDaysPwdIsValid";
        public static readonly string settSecDaysBeforeDisableUnusedAccount = "NumOfDaysBeforeDisableUnusedAccount";
        public static readonly string settSessionTimeoutInSec   = "SessionTimeoutInSec";
        public static readonly string settSessionTimeoutInMin   = "SessionTimeoutInMin";
        public static readonly string settAutologoutTimeout = "AutologoutTimeoutInMillisecs";
        public static readonly string settSecShowMyData         = "ShowMyData";
        public static readonly string settSecNoSecurity         = "AppWithNoSecurity";
        public static readonly string settHeartBeatInSecs       = "HeartBeatInSecs";
        public static readonly string settCSMonitorInSecs        = "CSMonitorInSecs";
        public static readonly string settDefaultIdRole4AutoRegister    = "DefaultIdRole4AutoRegister";

        public static readonly string settDefaultForceToRefreshSecInfo = "ForceRefreshSecInfo";

        public static readonly string settSuperUser             = "SuperUser";
        public static readonly string settSuperUserDomain       = "SuperUserDomain";
        public static readonly string settSuperUserPwd          = "SuperUserPwd_CF";
        
        /// <summary>
        /// Neither readonly nor const, so any code can replace the whole array or any of its seven
        /// entries. Each change is visible to every reader.
        /// </summary>
        public static string[] blobThumbnailsSizes = { "16x16", "24x24", "36x36", "48x48", "120x120", "50perx50per", "75perx75per" };

        public const string strMacroIdParamGroup = "idparamgroup";

        /// <summary>
        /// These container extensions keep their leading dot. getMIMETypeOfExt strips the dot, so
        /// ".bblob" is looked up as "bblob". That key is not in the MIME map, so the call logs and
        /// throws.
        /// </summary>
        public static readonly string blobContainerFileExtension = ".bblob";
        public static readonly string blobContainerThumbsFileExtension = ".bthumb";
        public static readonly string blobContainerBAK = ".bak";

        public static readonly string blobCmdAssign = "asg";
        public static readonly string blobCmdDelete = "del";

        // Errors ......................................................................
        public static readonly string errPrefix                     = "Exception: ";
        public static readonly string errElTipoDeDatoNoEstaRegistrado = "El tipo de dato ingresado no esta registrado.";
        /// <summary>
        /// Some error messages are English and some Spanish. Those with {n} placeholders must get
        /// that many arguments, or string.Format throws FormatException.
        /// </summary>
        public static readonly string errDataNotValidForDataType    = @"EL dato ingresado es incorrecto por que no es de tipo {0}";
        public static readonly string errDataNotValidForSize        = @"EL dato ingresado es incorrecto por que no cumple con la longitud minima.";
        public static readonly string errSessionNotFound            = "Session not found.";
        public static readonly string errNoOpInCatalog              = "Invalid operation. The operation {0} is NOT in the catalog.";
        /// <summary>
        /// The doubled braces produce literal braces: Format(errExceptionOnGateOpersMsgForGUI, 42)
        /// gives "{Suceso 42. Consulte al administrador del sistema.}".
        /// </summary>
        public static readonly string errExceptionOnGateOpersMsgForGUI= "{{Suceso {0}. Consulte al administrador del sistema.}}";
        public static readonly string errNoColumnsSpecInDataLoader  = "There is no column spec in data loader config file: {0}";
        public static readonly string errXLLoaderNeedToSpecNameOrTempField = "Need to spec \"name\" or \"tempField\" for column in config file to load from Excel.";
        public static readonly string errXLLoaderTypeMismatch       = "Type mismatch. Value \"{0}\" in col \"{1}\" must be \"{2}\".";
        public static readonly string errXLLoaderMaxSizeError       = "Max size for col \"{0}\" must be \"{1}\" and value length is {2}.";
        public static readonly string errXLLoaderRowError           = "Error on cell {0}.({1},{2}): {3}";
        public static readonly string errXLLoaderNullValue          = "Value of {0} can't be null.";
        public static readonly string errXLLoaderNoConfigFile       = "XL Loader config file not found: {0}";
        /// <summary>
        /// Takes two arguments, the two semicolon-separated field lists it compares.
        /// </summary>
        public static readonly string errXLLPivotFieldsAndMappingsDoesNotMatch = "Los campos en la tabla tmp y los campos en la tabla catálogo NO coinciden, estos valores tienen que tener el mismo número de campos separados por \";\": {0} y {1}";
        public static readonly string errXLLSQLErrLoadingData = "SQL Error loading data. Check log file in server.";
        /// <summary>
        /// Starts with the client-side error mark; Format(errNoUIDFound2ResetPwd, "abc") gives
        /// "~~err:No se encontró el UID abc.".
        /// </summary>
        public static readonly string errNoUIDFound2ResetPwd        = strClientSideError2ShowMark + "No se encontró el UID {0}.";
        /// <summary>
        /// Uses {2} twice and needs three arguments. {0} is the missing file, {1} a path and {2}
        /// the template name, so the last line reads path + template + ".config".
        /// </summary>
        public static readonly string errReferencedFileNotFound     = "Can't find file\n{0}\n referenced in template: {2}.config in file:\n{1}{2}.config";
        public static readonly string errNoMainDbCxInCxManager      = "There is no mainCx in dbConnectionManager.";
        public static readonly string errNoDbCxWithThatNameInCxManager = "There is no DbCx with name: {0} in dbConnectionManager.";
        public static readonly string errParamMgrThereIsNoGroupWithId = "There is no Param Group with Id {0}";
        public static readonly string errParamMgrThereIsNoParamWithId = "There is no Param with Id {0} in the group {1}";
        public static readonly string errParamMgrThereIsNoFieldWithName = "There is no Param Field with name {0}.{1}";
        /// <summary>
        /// The text tells console callers to run sydanoAppCfg.startUpForConsoleApp() in Main.
        /// </summary>
        public static readonly string errAppCfgNotStarted           = "AppCfg is not started, if this is a Console App add sydanoAppCfg.startUpForConsoleApp(); to the Main method of the Main class.";
        /// <summary>
        /// This is the message getMIMETypeOfExt raises for an unknown extension. It names
        /// colMIMETypes, which is private to this class.
        /// </summary>
        public static readonly string errExtIsNotInMIMETypes        = "Ext \"{0}\" is not in MIME Types: sydanoDefaults.colMIMETypes.";
        public static readonly string errCantFindIdOpW              = "Can't find OpW with Id = {0}";
        public static readonly string errCantFindCCType             = "Can't find CC type \"{0}\"";
        public static readonly string errStringNotChiperWithSYDANO    = "String is not cipher with BAXF routines:\n{0}\n";
        public static readonly string errNoValidSecManagerInSettings= "No se especificó hay un manejador de seguridad válido en settings.config.";        
        public static readonly string errXLLoaderCfgFileInfoMissingInCatalogComment = "XL Loader, Config File Creator: Formato de comentario erróneo, falta información, necesitan ser al menos 6 renglones de información: {0}.";
        public static readonly string errXLNoColumnForCatalogSpec = "No hay columna especificada para el catálogo {0} en el archivo de configuración.";        

        public static readonly string errCantFindClassCmdWithId     = "No se puede encontrar el comando con Id {0}.{1}. Probablemente es un error de captura del Id del comando o el rol no tiene permisos para ejecutar este comando.";
        /// <summary>
        /// Both messages take a class or element in {0} and a command id or method name in {1},
        /// shown joined by a dot.
        /// </summary>
        public static readonly string errCantFindClassMethodWithName= "No se puede encontrar el método {0}.{1}. Probablemente es un error de captura del nombre del comando ó este cambió de nombre ó no cumple con tener 0 ó solo 1 parámetro de tipo String.";
        public static readonly string errErrorLoadingOpW4EndUser    = "Error creating window.";

        public static readonly string errNoDBTypeForDescription     = "No DBType For Description: {0}";
        public static readonly string errReportCantFindAttrWithName = "-- CANT FIND ATTR NAMED: {0} --";
        public static readonly string errAttrClasificadorMustBeRelational = "Los atributos clasificadores deben ser relacionales. {0} no es relacional.";
        public static readonly string errNoActualValueInClasif = "There is no actual value for clasif attr {0}. Maybe there is no data in clasifier table.";
        public static readonly string errNeedsARelationalField      = "Para agregar un atributo extra se necesita un atributo relacional. {0} no es relacional.";
        public static readonly string errCantFindFieldWithName      = "No existe un atributo con el nombre {0}";
        public static readonly string errManualAddedAttrOriRelAttrNoVisible = "El atributo relacional que usas: '{0}' NO es visible. Para agregar un atributo manualmente basado en éste atributo relacional necesita ser visible. De lo contrario necesitas agregar el JOIN manualmente con sqlJOINWith()";
        public static readonly string errAttributeNotFound          = "Attr no encontrado {0}";
        public static readonly string errAttributeMustBeRelational  = "Attr {0} debe ser relacional";
        public static readonly string errCantFindMethod2ProcessDlgResponse = @"Can't find method that completes dialog process with id: {0}";
        public static readonly string errProductionScriptFileMissing = "Production script file refs missing: {0}";

        public static readonly string errTreeConfigDataForTreeNotExists = "Config data for tree does not exists. In order to use the tree you have to configure the object \"recursiveConfigDataForTree\" in onCreateInstance event.";
        public static readonly string errUIBuilderNotFound          = "UIBuilder for ccId: \"{0}\" not found.";
        public static readonly string errNoUIBForOpWType            = "No UIBuilder for OpW type: \"{0}\".";

        /// <summary>
        /// Begins and ends with line breaks so it stands apart in a log. The ".js_M" and ".js_MP"
        /// it names match fnMinifiedExtension and fnMinified4ProdExtension.
        /// </summary>
        public static readonly string errScript4ProdNotFound        = "\nJavaScript with name \"{0}\" or its \".js_M\", or its \".js_MP\" not found or has zero bytes.\nTrying to generate the file but it may fail.This file must be uploaded to production servers from the developer computer.\nThis may mean that this OpW was never tested in develop.\n\n";

        public static readonly string errBLOBManagerErr2001         = @"*** Error al hacer una operación con el BLOB Manager. *** Faltan permisos en éste directorio: {0}";
        public static readonly string errBLOBManagerNoBLOBServiceEndPoint = @"No hay servicio de BLOBS presente en la dirección configurada: {0}";


        /// <summary>
        /// Built from several literals joined with +, each line ending in \n; the whole text is one
        /// fixed value with no placeholders.
        /// </summary>
        public static readonly string errErrorSendingMail           = "Error al enviar correo desde el proceso interno.\n" +
                                                                      "Revisa el log para determinar el error real.\n" +
                                                                      "Independientemente del mensaje normalmente el problema es:\n" +
                                                                      "   -Las credenciales conque se firma al servidor son incorrectas.\n" +
                                                                      "   -El servidor no está accesible (dirección errónea, firewall bloqueando, servidor abajo)\n" +
                                                                      "   -El puerto está mal.\n" +
                                                                      "   -El servidor necesita autenticación y no se especifica así en la variable \"UseAuthentication\" ó las credenciales son incorrectas.\n" +
                                                                      "   -El servidor requiere SSL forzosamente y no se especifica así en la variable \"UseSSL\"\n";
        public static readonly string errMinifiedFileMissing = "Falta la referencia a un archivo minificado: {0}";
        public static readonly string errProductionFileMissing = "Faltan archivos optimizados de producción para: {0}. Falta generarlos en modo de FrmDebug.";

        // Global Settings ......................................................................
        public static readonly int millisecs2PauseBackgroundTasks    = 5000;
        /// <summary>
        /// The name of a database connection, the kind errNoDbCxWithThatNameInCxManager reports
        /// when no connection by that name exists.
        /// </summary>
        public static readonly string cDbCxName4Log                 = "LogDB";

        public static readonly string errCantFindAutoSessionFile    = "No se encuentra ni registro ni el archivo de auto-sesión para el id: {0}. Podrían faltar permisos para crear el archivo o la carperta.";

        public static readonly string errSQLParamValueIsNull        = "El valor del parámetro @{0} de una sentencia SQL es null y no puede serlo.";

        /// <summary>
        /// A char rather than a string, so it can be passed directly where a char separator is
        /// expected.
        /// </summary>
        public static readonly char cOpWDetailIdLinkConditionSeparator = '~';

        public static readonly int cNumOfRecordsForCombo4Search = 100;

        /// <summary>
        /// The session cookie name and its backup differ in their last letter;
        /// strURLIdSessionParamName below is a third, separate name.
        /// </summary>
        public static readonly string sessSessionIdCookieName       = "bxs";
        public static readonly string sessSessionIdCookieNameBackup = "bxb";

        public static readonly String blobSpecImageExt      = ",gif,jpg,jpeg,png,bmp,wmf,emf,tiff";
        public static readonly String blobSpecOfficeDoscExt = ",doc,docx,ppt,pptx,xls,xlsx,txt,pdf,mdb,mdbx,odt,txt,pdf";
        /// <summary>
        /// Both lists start with a comma, so joining them keeps every entry comma-separated:
        /// ",gif,...,tiff" + ",doc,..." gives ",gif,...,tiff,doc,...". Without the second list's
        /// leading comma, "tiff" and "doc" would run together as "tiffdoc".
        /// </summary>
        public static readonly String blobSpecCommonDocsExt= blobSpecImageExt + blobSpecOfficeDoscExt;

        public static readonly String cExtensionsCompressed = ",zip,rar,ace,gzip";

        // Client Side Enums Names
        public static readonly Dictionary<TiSmartType,string> smartTypeNames4CS = new Dictionary<TiSmartType, string>();

        /// <summary>
        /// A plain static string, so any code can reassign the id, and every reader sees the
        /// change.
        /// </summary>
        public static string IdOpWFastCatalog = "_100";

        public static string guiConfigFormValidValsVisualControlKind = "formValidValsVisualControlKind";

        /// <summary>
        /// Both separators are ';' and neither is readonly; splitting by one splits by the other
        /// unless one of them is reassigned.
        /// </summary>
        public static char cSepMultipleKeyValues    = ';';        
        public static char cSepCallerParams         = ';';

        public static readonly string repMsgsNoHayDetalle = "~~NohayDetalle";

        public static readonly string attrClasif_Next_Ids        = "Clasif_Next_Ids";
        public static readonly string attrClasif_Order           = "Clasif_Order";

        /// <summary>
        /// The two patterns take the same two arguments: Format(clasifName4Code, 5, 2) gives
        /// "Clasif_5_2" and Format(clasifCmdId, 5, 2) gives "cmd_Pass2Clasif_5_2".
        /// </summary>
        public static readonly string clasifName4Code            = "Clasif_{0}_{1}";
        public static readonly string clasifCmdId                = "cmd_Pass2Clasif_{0}_{1}";

        public static readonly string mailLogMsgOK               = "Mail {0} SENT OK.";
        public static readonly string mailLogMsgErr              = "ERR sending Mail {0}.";

        public static readonly string xllMainTargetName         = "MainTarget";

        /// <summary>
        /// Uses {0} twice. Format(errCantFindAttr2Add, "Cls", "Attr") gives "Trying to add
        /// attribute: Cls.Attr but it does not exists in class Cls.".
        /// </summary>
        public static readonly string errCantFindAttr2Add = "Trying to add attribute: {0}.{1} but it does not exists in class {0}.";

        /// <summary>
        /// Short key names, each a distinct lower-camel string.
        /// </summary>
        public static readonly string cbID          = "id";
        public static readonly string cbSetID       = "idset";
        public static readonly string cbOriFileName = "oriFileName";
        public static readonly string cbExt         = "ext";
        public static readonly string cbByteSize    = "byteSize";
        public static readonly string cbW           = "w";
        public static readonly string cbH           = "h";
        public static readonly string cbIsImage     = "isImage";
        public static readonly string cbOrientation = "orientation";
        public static readonly string cbIdClass     = "idClass";
        public static readonly string cbIdAttr      = "idAttr";
        public static readonly string cbIsTmp       = "isTmp";

        /// <summary>
        /// Each pattern is a run of key=value pairs, each ending in '¬', including the last. The
        /// session pattern needs eight arguments, {0} through {7}; the others need two or three.
        /// </summary>
        public const string cCtxInfoSession         = "IdSession={0}¬ClientId={1}¬UID={2}¬IdUser={3}¬Role={4}¬IdRole={5}¬LoginDate={6}¬SessAccCount={7}¬";
        public const string cCtxInfoCls             = "IdCls={0}¬Cls={1}¬";
        public const string cCtxInfoAttr            = "IdAttr={0}¬Attr={1}¬";
        public const string cCtxInfoCmd             = "IdAttr={0}¬Attr={1}¬";
        public const string cCtxInfoClsOpW          = "IdOpW={0}¬OpW={1}¬";
        public const string cCtxInfoSecManager      = "IdUser={0}¬UID={1}¬IdRole={2}¬";
        public const string cCtxInfoReport11        = "";

        public static readonly string strKindOfOpWEngine2           = "Engine2";
        public static readonly string strKindOfOpWManual            = "Manual";

        public static string strReturnAllMark = "~~returnAll";

        public static readonly string msgPwdChangedOK = "Contraseña modificada satisfactoriamente.";

        public static readonly string errCantLoadSecRoles            = @"No se pudieron cargar los roles de seguridad: {0}";

        public static readonly string errMainPageTemplateNotFound            = @"No se encontró la plantilla de la página principal.";

        public static readonly string errVCTypeSubStyleNotExists = @"Sub estilo de Visual Control no existe: {0}";

        public static readonly string warNoNominalInstanceForUser = @"No hay clase de datos nominales o el usuario no está asociada con un registro. Se necesita asociar una clase de datos nominales a la clase Usuario, esta clase debe contener, al menos el atributo ""EMail"".";

        /// <summary>
        /// Takes the class name in {0} and the master column in {1}.
        /// </summary>
        public static readonly string warNoValueForMasterColumn = "Class \"{0}\" is trying to set Master Condition: no value for master column: {1}. Forcing condition to be False.";


        /// <summary>
        /// The direct-access defaults are const, so the values compiled into callers only change
        /// when those callers are rebuilt.
        /// </summary>
        public const int directAccessIdUserDefault = -9999;
        public const string directAccessUIDDefault = "TMP_D_ACCESS";

        /// <summary>
        /// The combo filter operators are mutable statics rather than constants, so a reassignment
        /// changes them for all readers.
        /// </summary>
        public static string cCboDefaultFilterOpStartsWith = "startswith";
        public static string cCboDefaultFilterOpContains = "contains";


        public const string plm_PageIsEntryPoint    = "sydano_manualpageasentrypoint";
        public const string plm_GetFile             = "sydano_getfile";
        public const string plm_Normal              = "";

        /// <summary>
        /// Const, so these ids can be used as switch case labels.
        /// </summary>
        public const string ccIdGrid    = "grid";
        public const string ccIdForm    = "form";
        public const string ccIdTree    = "tree";
        public const string ccIdContainer = "container";

        /// <summary>
        /// Const section names; settGUI above takes its value from guiCfgE3_GUISect.
        /// </summary>
        public const string guiCfgE3_BehaviourSect      = "Behaviour";
        public const string guiCfgE3_RecursiveSect      = "Recursive";
        public const string guiCfgE3_GUISect            = "GUI";

        /// <summary>
        /// The event ids are plain mutable ints; the static constructor keys logEvents with
        /// whatever values they hold when it runs.
        /// </summary>
        public static int logIdEv_Login                 = 1;
        public static int logIdEv_Logout                = 2;
        public static int logIdEv_AccessToOpW           = 3;
        public static int logIdEv_SaveInsert            = 4;
        public static int logIdEv_SaveUpdate            = 5;
        public static int logIdEv_Delete                = 6;
        public static int logIdEv_ExecCmd               = 7;
        public static int logIdEv_ExportToExcel         = 8;
        /// <summary>
        /// logEvents gets names for ids 1 through 8 only. With no entry for logIdEv_CPU, indexing
        /// logEvents with 9 throws KeyNotFoundException.
        /// </summary>
        public static int logIdEv_CPU                   = 9;


        public static readonly string strJavaScriptEmpty    = @"javascript:'';";

        public static readonly string strURLIdSessionParamName   = @"bxc";

        /// <summary>
        /// In a regular string "\\" is one backslash character, so the separator is a single
        /// character long.
        /// </summary>
        public static string OracleScriptSep ="\\" ;
        public static readonly string strRequestPassword            = @"No tienes contraseña todavía. Solicítala a tu administrador.";
        public static readonly string strInvalidCredentials         = @"Las credenciales están mal.";
        public static readonly string strUIDAlreadyLoggedIn         = @"El usuario ya tiene una sesión abierta. ({0})";
        public static readonly string strUserDisabled               = @"El usuario está deshabilitado. Este mensaje no se mostrará en modo de producción.";

        /// <summary>
        /// Runs once, after every field initializer has finished, so the dictionaries already exist
        /// and the logIdEv_* ints already hold 1 to 9 when it fills them. It starts before the
        /// first access to any static field or method of the class, but not on a read of a const.
        /// </summary>
        static sydanoDefaults() {// -----------------------------------------------------------------------------
            // static ctor

            ctxElCC     = 0;
            ctxElAttrs  = 1;
            ctxElCmds   = 2;

            // MIME Types
            colMIMETypes["js"] = "application/x-javascript";
            // MIME keys are lower case with no leading dot, matching what getMIMETypeOfExt
            // produces. The indexer overwrites a key that is set twice instead of throwing, as Add
            // would. Several extensions share one type: the four script variants, the four
            // stylesheet variants, jpg and jpeg, and tif and tiff.
            colMIMETypes["js_c"] = "application/x-javascript";
            colMIMETypes["js_m"] = "application/x-javascript";
            colMIMETypes["js_mp"] = "application/x-javascript";
            colMIMETypes["css"] = "text/css";
            colMIMETypes["css_c"] = "text/css";
            colMIMETypes["css_m"] = "text/css";
            colMIMETypes["css_mp"] = "text/css";
            colMIMETypes["htm"] = "text/html";
            colMIMETypes["html"] = "text/html";
            colMIMETypes["gif"] = "image/gif";
            colMIMETypes["jpg"] = "image/jpg";
            colMIMETypes["jpeg"] = "image/jpg";
            colMIMETypes["png"] = "image/png";
            colMIMETypes["bmp"] = "image/bmp";
            colMIMETypes["emf"] = "image/emf";
            colMIMETypes["wmf"] = "image/wmf";
            colMIMETypes["tiff"] = "image/tiff";
            colMIMETypes["tif"] = "image/tiff";
            colMIMETypes["doc"] = "application/msword";
            colMIMETypes["dot"] = "application/msword";
            colMIMETypes["docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
            colMIMETypes["dotx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.template";
            colMIMETypes["docm"] = "application/vnd.ms-word.document.macroEnabled.12";
            colMIMETypes["dotm"] = "application/vnd.ms-word.template.macroEnabled.12";
            colMIMETypes["xls"] = "application/vnd.ms-excel";
            colMIMETypes["xlt"] = "application/vnd.ms-excel";
            colMIMETypes["xla"] = "application/vnd.ms-excel";
            colMIMETypes["xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            colMIMETypes["xltx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.template";
            colMIMETypes["xlsm"] = "application/vnd.ms-excel.sheet.macroEnabled.12";
            colMIMETypes["xltm"] = "application/vnd.ms-excel.template.macroEnabled.12";
            colMIMETypes["xlam"] = "application/vnd.ms-excel.addin.macroEnabled.12";
            colMIMETypes["xlsb"] = "application/vnd.ms-excel.sheet.binary.macroEnabled.12";
            colMIMETypes["ppt"] = "application/vnd.ms-powerpoint";
            colMIMETypes["pot"] = "application/vnd.ms-powerpoint";
            colMIMETypes["pps"] = "application/vnd.ms-powerpoint";
            colMIMETypes["ppa"] = "application/vnd.ms-powerpoint";
            colMIMETypes["pptx"] = "application/vnd.openxmlformats-officedocument.presentationml.presentation";
            colMIMETypes["potx"] = "application/vnd.openxmlformats-officedocument.presentationml.template";
            colMIMETypes["ppsx"] = "application/vnd.openxmlformats-officedocument.presentationml.slideshow";
            colMIMETypes["ppam"] = "application/vnd.ms-powerpoint.addin.macroEnabled.12";
            colMIMETypes["pptm"] = "application/vnd.ms-powerpoint.presentation.macroEnabled.12";
            colMIMETypes["potm"] = "application/vnd.ms-powerpoint.template.macroEnabled.12";
            colMIMETypes["ppsm"] = "application/vnd.ms-powerpoint.slideshow.macroEnabled.12";
            // csv is mapped to the same type as xls, xlt and xla.
            colMIMETypes["csv"] = "application/vnd.ms-excel";
            colMIMETypes["pdf"] = "application/x-pdf";
            colMIMETypes["zip"] = "application/zip";
            colMIMETypes["txt"] = "text/plain";
            // appNamesByExt
            appNamesByExt["xls"] = "Excel";
            // The application names cover only these nine lower-case extensions; any other
            // extension finds no entry.
            appNamesByExt["xlsx"] = "Excel";          // Preferred for MS Office >2007
            appNamesByExt["doc"] = "Word";
            appNamesByExt["docx"] = "Word";           // Preferred for MS Office >2007
            appNamesByExt["ppt"] = "PowerPoint";
            appNamesByExt["pptx"] = "PowerPoint";     // Preferred for MS Office >2007
            appNamesByExt["accdb"] = "Access";        // Preferred for MS Office >2007
            appNamesByExt["mdb"] = "Access";
            appNamesByExt["pdf"] = "PDF";

            // Each listed TiSmartType member maps to "TiSmartType_" plus its member name; for
            // example, TiSmartType.Int64 gives "TiSmartType_Int64". A member not listed here has
            // no entry.
            smartTypeNames4CS[TiSmartType.Integer]       = "TiSmartType_Integer";
            smartTypeNames4CS[TiSmartType.Autoinc]       = "TiSmartType_Autoinc";
            smartTypeNames4CS[TiSmartType.Float]         = "TiSmartType_Float";
            smartTypeNames4CS[TiSmartType.Currency]      = "TiSmartType_Currency";
            smartTypeNames4CS[TiSmartType.String]        = "TiSmartType_String";
            smartTypeNames4CS[TiSmartType.DateTime]      = "TiSmartType_DateTime";
            smartTypeNames4CS[TiSmartType.Date]          = "TiSmartType_Date";
            smartTypeNames4CS[TiSmartType.Time]          = "TiSmartType_Time";
            smartTypeNames4CS[TiSmartType.Boolean]       = "TiSmartType_Boolean";
            smartTypeNames4CS[TiSmartType.Relational]    = "TiSmartType_Relational";
            smartTypeNames4CS[TiSmartType.PointedBLOB]   = "TiSmartType_PointedBLOB";
            smartTypeNames4CS[TiSmartType.Text]          = "TiSmartType_Text";
            smartTypeNames4CS[TiSmartType.Percentage]    = "TiSmartType_Percentage";
            smartTypeNames4CS[TiSmartType.TimeStamp]     = "TiSmartType_TimeStamp";
            smartTypeNames4CS[TiSmartType.CurrUser]      = "TiSmartType_CurrUser";
            smartTypeNames4CS[TiSmartType.CurrWorkSpace] = "TiSmartType_CurrWorkSpace";
            smartTypeNames4CS[TiSmartType.RowNo]         = "TiSmartType_RowNo";
            smartTypeNames4CS[TiSmartType.Tag]           = "TiSmartType_Tag";
            smartTypeNames4CS[TiSmartType.FieldSet]      = "TiSmartType_FieldSet";
            smartTypeNames4CS[TiSmartType.GUID]          = "TiSmartType_GUID";
            smartTypeNames4CS[TiSmartType.Int64]         = "TiSmartType_Int64";

            // logEvents
            logEvents[logIdEv_Login]            = "Login";
            // Keys come from the logIdEv_* fields, so each name is tied to the value its field
            // held when this code ran.
            logEvents[logIdEv_Logout]           = "Logout";
            logEvents[logIdEv_AccessToOpW]      = "Access to OpW";
            logEvents[logIdEv_SaveInsert]       = "Save insert";
            logEvents[logIdEv_SaveUpdate]       = "Save update";
            logEvents[logIdEv_Delete]           = "Delete";
            logEvents[logIdEv_ExecCmd]          = "Exec cmd";
            logEvents[logIdEv_ExportToExcel]    = "Export to Excel";


        }
        
        // Content Type.....................
        public static string getMIMETypeOfExt(string aExt) 
        { // PUBLIC -----------------------------------------------------------------------------
            // Strips every leading dot, not just one, then lowercases, so "..Docx" becomes "docx"
            // and ".PNG" becomes "png". A null argument throws NullReferenceException at
            // TrimStart. ToLower uses the current culture.
            string _aExt = aExt.TrimStart(new char[] { '.' }).ToLower();

            // Lookups only ever succeed on normalized keys; an empty string or an extension with
            // dots in its middle finds nothing and goes to the error branch.
            if (colMIMETypes.ContainsKey(_aExt))
                return colMIMETypes[_aExt];
            else
            {
                // The exception is built from errExtIsNotInMIMETypes and the normalized extension.
                // It is logged through sydanoAppCfg.logError before being thrown, so the failure
                // is recorded even when a caller catches it; the method never returns a default
                // type.
                var e = new TbaxException(sydanoDefaults.errExtIsNotInMIMETypes, _aExt);
                sydanoAppCfg.logError(e, null);
                throw e;
            }
        }
        

    }//Cls

} //NS end
