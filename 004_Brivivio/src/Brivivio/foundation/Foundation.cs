using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;

namespace Brivivio.foundation
{
    public delegate void CalcAppPathsDelegate(IDictionary aPaths);

    public delegate void ClassCommand();

    public delegate object CreatBOInstanceDelegate(object aClassName, object aSession);

    /// <summary>
    /// aArgs is params, so callers may pass no arguments and get an empty array; an explicit null
    /// reaches the delegate as null.
    /// </summary>
    public delegate object CreatInstanceDelegate(string aClassName, params object[] aArgs);

    /// <summary>
    /// A default DBMSSpecs has all five strings null, and as a struct it is copied on assignment,
    /// so editing a copy leaves the original unchanged.
    /// </summary>
    public struct DBMSSpecs
    {
        public string aliasSpecFlds;
        public string aliasSpecTbls;
        public string reservedWordAfterATableInSELECT;
        public string delimForStrings;
        public string paramPrefix;
    }

    public delegate void DFlushLog();

    public delegate string DGetKindOfApp();

    public delegate void DLogInfo(string aMsg);

    public delegate Type GetTypeDelegate(string aClassName);

    public interface IAppLogger
    {
        void logMsg(string aTypeOfInfo, string aMsg);
        void logInfo(string aMsg);
        void logWarning(string aMsg);
        void logError(string aMsg);
        void logDebugInfo(string aMsg);
        void logCodeBlockStart(string aMsg);
        void logCodeBlockEnd(string aMsg);
        bool inErrorState();
        string getLastMessage();
        string getLastError();
        void beginTran();
        void commitTran();
    }

    public interface IAttributeMetaData
    {
        string fieldName { get; }
        int size { get; }
        object getValue4Insert();
        string getDBTypeAsStr();
    }

    public interface IClassThatCanLogInfoInACtx
    {
        string getLastLogMsg();
        /// <summary>
        /// aCtxProvs is params: with no providers it is an empty array, and a caller can still pass
        /// null explicitly.
        /// </summary>
        void logInfo(string aMsg, params ILogContextProvider[] aCtxProvs);
        void logDebug(string aMsg, params ILogContextProvider[] aCtxProvs);
        void logWarning(string aMsg, params ILogContextProvider[] aCtxProvs);
        void logError(string aMsg, params ILogContextProvider[] aCtxProvs);
        void logError(Exception aEx, string aMsg, params ILogContextProvider[] aCtxProvs);
        void logIncIdentLevel();
        void logDecIdentLevel();
    }

    public interface IClassThatCanReplaceMacros
    {
        /// <summary>
        /// Both argument arrays are optional and default to null, so implementations must handle
        /// calls that pass only the sender and macro strings.
        /// </summary>
        string replaceMacro(object aSender, string aMacro, string aMacroOri, string[] aArgsLower = null, string[] aArgsOri = null);
    }

    public interface ILogContextProvider
    {
        string getLogContextInfo();
    }

    /// <summary>
    /// Receives the FileSystemEventArgs of the change, so handlers can read its ChangeType,
    /// FullPath and Name.
    /// </summary>
    public interface IObjThatNeedToMonitorCfgFileChanges
    {
        void onSettingsChange(FileSystemEventArgs aE);
    }

    public interface IbaxAttribute
    {
        object getInstance();
    }

    public interface IbaxBLOBAuxiliar
    {
        IDictionary<string, string> saveFileAsTempBLOBValue(object aAttr, string aBLOBFileName, string aBLOBId, bool aDeleteOriFile, bool aUseFileNameAsId);
        string getBLOBCachePath(object aAttr, TiBLOBCache aCacheLocation);
        string getBLOBPathToThumbOfSizeFor(object aAttr, string aIdFile, int aWidth, int aHeight, TiBLOBCache aBLOBCacheLocation);
        string getBLOBCachePathRootTemp(object aAttr);
        Dictionary<string, string> getMetaDataFromRecord(object[] aData);
        Dictionary<string, string> getMetaDataFromFile(object aAttr, string aBLOBFileName, string aOriFileName = null);
        void deleteThumbnails(string aId, object aAttr);
    }

    public interface IbaxClass
    {
        IbaxAttribute getFieldByNameLight(string aVal);
        object getInstance();
    }

