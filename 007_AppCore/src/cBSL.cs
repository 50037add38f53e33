/*
 * Holds the shared declarations of the application core: key names for definition-file elements,
 * regular expressions and SQL templates, state records for serialization, threads and connections,
 * a logging stack that writes to files and to a SQL Server table, a template preprocessor, and
 * socket classes for sending and receiving files. Most types here carry only fields and constants,
 * so their behavior comes from how other code reads and sets them. Shared state lives in static
 * members such as the action dictionary, the command and logger maps filled by a static
 * constructor, the tracker counts and the native error and warning code maps. The SQL templates
 * imply an order: the table script runs before any insert, and an update by Id changes a row only
 * after an insert with the same Id has written it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace App.Core
{
    /// <summary> Keys for the elements and attributes of definition files </summary>
    public class FieldNames
    {
        /// <summary> Element or attribute id </summary>
        public const string IdKey = "id";
        /// <summary> Attribute element name </summary>
        public const string AttributeKey = "attr";
        /// <summary> Attribute stable-name </summary>
        public const string AttributeNameKey = "attrname";
        /// <summary> Attribute element label title </summary>
        public const string AttributeLabelKey = "attrlabel_s";
        /// <summary> Attribute element hint </summary>
        public const string AttributeHintKey = "attrhint_s";
        /// <summary> Attribute element required message </summary>
        public const string AttributeRequiredMessageKey = "attrreqmsg_s";
        /// <summary> Attribute element format </summary>
        public const string AttributeFormatKey = "attrformato";
        /// <summary> Command element name </summary>
        public const string CommandKey = "cmd";
        /// <summary> Command element label title </summary>
        public const string CommandLabelKey = "cmdlabel_s";
        /// <summary> Command element hint </summary>
        public const string CommandHintKey = "cmdhint_s";
        /// <summary> Command element icon class </summary>
        public const string CommandIconClassKey = "cmdiconcls_s";
        /// <summary> Command element is a group start flag </summary>
        public const string CommandIsGroupKey = "cmdisgroup_b";
        /// <summary> Category element </summary>
        public const string CategoryKey = "cat";
        /// <summary> Category element title </summary>
        public const string CategoryLabelKey = "catlabel_s";
        /// <summary> Class element </summary>
        public const string ClassKey = "cc";
        /// <summary> Class element title </summary>
        public const string ClassTitleKey = "cctitle_s";
        /// <summary> Class element hint </summary>
        public const string ClassHintKey = "cchint_s";
        /// <summary> Class element id </summary>
        public const string ClassIdKey = "ccid";
        /// <summary> OpW element </summary>
        public const string OperationWindowKey = "opw";
        /// <summary> OpW element title </summary>
        public const string OperationWindowTitleKey = "opwtitle_s";
        /// <summary> OpW element hint </summary>
        public const string OperationWindowHintKey = "opwhint_s";
        public static readonly string SettingOne = "";
        public static readonly string SettingTwo = "";
        public static readonly string SettingThree = "";
        public static readonly string SettingFour = "";
        public static readonly string SettingFive = "";
        public static readonly string ResourceA = "";
        public static readonly string ResourceAlt = "";
        public static readonly string ResourceB = "";
        public static readonly string ResourceBAlt = "";
        public static readonly string ResourceC = "";
        public static readonly string ResourceCAlt = "";
        public static readonly string ResourceD = "";
        public static readonly string ResourceDAlt = "";
        public static readonly string ResourceE = "";
        public static readonly string ResourceEAlt = "";
        public static readonly string ResourceF = "";
        public static readonly string ResourceFAlt = "";
        public static readonly string ResourceG = "";
        public static readonly string ResourceGAlt = "";
        public static readonly string ResourceH = "";
        public static readonly string ResourceHAlt = "";
        public static readonly string ResourceI = "";
        public static readonly string ResourceIAlt = "";
        public static readonly string ResourceJ = "";
        public static readonly string ResourceJAlt = "";
        public static readonly string ResourceK = "";
        public static readonly string ResourceKAlt = "";
        public static readonly string ResourceL = "";
        public static readonly string ResourceLAlt = "";
        public static readonly string ResourceM = "";
        public static readonly string ResourceMAlt = "";
        public static readonly string ResourceN = "";
        public static readonly string ResourceNAlt = "";
        public static readonly string ResourceO = "";
        public static readonly string ResourceOAlt = "";
        public static readonly string ResourceP = "";
        public static readonly string ResourcePAlt = "";
        public static readonly string ResourceQ = "";
        public static readonly string ResourceQAlt = "";
        public static readonly string ResourceR = "";
        public static readonly string ResourceRAlt = "";
        public static readonly string ResourceS = "";
        public static readonly string ResourceSAlt = "";
    }

    /// <summary> Regular expressions used to read definition files </summary>
    public sealed class TextPatterns
    {
        /// <summary>
        /// Each pattern is built once, when the type is first used, and then shared; IgnoreCase
        /// ignores letter case, Multiline lets ^ and $ match at every line break, and Singleline
        /// lets . match newlines too, so one match can span several lines of a definition file.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex PatternA = new System.Text.RegularExpressions.Regex("", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.Singleline);
        private static readonly System.Text.RegularExpressions.Regex PatternB = new System.Text.RegularExpressions.Regex("", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.Singleline);
        private static readonly System.Text.RegularExpressions.Regex PatternC = new System.Text.RegularExpressions.Regex("", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.Singleline);
        private static readonly System.Text.RegularExpressions.Regex PatternD = new System.Text.RegularExpressions.Regex("", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.Singleline);
        private static readonly System.Text.RegularExpressions.Regex PatternE = new System.Text.RegularExpressions.Regex("", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.Singleline);
        private static readonly System.Text.RegularExpressions.Regex PatternF = new System.Text.RegularExpressions.Regex("", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.Singleline);
    }

    /// <summary>
    /// Groups the nested state records below and a fixed Latin-1 encoding; the records hold their
    /// collections through the non-generic IDictionary and IList interfaces, so any key, value or
    /// item type fits.
    /// </summary>
    public sealed class ObjectSerializer
    {
        /// <summary>
        /// Code page 28591 is ISO-8859-1, which maps each byte value from 0 to 255 to the character
        /// with the same code, so bytes turned into a string and back come out unchanged;
        /// characters above 255 cannot be encoded and are replaced.
        /// </summary>
        private static readonly System.Text.Encoding Latin1 = System.Text.Encoding.GetEncoding(28591);

        /// <summary>
        /// The collection starts null and both flags start false until code sets them.
        /// </summary>
        private sealed class DictionaryState
        {
            public System.Collections.IDictionary Values;
            public bool IsKeyed;
            public bool IsLoaded;
        }

        private sealed class ListState
        {
            public System.Collections.IList Items;
        }

        private sealed class ListStateHolder
        {
            public System.Collections.IList Entries;
        }

        private sealed class DictionaryStateHolder
        {
            public System.Collections.IDictionary Pairs;
        }
    }

    /// <summary>
    /// A value type, so assigning or passing it copies the name and the encoding reference; the
    /// Encoding object itself stays shared between the copies.
    /// </summary>
    public struct EncodingInfo
    {
        public string Name;
        public System.Text.Encoding Encoding;
    }

    public class BaseUtilities
    {
    }

    public sealed class ClassicUtilities
    {
    }

    public sealed class StringConstants
    {
    }

    /// <summary>
    /// Each value is read once, when the class is first touched, and stays fixed for the rest of
    /// the process.
    /// </summary>
    public static class EnvironmentInfo
    {
        /// <summary>
        /// Environment.NewLine is CR LF on Windows and LF alone on Unix-like systems, so text built
        /// with it follows the host convention.
        /// </summary>
        public static readonly string NewLine = Environment.NewLine;
        public static readonly string OsVersion = Environment.OSVersion.VersionString;
        /// <summary>
        /// Concatenating with an empty string calls Version.ToString, giving the dotted text form
        /// of the runtime version.
        /// </summary>
        public static readonly string RuntimeVersion = "" + Environment.Version;
    }

    public class ActionRegistry
    {
        /// <summary>
        /// Static, so one dictionary is shared by every instance for the whole process; the default
        /// comparer makes names case-sensitive, and Dictionary allows concurrent reads only while
        /// nothing writes to it.
        /// </summary>
        private static Dictionary<string, Action> actions = new Dictionary<string, Action>();
    }

    public static class NamedDefaults
    {
        /// <summary>
        /// Nested privately in a static class, so only code inside NamedDefaults can create or read
        /// these records.
        /// </summary>
        private sealed class ContextInfo
        {
            public string Key;
            public string Value;
            public bool IsActive;
        }
    }

    public static class SqlHelpers
    {
        /// <summary>
        /// Closes the current T-SQL string literal, appends CHAR(13) + CHAR(10), a carriage return
        /// and line feed, and reopens the literal; putting it between a and b inside the literal
        /// 'ab' yields 'a' + CHAR(13) + CHAR(10) + 'b', a value with a line break, while the script
        /// itself stays on one line.
        /// </summary>
        private const string SqlNewLine = "' + CHAR(13) + CHAR(10) + '";

        private sealed class ColumnInfo
        {
            public string Name;
            public string Type;
        }

        private sealed class ParameterInfo
        {
            public string Name;
            public string Value;
        }

        private sealed class ResultInfo
        {
            public string Name;
            public string Value;
        }
    }

    /// <summary>
    /// Both maps are static and built once by the static constructor, so every instance and thread
    /// sees the same two dictionaries.
    /// </summary>
    public sealed class CommandMap
    {
        private static readonly Dictionary<string, string> Commands;
        private static readonly Dictionary<string, App.Core2.DatabaseLogger> Loggers;

        /// <summary>
        /// The runtime runs this once, before the first access to any static member, so both maps
        /// exist before any lookup.
        /// </summary>
        static CommandMap()
        {
            Loggers = new Dictionary<string, App.Core2.DatabaseLogger>();
            Commands = new Dictionary<string, string>();
            // Indexer assignment adds the key or replaces the value already stored under it, where
            // Add would throw on a repeated key.
            Commands[""] = "";
            Commands[""] = "";
            Commands[""] = "";
            Commands[""] = "";
            Commands[""] = "";
        }
    }

    public static class ConfigurationHelpers
    {
    }

    public sealed class StateHolder
    {
        private sealed class ThreadState
        {
            /// <summary>
            /// ThreadStart is a parameterless void delegate, so any input the thread needs must be
            /// captured by the delegate itself.
            /// </summary>
            public System.Threading.ThreadStart Start;
            public int Priority;
            public string Label;
        }
    }

    public static class Helpers
    {
    }

    public class LoadState
    {
    }

    /// <summary>
    /// A value type, so each assignment copies all four strings, password included, into an
    /// independent copy.
    /// </summary>
    public struct ConnectionInfo
    {
        public string Host;
        public string User;
        public string Password;
        public string Database;
    }

    public struct ItemInfo
    {
        public Priority Priority;
        public string Label;
    }
}

namespace App.Core2
{
    public class FileWatcherHolder
    {
        /// <summary>
        /// Readonly, so the path is fixed once the constructor sets it, while the watcher reference
        /// below can be replaced.
        /// </summary>
        private readonly string path;
        private System.IO.FileSystemWatcher watcher;
    }

    /// <summary>
    /// A default instance has a null message and code 0.
    /// </summary>
    public struct ErrorInfo
    {
        public string Message;
        public int Code;
    }

    public class PersistentLogger : App.Core.y
    {
    }

    /// <summary> Queues log lines and writes them to log files </summary>
    internal sealed class LogFileQueue
    {
        /// <summary>
        /// The limit is 1,000,000 lines, well inside the int range of lineCount.
        /// </summary>
        private const int MaxLogLines = 1000000;
        /// <summary> file extension for log functions </summary>
        private const string StandardUI_LogExt = ".log";
        /// <summary>
        /// Same extension as the standard log, so the extension alone does not tell the two kinds
        /// of log file apart.
        /// </summary>
        private const string XtendedBSL_LogExt = ".log";
        /// <summary>
        /// Queue&lt;T&gt; is first-in first-out, so lines leave in the order they were added; the
        /// field is readonly, so the queue object stays the same while its contents change, and
        /// Queue&lt;T&gt; itself is not synchronized.
        /// </summary>
        private readonly Queue<string> firstQueue;
        private readonly Queue<string> secondQueue;
        private App.Core.Encoding2 encoding;
        private string folder;
        /// <summary>
        /// Internal, so other types in the assembly can read or set the current path directly.
        /// </summary>
        internal string CurrentPath;
        private System.Threading.Thread firstThread;
        private System.Threading.Thread secondThread;
        private string fileName;
        private string prefix;
        private string suffix;
        private int lineCount;
        /// <summary>
        /// Null until assigned; invoking it while null throws NullReferenceException.
        /// </summary>
        private Action<string> callback;
        private bool isStopped;
    }

    public sealed class LogSession
    {
        private string appName;
        private bool isXMLGlobalEnabled;
        private App.Core.Encoding2 encoding;
        /// <summary>
        /// A long, so the counter can pass the int limit of about 2.1 billion.
        /// </summary>
        private long counter;
        private InstanceTracker tracker;
        /// <summary>
        /// Internal, so other types in the assembly can reach the session's file queue.
        /// </summary>
        internal LogFileQueue FileLog;
        private bool lit_UseDB;
        private bool lit_UseXML;
        private int level;
        private string name;
    }

    /// <summary> SQL scripts used to store logs on SQL Server </summary>
    public sealed class LogSqlScripts
    {
        /// <summary>
        /// The IF NOT EXISTS check against sysobjects with xtype 'U' (user table) lets this script
        /// run again without failing once the table exists; Idz_Log is an identity starting at 1
        /// and the clustered primary key, while Id is a separate varchar(50) supplied with each
        /// insert.
        /// </summary>
        private const string CreateTableScript = "/***********************************************************************************/\n/* Prepare DB objects for LOGs */\nIF NOT EXISTS(SELECT * FROM sysobjects WHERE name = 'z_Log' and xtype = 'U')\nBEGIN\t\n\tCREATE TABLE z_Log\n\t(\n\t   Idz_Log int IDENTITY(1,1) NOT NULL\n\t  ,Id           varchar(50)\n\t  ,AppName      varchar(200)\n\t  ,EventDate    datetime\n\t  ,Ticks        bigint\n\t  ,Lapse        bigint\n\t  ,MsgType      char(5)\n\t  ,IdSession    char(50)\n\t  ,IdEventType  int\n\t  ,SessAccCount int\n\t  ,loginDate    varchar(30)\n\t  ,ThreadId     varchar(100)\n\t  ,ClientId     char(200)\n\t  ,ReqOp        int\n\t  ,Origin       varchar(3000)\n\t  ,OpParams     varchar(3000)\n\t  ,UID          varchar(100)\n\t  ,IdUser       int\n\t  ,Role         varchar(100)\n\t  ,IdRole       int\n\t  ,IdOpW        varchar(100)\n\t  ,IdCls        varchar(100)\n\t  ,IdAttr       varchar(100)\n\t  ,OpW          varchar(1000)\n\t  ,Cls          varchar(1000)\n\t  ,Attr         varchar(1000)\n\t  ,Msg          varchar(4000)\n\t  ,MsgFull      varchar(MAX)\t  \n\t  ,DateTimeC    datetime\n\t  \n\t  ,PRIMARY KEY CLUSTERED (Idz_Log)\n\t)\nEND\n/***********************************************************************************/\n";
        /// <summary>
        /// Makes the session read date strings in year-month-day order whatever the login language;
        /// the setting holds for the connection, so it has to run there before the inserts.
        /// </summary>
        private const string DateFormatScript = "SET DATEFORMAT YMD\n";
        /// <summary>
        /// A composite-format template: {1} to {6} fill Id, AppName, EventDate, Ticks, Lapse and
        /// MsgType, with {4} and {5} unquoted, so they must be numbers; {0} and {7} follow MsgType
        /// and its value with no comma of their own, so each must be empty or start with a comma,
        /// for example {0} as ,IdUser ,Role with {7} as ,5 ,'admin'; DateTimeC takes the server's
        /// GETDATE().
        /// </summary>
        private const string InsertScript = "/****************************************************/\nINSERT INTO z_Log\n(\n     Id             /* 1 */\n    ,AppName        /* 2 */\n    ,EventDate      /* 3 */\n    ,Ticks          /* 4 */\n    ,Lapse          /* 5 */\n    ,MsgType        /* 6 */\n /*****************************/\n     {0}            /* 7 */\n /*****************************/\n    ,DateTimeC \n)\nVALUES (\n  '{1}'\n ,'{2}'\n ,'{3}'\n , {4} \n , {5} \n ,'{6}'\n /*****************************/\n   {7} \n /*****************************/\n ,GETDATE() \n)\n";
        /// <summary>
        /// The message goes inside single quotes, so any quote in it must be doubled first or the
        /// statement breaks; Msg is varchar(4000), and WHERE matches the caller's Id, not the
        /// identity column.
        /// </summary>
        private const string UpdateMessageScript = "   UPDATE z_Log SET \n Msg      = '{0}'\n WHERE Id = '{1}'\n";
        /// <summary>
        /// Same shape as the message update but fills MsgFull, a varchar(MAX) column; with no
        /// earlier insert for that Id, no row changes.
        /// </summary>
        private const string UpdateFullMessageScript = "   UPDATE z_Log SET \n MsgFull  = '{0}'\n WHERE Id = '{1}'\n";
        private const string ScriptFileNameKey = "ServiceLoggerActualScriptFileName";
        /// <summary>
        /// With {0} as app and {1} as 3, the name becomes app_log_script_3.sql.
        /// </summary>
        private const string ScriptFileNameFormat = "{0}_log_script_{1}.sql";
        /// <summary>
        /// Readonly, so an instance keeps the same script path and index for its whole life.
        /// </summary>
        private readonly string scriptPath;
        private readonly int scriptIndex;
        private static readonly System.Text.RegularExpressions.Regex Pattern = new System.Text.RegularExpressions.Regex("", System.Text.RegularExpressions.RegexOptions.Singleline);
    }

    public sealed class TemplatePreprocessor
    {
        private const char Separator = '.';
        /// <summary>
        /// Three alternatives tried from left to right: a [endif] or [else] tag with optional
        /// spaces or tabs around it followed by CR LF, then [endif] with trailing blanks, then
        /// [else] with trailing blanks; so "  [endif]  \r\n" is matched whole, line ending
        /// included, by the first branch, while "[endif] x" only has "[endif] " matched by the
        /// second.
        /// </summary>
        private const string ConditionalPattern = "(( |\\t)*(\\[endif\\]|\\[else\\])(( |\\t)*)\\r\\n)|\\[endif\\](( |\\t)*)|\\[else\\](( |\\t)*)";
        private App.Core.U state;
        private readonly object syncRoot;
        private DatabaseLogger logger;
        private App.Core.y[] items;
        private bool isLoaded;
        private LogPathResolver resolver;
        private Dictionary<string, string> directives;
        /// <summary>
        /// Stack&lt;T&gt; is last-in first-out: after pushing a then b, the first pop returns b.
        /// </summary>
        private Stack<string> openBlocks;
        private Stack<string> closedBlocks;
        private string text;
        private bool preProcessDone;
        private bool fillArrayDone;
        private bool doNotSkipAction;
        /// <summary>
        /// Public and writable, so callers read the result directly and can also overwrite it.
        /// </summary>
        public string Output;
        /// <summary>
        /// Per-instance patterns, unlike the static MapRegEx and MltRegEx below, which all
        /// preprocessors share.
        /// </summary>
        private readonly System.Text.RegularExpressions.Regex firstPattern;
        private readonly System.Text.RegularExpressions.Regex secondPattern;
        private readonly System.Text.RegularExpressions.Regex thirdPattern;
        private static readonly System.Text.RegularExpressions.Regex MapRegEx = new System.Text.RegularExpressions.Regex("", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.Singleline);
        private static readonly System.Text.RegularExpressions.Regex MltRegEx = new System.Text.RegularExpressions.Regex("", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.Singleline);
        private readonly System.Text.RegularExpressions.Regex fourthPattern;
        private readonly System.Text.RegularExpressions.Regex fifthPattern;

        private class TagNode
        {
            /// <summary>
            /// Readonly, so each node keeps one list object whose contents can still grow; the int
            /// fields start at 0 and isClosed at false until set.
            /// </summary>
            private readonly List<TagNode> children;
            private string name;
            private int start;
            private int length;
            private int openStart;
            private int openEnd;
            private int closeStart;
            private int closeEnd;
            private int depth;
            private bool isClosed;
        }
    }

    public class DatabaseLogger : bm
    {
        /// <summary>
        /// Public but readonly, so callers can read these values and only a constructor can set
        /// them.
        /// </summary>
        public readonly string ConnectionString;
        public readonly string ApplicationName;
        public readonly string ServerName;
        /// <summary>
        /// The CultureInfo decides how numbers and dates become text when formatted with it, such
        /// as the decimal separator.
        /// </summary>
        public readonly System.Globalization.CultureInfo Culture;
        private DatabaseBackend backend;
        /// <summary>
        /// Two separate maps keyed by FieldKind, so the same kind can map to different text in
        /// each.
        /// </summary>
        private readonly Dictionary<App.Core.FieldKind, string> primaryFields;
        private readonly Dictionary<App.Core.FieldKind, string> secondaryFields;
    }

    public class InstanceTracker
    {
        private Guid id;
        /// <summary>
        /// Static, so one array is shared by all trackers while each instance has its own Guid; it
        /// stays null until assigned.
        /// </summary>
        private static int[] counts;
    }

    public sealed class LogPathResolver
    {
        private const string FilesPathSuffix = "_CF";
        private const string PathSuffix = "_PATH";
        private const string AppDataToken = "$$Path_App_Data$$";
        private const string ExeNameToken = "$$App_EXE_Name$$";

        /// <summary>
        /// StringCollection is a non-generic list of strings that allows duplicate and null
        /// entries.
        /// </summary>
        private readonly System.Collections.Specialized.StringCollection paths;
        /// <summary>
        /// The default comparer is case-sensitive, so names that differ only in case are separate
        /// keys.
        /// </summary>
        private readonly Dictionary<string, int> indexes;
        private readonly Dictionary<string, string> values;
        private string currentPath;
        private string rootPath;
    }

    /// <summary>
    /// Each storage backend implements this contract; BuildScript receives date and ticks already
    /// as strings, while Write takes them as object, leaving the conversion to the backend.
    /// </summary>
    public abstract class DatabaseBackend
    {
        /// <summary>
        /// Protected, so derived backends reach the owning logger directly.
        /// </summary>
        protected DatabaseLogger Logger;
        public abstract string BuildScript(string id, string application, string date, string ticks, string type, int level, string text);
        public abstract System.Data.DataSet Read();
        public abstract void Update(string id, string message, string fullMessage);
        public abstract void Write(string id, string application, object date, object ticks, string type, int level, string text);
        public abstract void Close();
    }

    public sealed class ServiceSettings : App.Core.y
    {
        private readonly Dictionary<string, string> values;
    }

    /// <summary>
    /// Plain public fields for the server, database, credentials and table; all start null.
    /// </summary>
    public class LoggingConfig
    {
        public string Server;
        public string Database;
        public string User;
        public string Password;
        public string Table;
    }

    public class SqlLogWriter : INamed
    {
        private string name;
        private string element;
    }

    internal class NativeCache
    {
        /// <summary>
        /// Static and internal, so the two maps are shared across the assembly and stay null until
        /// some code creates them.
        /// </summary>
        internal static Dictionary<string, int> ErrorCodes;
        internal static Dictionary<string, int> WarningCodes;

        /// <summary>
        /// Explicit layout requires a FieldOffset on every field, Pack = 1 sets byte alignment, and
        /// Size = 64 fixes the unmanaged size at 64 bytes even with no fields declared.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1, Size = 64)]
        private struct PackedBlock
        {
        }
    }

    public class LogEventBase
    {
        protected string Category;
        protected SocketBase Context;
        internal string Message;

        #region events

        /// <summary>
        /// Does nothing here and can be overridden; the default for s comes from the declaration
        /// seen by the caller's static type, so an override with another default does not change
        /// calls made through a LogEventBase reference.
        /// </summary>
        public virtual void PingConceptExplorer(string s = null) { }
        #endregion
    }

    /// <summary>
    /// Adds nothing of its own; LogEventDerivedTwo derives from it, forming a three-level chain
    /// under LogEventBase.
    /// </summary>
    public class LogEventDerivedOne : LogEventBase
    {
    }

    public class LogEventDerivedTwo : LogEventDerivedOne
    {
    }

    public class LogEventDerivedThree : LogEventBase
    {
    }

    /// <summary>
    /// Sits two levels below LogEventBase, through LogEventDerivedThree, and adds a Detail string.
    /// </summary>
    public class ClassicLogEvent : LogEventDerivedThree
    {
        protected string Detail;
    }

    /// <summary> Names and defaults of the communication settings </summary>
    public sealed class CommConfigNames
    {
        /// <summary>
        /// Const values are copied into each assembly that uses them at compile time, so changing
        /// one needs those assemblies rebuilt.
        /// </summary>
        public const string SectionName = "CommConfig";
        public const string ServerKey = "Server";
        public const string DefaultHost = "localhost";
        public const string PortKey = "Port";
        /// <summary>
        /// Lies within the valid TCP port range of 0 to 65535.
        /// </summary>
        public const int DefaultPort = 43899;
        public const string ReceiveBufferKey = "FileReceiveTransmissionBuffer";
        /// <summary>
        /// 1024000 bytes is 1000 times 1024, that is 1000 KiB; the send buffer default below is the
        /// same size.
        /// </summary>
        public const int DefaultReceiveBuffer = 1024000;
        public const string SendBufferKey = "FileSendTransmissionBuffer";
        public const int DefaultSendBuffer = 1024000;
        /// <summary> Local folder for sending and receiving files </summary>
        public const string ReceiveFolder = "recfile";
    }

    public abstract class NetworkAbstraction : IDisposableScope, IScopeRegistry
    {
        public abstract void Register(Dictionary<string, Type> types);

        /// <summary>
        /// The single object parameter matches the shape of WaitCallback and TimerCallback, so the
        /// method can be passed where those delegates are expected.
        /// </summary>
        public void Notify(object state)
        {
        }
    }

    /// <summary> Base class for socket communications </summary>
    public class SocketBase
    {
        /// <summary>
        /// CR followed by LF; StreamWriter.NewLine defaults to Environment.NewLine, which is LF
        /// alone on Unix-like systems, so lines end with this only when it is set on the writer or
        /// written explicitly.
        /// </summary>
        private const string LineTerminator = "\r\n";
        public readonly string Id;
        /// <summary>
        /// Readonly, so the socket is fixed for the object's life, while Stream, Reader and Writer
        /// are public fields any caller can replace.
        /// </summary>
        protected readonly System.Net.Sockets.Socket Socket;
        protected readonly IScopeRegistry Handler;
        protected readonly Dictionary<string, Type> Types;
        protected string Name;
        protected string Address;
        private readonly object syncRoot;
        public System.Net.Sockets.NetworkStream Stream;
        public System.IO.StreamReader Reader;
        public System.IO.StreamWriter Writer;
        internal bool IsConnected;
        private bool isShutDown;
    }

    /// <summary>
    /// Derives from Exception directly, so catch blocks for Exception also catch it.
    /// </summary>
    internal class ConnectionException : Exception
    {
    }

    public sealed class ClientSocket : SocketBase
    {
    }

    public sealed class TcpSession : SocketBase
    {
        private int attempts;
        private string format;
        private System.Net.Sockets.TcpClient client;
    }

    public class ConnectionBase
    {
        /// <summary>
        /// Readonly, so the connection is fixed at construction, while IsReady, IsBusy and Status
        /// are public and writable by any caller.
        /// </summary>
        protected readonly SocketBase Connection;
        protected int Retries;
        public bool IsReady;
        public bool IsBusy;
        public string Status;
    }

    public class FileTransferCoordinator
    {
        private int id;
        private string name;
        private TcpSession session;
        protected string Path;
        private IScopeRegistry handler;
        /// <summary>
        /// Readonly, so whether this coordinator sends or receives is fixed once constructed.
        /// </summary>
        private readonly bool isSender;
    }

    public class ReceiverConnection : ConnectionBase
    {
    }

    /// <summary> Receives files over a socket connection </summary>
    public class FileReceiver : ConnectionBase
    {
        private const string ReceiveKey = "sydanoSSFilesRec";
        private byte[] buffer;
        private System.IO.FileStream fileStream;
        /// <summary>
        /// Stored as double, so a ratio transferred / totalSize divides in floating point: 512000
        /// of 1024000 gives 0.5, not the 0 of integer division.
        /// </summary>
        private double totalSize;
        private double transferred;
        private string fileName;
        /// <summary>
        /// AsyncCallback takes an IAsyncResult, the delegate shape that BeginWrite on a FileStream
        /// expects.
        /// </summary>
        private AsyncCallback writeCallback;
    }

    public sealed class ServerListener
    {
        /// <summary>
        /// Ends with a space, so an appended value stays separated, as in "Listener Socket: 43899".
        /// </summary>
        private const string lit_ListenerSocket = "Listener Socket: ";
        private readonly int port;
        private int id;
        /// <summary>
        /// Maps names to types with the default case-sensitive comparer.
        /// </summary>
        private readonly Dictionary<string, Type> dictObjects;
        private readonly IScopeRegistry handler;
        private System.Net.Sockets.Socket socket;
    }
}