    /// <summary>
    /// Extending IbaxWorkingProcessEventHandler means every directory-monitor handler must also
    /// implement setWP and getIsWorking.
    /// </summary>
    public interface IbaxSWPDirMonitorEventHandler : IbaxWorkingProcessEventHandler
    {
        void addDir2Monitor(string aFullPath);
        void onFileChanged(string aFullPath);
        /// <summary>
        /// Old path first, new path second; both are strings, so a swapped call still compiles.
        /// </summary>
        void onFileRenamed(string aOldFullPath, string aFullPath);
        void onFileDeleted(string aFullPath);
        void onFileCreated(string aFullPath);
        void onServiceStarted();
        void onServiceStoped();
        void onServicePaused();
        void onServiceResumed();
    }

    public interface IbaxSecManager
    {
        void resetPwdsOfSelectedUsers(object aDBCx, params ILogContextProvider[] aLogCtxProv);
        /// <summary>
        /// The user id is an int here but a string in changePwdOfUser.
        /// </summary>
        void resetPwd(object aDBCx, int aIdUser, params ILogContextProvider[] aLogContextProviders);
        string changePwdOfUser(string aIdUser, string aUID, string aNewPwd, bool aAlreadyHashed, object aDBCx);
        object addNewUser(TbaxUserTemplate aUserData);
    }

    public interface IbaxSession
    {
        void setVar(string aVarName, object aVal);
        object getVar(string aVarName);
        bool varExists(string aVarName);
        void varDelete(string aVarName);
        void logInfo(string aMsg, params ILogContextProvider[] aCtxProvs);
        void logClassInfo(string aMsg, params ILogContextProvider[] aCtxProvs);
        void logClassEvsInfo(string aMsg, params ILogContextProvider[] aCtxProvs);
        void logDebug(string aMsg, params ILogContextProvider[] aCtxProvs);
        void logSysInfo(string aMsg, params ILogContextProvider[] aCtxProvs);
        void logDataRequest(string aMsg, params ILogContextProvider[] aCtxProvs);
        void logWarning(string aMsg, params ILogContextProvider[] aCtxProvs);
        void logError(string aMsg, params ILogContextProvider[] aCtxProvs);
        void logError(Exception aException, string aMsg, params ILogContextProvider[] aCtxProvs);
        void logIncIdentLevel();
        void logDecIdentLevel();
        string getIdRole();
        string getIdUser();
        string getEMail();
        bool getSecDirectiveBool(string s);
        string getStringForBMOProperty(string category4Strings, string id, string aIdString, int aCtxLevelNumeric, string s, string id1, int aMaxLevel, string nameUIPlural);
        TbaxResourceSet getResSet();
        void getSecDirectives(TiSecDirectivesKind aKind, string id, Dictionary<string, string> secConfig);
        void addTestInfo(string s, string s1);
        string getStringConst(string aIdString, string aStrDefault);
        string getResString(string aStr, string id);
        IClassThatCanReplaceMacros getEvents();
        string getUid();
        string getRole();
        void saveServerSideString(string category4Strings, string aId, string aIdOpW, string aIdRole, string catAttrLabel, int aCtxLevel, string aNewLbl);
        string getResStringFast(string strCategoryOfConstantStrings, string idS, string empty, string aId, int ctxLevelChoose, string aStr);
        IbaxClass getTheUser();
        object getTheUserInstance();
        string test_GetFailedEvent();
        string test_GetTestInfo();
        string getIdSession();
        string getPathTempForWebAccessVirtual();
        string getPathTempForWebAccess();
        string getUserName();
        bool getIsLoggedIn();
        void oneCxBeginTran();
        void oneTransactionCommit();
        void oneTransactionRollback();
        DbConnection getOneConnection();
        DbTransaction getOneTransaction();
        void oneCxOpen(Func<DbConnection> aGetDBConn);
        void oneCxClose();
        bool existTransaction();
        object f(string aFieldName);
        void setF(string aFieldName, string aVal);
    }

    public interface IbaxWorkingProcessEventHandler
    {
        void setWP(object aWP);
        bool getIsWorking();
    }

    public enum KindOfApplication
    {
        Console,
        WebApp
    }

    public enum LogMethod
    {
        /// <summary>
        /// NotSet is the zero member and therefore the default; it is separate from None, which is
        /// the last member.
        /// </summary>
        NotSet,
        LogFile,
        OSEventLog,
        ServiceQueue,
        CustomMethod,
        None
    }

    public delegate void MethodToChangeDBCxInConnections(string aCxName, string aNewCxString);

    /// <summary>
    /// Same signature as IClassThatCanReplaceMacros.replaceMacro, so that method can be assigned to
    /// this delegate as a method group.
    /// </summary>
    public delegate string MethodToGetAStringToReplaceAMacro(object aSender, string aMacro, string aMacroOri, string[] aArgsLower = null, string[] aArgsOri = null);

    public delegate void MethodToLogInfo(string aLogMessage);

    /// <summary>
    /// A default RelationalSpec has join LEFT, the zero member of TiSQLJOINType, and a null
    /// sqlAlias.
    /// </summary>
    public struct RelationalSpec
    {
        public TiSQLJOINType join;
        public string sqlAlias;
    }

    public enum SessionStatus
    {
        /// <summary>
        /// Valid is the zero member, so an unassigned SessionStatus reads as Valid.
        /// </summary>
        Valid,
        IsExpired,
        LoggedOut,
        DuplicateLogin,
        NoSession
    }

    public enum SettingsConfig
    {
        InBin,
        InUserHome,
        WebAppsSettings
    }

    public enum TiAllowDuplicity
    {
        No,
        Yes,
        NoInGroup
    }

    public enum TiAttribute
    {
        PK,
        FK,
        SystemRecCreation,
        SystemRecUpdate,
        Data,
        Relational,
        Classifier,
        CustomCreated
    }

    public enum TiBLOBCache
    {
        Temporal,
        Permanent
    }

    public enum TiCS
    {
        FullRecAsJson,
        ChangedFieldsAsJson
    }

    public enum TiCacheable
    {
        Cacheable,
        NonCacheable,
        Choose
    }

    public enum TiCfgParamDataTypes
    {
        String,
        Number,
        List,
        Boolean,
        Memo
    }

    public enum TiConfigSet
    {
        All,
        Layout,
        Class,
        Attrs,
        CatAttrs,
        Cmds,
        OpW,
        HTMLExtraObjs
    }

    public enum TiDeleteKind
    {
        VIR,
        Cascade
    }

    public enum TiFastLookup
    {
        /// <summary>
        /// No = 0 and Yes = 1, as in TiNominal, TiReadOnly, TiRequired and TiVisible, so a default
        /// value of any of these is No.
        /// </summary>
        No,
        Yes
    }

    public enum TiJSONRec
    {
        Full,
        JustChanges
    }

    public enum TiNominal
    {
        No,
        Yes
    }

    public enum TiOpWLinkMode
    {
        Manual,
        Auto
    }

    public enum TiOperation
    {
        /// <summary>
        /// None is the last member, not zero: an unassigned TiOperation reads as Inserting.
        /// </summary>
        Inserting,
        Updating,
        Deleting,
        None
    }

    public enum TiReadOnly
    {
        No,
        Yes
    }

    public enum TiRelationKind
    {
        Dependant,
        Association
    }

    public enum TiRequired
    {
        No,
        Yes
    }

    public enum TiRuleType
    {
        ReadOnly,
        DefaultVal,
        Required,
        Validation
    }

    public enum TiSQLJOINType
    {
        LEFT,
        RIGHT,
        INNER,
        FULL
    }

    public enum TiSecDirectivesKind
    {
        Class,
        Attr,
        Cmd,
        OpW
    }

    public enum TiSmartType
    {
        /// <summary>
        /// Values are implicit, from Integer = 0 to Int64 = 20; adding members at the end keeps
        /// existing numbers unchanged, while inserting them shifts every later one.
        /// </summary>
        Integer,
        Autoinc,
        Float,
        Currency,
        String,
        DateTime,
        Date,
        Time,
        Boolean,
        Relational,
        PointedBLOB,
        Text,
        Percentage,
        TimeStamp,
        CurrUser,
        CurrWorkSpace,
        RowNo,
        Tag,
        FieldSet,
        GUID,
        Int64
    }

    public enum TiSystemAttribute
    {
        None,
        TimeStampC,
        TimeStampU,
        UserC,
        UserU,
        WorkSpace,
        Tag,
        RowNo
    }

    public enum TiVisible
    {
        No,
        Yes
    }

    public enum TiWorkingMode
    {
        /// <summary>
        /// Production is the zero member, so an unassigned working mode is Production.
        /// </summary>
        Production,
        Develop,
        FrmDebug
    }
}
