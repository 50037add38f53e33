using App.Access;
using App.Caches;
using App.Contracts;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace App.Access
{
    /// <summary>
    /// Each regex is built once per AppDomain and shared by every caller. Regex matching is safe
    /// from many threads at once. If any constructor call here throws, the type stays unusable for
    /// the rest of the process with TypeInitializationException.
    /// </summary>
    public sealed class PatternCache
    {
        private static readonly Regex Pattern1;

        private static readonly Regex Pattern2;

        private static readonly Regex Pattern3;

        private static readonly Regex Pattern4;

        private static readonly Regex Pattern5;

        private static readonly Regex Pattern6;

        static PatternCache()
        {
            global::Q.X();
            // Multiline makes ^ and $ match at every line break, and Singleline lets '.' match \r
            // and \n, so one match can span several lines.
            Pattern1 = new Regex(RoleCache.bam(775352432, 2084464188, 940059774), RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Singleline);
            Pattern2 = new Regex(RoleCache.bam(1199081161, 2084464320, 940059774), RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Singleline);
            Pattern3 = new Regex(RoleCache.bam(1498100858, 2084464260, 940059774), RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Singleline);
            Pattern4 = new Regex(RoleCache.bam(1178206114, 2084464454, 940059772), RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Singleline);
            Pattern5 = new Regex(RoleCache.bam(814019078, 2084464392, 940059772), RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Singleline);
            Pattern6 = new Regex(RoleCache.bam(1287804289, 2084464420, 940059750), RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Singleline);
        }
    }
    /// <summary>
    /// The const keys are copied into calling assemblies at compile time, so changing one means
    /// rebuilding every consumer. Reading a const never runs the static constructor; only the
    /// ResourceTextNN fields do.
    /// </summary>
    public class ResourceKeys
    {
        public const string IdKey = "id";

        public const string AttrKey = "attr";

        public const string AttrNameKey = "attrname";

        /// <summary>
        /// The suffix after the underscore is part of the key and must be matched exactly.
        /// </summary>
        public const string AttrLabelKey = "attrlabel_s";

        public const string AttrHintKey = "attrhint_s";

        public const string AttrRequiredMessageKey = "attrreqmsg_s";

        public const string AttrFormatKey = "attrformato";

        public const string CmdKey = "cmd";

        public const string CmdLabelKey = "cmdlabel_s";

        public const string CmdHintKey = "cmdhint_s";

        public const string CmdIconClassKey = "cmdiconcls_s";

        public const string CmdIsGroupKey = "cmdisgroup_b";

        public const string CategoryKey = "cat";

        public const string CategoryLabelKey = "catlabel_s";

        public const string ControlKey = "cc";

        public const string ControlTitleKey = "cctitle_s";

        public const string ControlHintKey = "cchint_s";

        public const string ControlIdKey = "ccid";

        public const string OperationKey = "opw";

        public const string OperationTitleKey = "opwtitle_s";

        public const string OperationHintKey = "opwhint_s";

        public static readonly string ResourceText01;

        public static readonly string ResourceText02;

        public static readonly string ResourceText03;

        public static readonly string ResourceText04;

        public static readonly string ResourceText05;

        public static readonly string ResourceText06;

        public static readonly string ResourceText07;

        public static readonly string ResourceText08;

        public static readonly string ResourceText09;

        public static readonly string ResourceText10;

        public static readonly string ResourceText11;

        public static readonly string ResourceText12;

        public static readonly string ResourceText13;

        public static readonly string ResourceText14;

        public static readonly string ResourceText15;

        public static readonly string ResourceText16;

        public static readonly string ResourceText17;

        public static readonly string ResourceText18;

        public static readonly string ResourceText19;

        public static readonly string ResourceText20;

        public static readonly string ResourceText21;

        public static readonly string ResourceText22;

        public static readonly string ResourceText23;

        public static readonly string ResourceText24;

        public static readonly string ResourceText25;

        public static readonly string ResourceText26;

        public static readonly string ResourceText27;

        public static readonly string ResourceText28;

        public static readonly string ResourceText29;

        public static readonly string ResourceText30;

        public static readonly string ResourceText31;

        public static readonly string ResourceText32;

        public static readonly string ResourceText33;

        public static readonly string ResourceText34;

        public static readonly string ResourceText35;

        public static readonly string ResourceText36;

        public static readonly string ResourceText37;

        public static readonly string ResourceText38;

        public static readonly string ResourceText39;

        public static readonly string ResourceText40;

        public static readonly string ResourceText41;

        public static readonly string ResourceText42;

        public static readonly string ResourceText43;

        /// <summary>
        /// The ResourceTextNN fields are static readonly, so, unlike the consts above, their values
        /// are read at run time.
        /// </summary>
        static ResourceKeys()
        {
            global::Q.X();
            ResourceText01 = ConfigCache.baj(1144993323, 1999883196, 582194447);
            ResourceText02 = ConfigCache.baj(451931640, 1999883192, 582194447);
            ResourceText03 = ConfigCache.baj(1750729505, 1999883190, 582194441);
            ResourceText04 = ConfigCache.baj(1819884785, 1999883356, 582194449);
            ResourceText05 = ConfigCache.baj(529388481, 1999883330, 582194449);
            ResourceText06 = ConfigCache.baj(1533417588, 1999883366, 582194455);
            ResourceText07 = ConfigCache.baj(140831428, 1999883274, 582194455);
            ResourceText08 = ConfigCache.baj(1504301660, 1999883310, 582194455);
            ResourceText09 = ConfigCache.baj(747172380, 1999883478, 582194451);
            ResourceText10 = ConfigCache.baj(1577089872, 1999883518, 582194451);
            ResourceText11 = ConfigCache.baj(2031872598, 1999883420, 582194473);
            ResourceText12 = ConfigCache.baj(1292169445, 1999883394, 582194449);
            ResourceText13 = ConfigCache.baj(1293115677, 1999883436, 582194461);
            ResourceText14 = ConfigCache.baj(762442967, 1999883602, 582194449);
            ResourceText15 = ConfigCache.baj(1835515513, 1999883640, 582194449);
            ResourceText16 = ConfigCache.baj(400889152, 1999883548, 582194455);
            ResourceText17 = ConfigCache.baj(1758733867, 1999883520, 582194455);
            ResourceText18 = ConfigCache.baj(1102339276, 1999883558, 582194449);
            ResourceText19 = ConfigCache.baj(1924502177, 1999883728, 582194461);
            ResourceText20 = ConfigCache.baj(328345142, 1999883764, 582194455);
            ResourceText21 = ConfigCache.baj(780000698, 1999883674, 582194449);
            ResourceText22 = ConfigCache.baj(253842950, 1999883700, 582194477);
            ResourceText23 = ConfigCache.baj(624776883, 1999883854, 582194477);
            ResourceText24 = ConfigCache.baj(141198007, 1999883894, 582194451);
            ResourceText25 = ConfigCache.baj(1272173180, 1999883876, 582194457);
            ResourceText26 = ConfigCache.baj(1166579395, 1999883788, 582194451);
            ResourceText27 = ConfigCache.baj(1747643833, 1999883822, 582194453);
            ResourceText28 = ConfigCache.baj(1543499228, 1999883970, 582194471);
            ResourceText29 = ConfigCache.baj(1871940780, 1999883926, 582194471);
            ResourceText30 = ConfigCache.baj(1740747656, 1999883948, 582194465);
            ResourceText31 = ConfigCache.baj(1695715933, 1999884096, 582194471);
            ResourceText32 = ConfigCache.baj(146419362, 1999884142, 582194457);
            ResourceText33 = ConfigCache.baj(1519735728, 1999884050, 582194455);
            ResourceText34 = ConfigCache.baj(889848533, 1999884090, 582194451);
            ResourceText35 = ConfigCache.baj(211622263, 1999884082, 582194435);
            ResourceText36 = ConfigCache.baj(44980693, 1999884252, 582194461);
            ResourceText37 = ConfigCache.baj(965216562, 1999884230, 582194461);
            ResourceText38 = ConfigCache.baj(1263069711, 1999884286, 582194435);
            ResourceText39 = ConfigCache.baj(2146886216, 1999884280, 582194445);
            ResourceText40 = ConfigCache.baj(264102066, 1999884274, 582194445);
            ResourceText41 = ConfigCache.baj(74310696, 1999884268, 582194445);
            ResourceText42 = ConfigCache.baj(949098632, 1999884262, 582194445);
            ResourceText43 = ConfigCache.baj(1290645229, 1999884190, 582194435);
        }
    }
    /// <summary>
    /// This is a value type, so assigning it copies Label and the Encoding reference; changing the
    /// copy leaves the original as it was.
    /// </summary>
    public struct TextSettings
    {
        public string Label;

        public System.Text.Encoding TextEncoding;
    }
    public sealed class Latin1Text
    {
        private static readonly System.Text.Encoding Latin1Encoding;

        static Latin1Text()
        {
            global::Q.X();
            // Code page 28591 is ISO-8859-1. Byte values 0–255 map to the same code points, so any
            // byte sequence round trips (0xE9 <-> U+00E9). Characters above U+00FF encode as '?'
            // under the default replacement fallback.
            Latin1Encoding = System.Text.Encoding.GetEncoding(28591);
        }

        private sealed class SettingsMap
        {
            public System.Collections.IDictionary Entries;

            public bool IsEnabled;

            public bool IsReadOnly;
        }

        private sealed class ItemList
        {
            public System.Collections.IList Items;
        }

        private sealed class ValueList
        {
            public System.Collections.IList Values;
        }

        private sealed class ValueMap
        {
            public System.Collections.IDictionary Map;
        }
    }
    public class HelperBase
    {
    }
    public sealed class CommonHelper
    {
    }
    public sealed class Defaults
    {
    }
    public static class SystemInfo
    {
        public static readonly string LineSeparator;

        public static readonly string OsVersion;

        public static readonly string RuntimeInfo;

        static SystemInfo()
        {
            global::Q.X();
            // These values are captured once at type initialization and are not refreshed.
            LineSeparator = Environment.NewLine;
            OsVersion = Environment.OSVersion.VersionString;
            // On .NET Framework 4.5 Environment.Version gives the CLR version (4.0.x), not the
            // framework release number.
            RuntimeInfo = StyleCache.bbb(1866582609, 355432218, 887532038) + Environment.Version;
        }
    }
    public class HandlerRegistry
    {
        /// <summary>
        /// Dictionary is not safe for concurrent writers; registrations from several threads must
        /// be serialized.
        /// </summary>
        private static Dictionary<string, Action> handlers;

        static HandlerRegistry()
        {
            global::Q.X();
            handlers = new Dictionary<string, Action>();
        }
    }
    public static class Extensions
    {
        private sealed class NamedValue
        {
            public string Name;

            public string Value;

            public bool IsSet;
        }
    }
    public static class SqlText
    {
        /// <summary>
        /// This closes the current T-SQL string literal, appends CR and LF, and reopens the
        /// literal. It is valid only inside single quotes: 'a' + CHAR(13) + CHAR(10) + 'b' yields
        /// a, a line break, then b.
        /// </summary>
        private const string LineBreakLiteral = "' + CHAR(13) + CHAR(10) + '";

        private sealed class SourcePair
        {
            public string First;

            public string Second;
        }

        private sealed class TargetPair
        {
            public string Left;

            public string Right;
        }

        private sealed class KeyPair
        {
            public string Key;

            public string Text;
        }
    }
    public sealed class ReplacementTables
    {
        private static readonly Dictionary<string, string> replacements;

        private static readonly Dictionary<string, Localizer> localizers;

        static ReplacementTables()
        {
            global::Q.X();
            localizers = new Dictionary<string, Localizer>();
            replacements = new Dictionary<string, string>();
            // Assigning through the indexer overwrites an existing key instead of throwing as Add
            // would, so a repeated key keeps the last value.
            replacements[AuditCache.bbq(1334142597, 1667176820, 1727742301)] = AuditCache.bbq(511659859, 1667176810, 1727742301);
            replacements[AuditCache.bbq(374116525, 1667176806, 1727742295)] = AuditCache.bbq(490714518, 1667176724, 1727742301);
            replacements[AuditCache.bbq(384413686, 1667176718, 1727742297)] = AuditCache.bbq(1626693935, 1667176764, 1727742301);
            replacements[AuditCache.bbq(593808257, 1667176760, 1727742295)] = AuditCache.bbq(664359155, 1667176754, 1727742297);
            replacements[AuditCache.bbq(2019452496, 1667176740, 1727742297)] = AuditCache.bbq(292574721, 1667176926, 1727742297);
        }
    }
    public static class Format
    {
    }
    public sealed class Scheduler
    {
        private sealed class WorkItem
        {
            public ThreadStart Callback;

            public int Retries;

            public string Label;
        }
    }
    public static class Guard
    {
    }
    public class Factory
    {
    }
    public struct ConnectionInfo
    {
        public string Host;

        /// <summary>
        /// The port is held as text and must parse into 0–65535 before use.
        /// </summary>
        public string Port;

        public string UserName;

        public string Password;
    }
}
namespace App.Contracts
{
    public struct KeyEntry
    {
        public string Key;

        public int Index;
    }
    public struct SourceText
    {
        public ItemSize Source;

        public string Text;
    }
    public class ScriptTemplate : bm
    {
    }
    public class LogWatcher
    {
        private readonly string folderPath;

        private FileSystemWatcher watcher;
    }
    public sealed class LogFile
    {
        private string fileName;

        private bool isOpen;

        private PageSizeOption option;

        private long size;

        private Identity identity;

        internal LogWriter Output;

        private bool isEnabled;

        private bool isClosed;

        private int counter;

        private string lastMessage;
    }
    internal sealed class LogWriter
    {
        /// <summary>
        /// Both extensions are the same, so active and rolled files can only be told apart by name.
        /// </summary>
        private const int MaxFileSize = 1000000;

        private const string LogExtension = ".log";

        private const string ArchiveExtension = ".log";

        private readonly Queue<string> pendingLines;

        private readonly Queue<string> writeQueue;

        private PageSizeOption option;

        private string fileName;

        internal string FolderPath;

        private Thread writerThread;

        private Thread monitorThread;

        private string prefix;

        private string currentPath;

        private string appName;

        private int fileIndex;

        private Action<string> errorHandler;

        private bool stopping;
    }
    public sealed class SqlScriptBuilder
    {
        /// <summary>
        /// The IF NOT EXISTS guard (xtype 'U' = user table) makes the script safe to run on every
        /// start. Column widths are fixed here, so values longer than them (Msg 4000, Origin and
        /// OpParams 3000) fail with a truncation error under default ANSI_WARNINGS, not silently.
        /// </summary>
        private const string CreateTableScript = "/***********************************************************************************/\n/* Prepare DB objects for LOGs */\nIF NOT EXISTS(SELECT * FROM sysobjects WHERE name = 'z_Log' and xtype = 'U')\nBEGIN\t\n\tCREATE TABLE z_Log\n\t(\n\t   Idz_Log int IDENTITY(1,1) NOT NULL\n\t  ,Id           varchar(50)\n\t  ,AppName      varchar(200)\n\t  ,EventDate    datetime\n\t  ,Ticks        bigint\n\t  ,Lapse        bigint\n\t  ,MsgType      char(5)\n\t  ,IdSession    char(50)\n\t  ,IdEventType  int\n\t  ,SessAccCount int\n\t  ,loginDate    varchar(30)\n\t  ,ThreadId     varchar(100)\n\t  ,ClientId     char(200)\n\t  ,ReqOp        int\n\t  ,Origin       varchar(3000)\n\t  ,OpParams     varchar(3000)\n\t  ,UID          varchar(100)\n\t  ,IdUser       int\n\t  ,Role         varchar(100)\n\t  ,IdRole       int\n\t  ,IdOpW        varchar(100)\n\t  ,IdCls        varchar(100)\n\t  ,IdAttr       varchar(100)\n\t  ,OpW          varchar(1000)\n\t  ,Cls          varchar(1000)\n\t  ,Attr         varchar(1000)\n\t  ,Msg          varchar(4000)\n\t  ,MsgFull      varchar(MAX)\t  \n\t  ,DateTimeC    datetime\n\t  \n\t  ,PRIMARY KEY CLUSTERED (Idz_Log)\n\t)\nEND\n/***********************************************************************************/\n";

        /// <summary>
        /// This makes quoted date literals such as EventDate parse as year-month-day whatever the
        /// session language, so dates must be formatted in that order.
        /// </summary>
        private const string DateFormatScript = "SET DATEFORMAT YMD\n";

        /// <summary>
        /// Fed to string.Format. {0} and {7} are inserted straight after ",MsgType" and its value,
        /// so each must be empty or start with a comma. {1},{2},{3},{6} sit inside quotes, so
        /// embedded single quotes must be doubled; {4} and {5} are unquoted and must be numeric.
        /// DateTimeC comes from the server clock, not the client.
        /// </summary>
        private const string InsertScript = "/****************************************************/\nINSERT INTO z_Log\n(\n     Id             /* 1 */\n    ,AppName        /* 2 */\n    ,EventDate      /* 3 */\n    ,Ticks          /* 4 */\n    ,Lapse          /* 5 */\n    ,MsgType        /* 6 */\n /*****************************/\n     {0}            /* 7 */\n /*****************************/\n    ,DateTimeC \n)\nVALUES (\n  '{1}'\n ,'{2}'\n ,'{3}'\n , {4} \n , {5} \n ,'{6}'\n /*****************************/\n   {7} \n /*****************************/\n ,GETDATE() \n)\n";

        /// <summary>
        /// Id is neither unique nor a key, so this updates every row carrying the same Id.
        /// </summary>
        private const string UpdateMessageScript = "   UPDATE z_Log SET \n Msg      = '{0}'\n WHERE Id = '{1}'\n";

        private const string UpdateFullMessageScript = "   UPDATE z_Log SET \n MsgFull  = '{0}'\n WHERE Id = '{1}'\n";

        private const string ScriptFileNameKey = "ServiceLoggerActualScriptFileName";

        /// <summary>
        /// For example, "Billing" and 3 give "Billing_log_script_3.sql".
        /// </summary>
        private const string ScriptFileNameFormat = "{0}_log_script_{1}.sql";

        private readonly string appName;

        private readonly int maxLength;

        private static readonly Regex cleanupPattern;

        static SqlScriptBuilder()
        {
            global::Q.X();
            // Singleline only: '.' crosses line breaks, but ^ and $ anchor to the whole text and
            // matching is case-sensitive.
            cleanupPattern = new Regex(PriceCache.bez(1483715198, 1971082413, 462316790), RegexOptions.Singleline);
        }
    }
    public sealed class TemplateProcessor
    {
        private const char Separator = '.';

        /// <summary>
        /// Alternatives are tried left to right. The first removes a tag that is alone on its line
        /// together with its leading blanks and CRLF, so no empty line is left. Only \r\n is
        /// consumed: a tag followed by a bare \n falls to the later branches, and the \n stays.
        /// </summary>
        private const string ConditionalTagPattern = "(( |\\t)*(\\[endif\\]|\\[else\\])(( |\\t)*)\\r\\n)|\\[endif\\](( |\\t)*)|\\[else\\](( |\\t)*)";

        private W settings;

        /// <summary>
        /// The instance fields below hold parse state, so one processor should not run two
        /// templates at once.
        /// </summary>
        private readonly object syncRoot;

        private Localizer localizer;

        private bm[] templates;

        private bool loaded;

        private PathResolver pathResolver;

        private Dictionary<string, string> variables;

        private Stack<string> conditionStack;

        private Stack<string> blockStack;

        private string currentText;

        private bool inCondition;

        private bool skipping;

        private bool hasElse;

        public string Output;

        private readonly Regex variablePattern;

        private readonly Regex includePattern;

        private readonly Regex conditionPattern;

        /// <summary>
        /// These two patterns are static and shared across instances; the others are per instance.
        /// </summary>
        private static readonly Regex tokenPattern;

        private static readonly Regex blockPattern;

        private readonly Regex elsePattern;

        private readonly Regex endPattern;

        static TemplateProcessor()
        {
            global::Q.X();
            tokenPattern = new Regex(Bootstrapper.bfi(1961843706, 359024504, 221702738), RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Singleline);
            blockPattern = new Regex(Bootstrapper.bfi(237535592, 359024396, 221702706), RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Singleline);
        }

        private class TemplateNode
        {
            private readonly List<TemplateNode> children;

            private string text;

            private int start;

            private int length;

            private int line;

            private int column;

            private int innerStart;

            private int innerEnd;

            private int level;

            private bool isClosed;
        }
    }
    public class Localizer : bo
    {
        public readonly string Key;

        public readonly string DisplayName;

        public readonly string Code;

        public readonly CultureInfo Culture;

        private Database database;

        /// <summary>
        /// The references are readonly, but the dictionaries themselves can still be changed.
        /// </summary>
        private readonly Dictionary<TextEncodingKind, string> texts;

        private readonly Dictionary<TextEncodingKind, string> defaultTexts;
    }
    public class Identity
    {
        private Guid id;

        private static int[] codes;
    }
    public sealed class PathResolver
    {
        private const string ConfigSuffix = "_CF";

        private const string PathSuffix = "_PATH";

        private const string AppDataToken = "$$Path_App_Data$$";

        private const string ExeNameToken = "$$App_EXE_Name$$";

        private readonly StringCollection searchPaths;

        private readonly Dictionary<string, int> indexes;

        private readonly Dictionary<string, string> paths;

        private string basePath;

        private string exeName;
    }
    public abstract class Database
    {
        protected Localizer Localizer;

        public abstract string ExecuteScalar(string source, string command, string parameter1, string parameter2, string parameter3, int timeout, string context);

        public abstract DataSet ExecuteDataSet();

        public abstract void ExecuteScript(string source, string script, string context);

        public abstract void ExecuteCommand(string source, string command, object parameter1, object parameter2, string parameter3, int timeout, string context);

        public abstract void Close();
    }
    public sealed class HeaderSet : bm
    {
        private readonly Dictionary<string, string> headers;
    }
    public class ServiceSettings
    {
        public string Name;

        public string Value;

        public string Kind;

        public string Source;

        public string Target;
    }
    public class NamedMessage : ITitled
    {
        private string title;

        private string message;
    }
    internal class Tables
    {
        internal static Dictionary<string, int> Codes;

        internal static Dictionary<string, int> Sizes;

        /// <summary>
        /// Explicit layout with Size = 64 fixes the struct at exactly 64 bytes even with no fields.
        /// Any field added needs a FieldOffset and must fit inside those bytes.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1, Size = 64)]
        private struct FixedBuffer
        {
        }
    }
    public class DefaultService : ServiceBase
    {
    }
    public class ServiceBase
    {
        protected string ServiceName;

        protected Connection Connection;

        internal string Status;

        /// <summary>
        /// The default null is compiled into each call site, so changing it needs callers rebuilt.
        /// The base body is empty, so overrides need not call it.
        /// </summary>
        public virtual void Initialize(string value = null)
        {
        }
    }
    public class FileService : ServiceBase
    {
    }
    public class ExtendedService : DefaultService
    {
    }
    public class ExtendedFileService : FileService
    {
        protected string FilePath;
    }
    public sealed class ConnectionDefaults
    {
        public const string ConfigSectionName = "CommConfig";

        public const string ServerKey = "Server";

        public const string DefaultHost = "localhost";

        public const string PortKey = "Port";

        /// <summary>
        /// Must stay within 1–65535. Values below 1024 usually need elevated rights to bind.
        /// </summary>
        public const int DefaultPort = 43899;

        public const string ReceiveBufferKey = "FileReceiveTransmissionBuffer";

        /// <summary>
        /// 1024000 bytes is 1000 KiB (1024000 / 1024), not 1 MiB (1048576).
        /// </summary>
        public const int DefaultReceiveBufferSize = 1024000;

        public const string SendBufferKey = "FileSendTransmissionBuffer";

        public const int DefaultSendBufferSize = 1024000;

        public const string ReceiveFileCommand = "recfile";
    }
    public abstract class MessageHandlerBase : IFlagHolder, IDictionaryFlags
    {
        /// <summary>
        /// Overload resolution picks this abstract overload for a Dictionary&lt;string, Type&gt;
        /// argument and also for a bare null, because it is more specific than object.
        /// </summary>
        public abstract void Initialize(Dictionary<string, Type> typeMap);

        public void Initialize(object value)
        {
        }
    }
    public class Connection
    {
        /// <summary>
        /// StreamReader.ReadLine accepts \n, \r or \r\n, but lines written with this terminator
        /// always end in \r\n.
        /// </summary>
        private const string LineTerminator = "\r\n";

        public readonly string Address;

        protected readonly Socket ClientSocket;

        protected readonly IDictionaryFlags Serializer;

        protected readonly Dictionary<string, Type> TypeMap;

        protected string Token;

        protected string SessionId;

        private readonly object syncRoot;

        /// <summary>
        /// These stream fields are public and mutable, so callers can replace them under the
        /// connection.
        /// </summary>
        public NetworkStream NetworkStream;

        public StreamReader Reader;

        public StreamWriter Writer;

        internal bool IsConnected;

        private bool disposed;
    }
    internal class ConnectionException : Exception
    {
    }
    public sealed class ServerConnection : Connection
    {
    }
    public sealed class ClientConnection : Connection
    {
        private int port;

        private string host;

        private TcpClient client;
    }
    public class Session
    {
        protected readonly Connection Connection;

        protected int Retries;

        public bool IsActive;

        public bool IsPaused;

        public string Name;
    }
    public class ConnectionManager
    {
        private int port;

        private string host;

        private ClientConnection client;

        protected string Label;

        private IDictionaryFlags serializer;

        private readonly bool isServer;
    }
    public class ServerSession : Session
    {
    }
    public class FileReceiver : Session
    {
        private const string ReceiveFolderName = "sydanoSSFilesRec";

        private byte[] buffer;

        private FileStream fileStream;

        /// <summary>
        /// Doubles hold whole byte counts exactly up to 2^53, so counts stay exact. Dividing
        /// received by total gives progress, e.g. 512000 / 1024000 = 0.5. A zero total yields NaN
        /// or Infinity instead of throwing.
        /// </summary>
        private double receivedBytes;

        private double totalBytes;

        private string fileName;

        private AsyncCallback receiveCallback;
    }
    public sealed class Listener
    {
        /// <summary>
        /// The trailing space separates the prefix from the message that follows it.
        /// </summary>
        private const string LogPrefix = "Listener Socket: ";

        private readonly int port;

        private int connectionCount;

        private readonly Dictionary<string, Type> typeMap;

        private readonly IDictionaryFlags serializer;

        private Socket socket;
    }
    /// <summary>
    /// Only syncRoot is created during type initialization; entries stays null until assigned, so
    /// readers must allow for null.
    /// </summary>
    internal static class ErrorMessages
    {
        private static readonly object syncRoot;

        private static Dictionary<int, string> entries;

        static ErrorMessages()
        {
            global::Q.X();
            syncRoot = new object();
        }
    }
    /// <summary>
    /// Same shape as ErrorMessages: entries starts null.
    /// </summary>
    internal static class WarningMessages
    {
        private static readonly object syncRoot;

        private static Dictionary<int, string> entries;

        static WarningMessages()
        {
            global::Q.X();
            syncRoot = new object();
        }
    }
    internal static class InfoMessages
    {
        private static readonly object syncRoot;

        private static Dictionary<int, string> entries;

        static InfoMessages()
        {
            global::Q.X();
            syncRoot = new object();
        }
    }
    internal static class DebugMessages
    {
        private static readonly object syncRoot;

        private static Dictionary<int, string> entries;

        static DebugMessages()
        {
            global::Q.X();
            syncRoot = new object();
        }
    }
    internal static class TraceMessages
    {
        private static readonly object syncRoot;

        private static Dictionary<int, string> entries;

        static TraceMessages()
        {
            global::Q.X();
            syncRoot = new object();
        }
    }
    internal static class NoticeMessages
    {
        private static readonly object syncRoot;

        private static Dictionary<int, string> entries;

        static NoticeMessages()
        {
            global::Q.X();
            syncRoot = new object();
        }
    }
    internal static class AlertMessages
    {
        private static readonly object syncRoot;

        private static Dictionary<int, string> entries;

        static AlertMessages()
        {
            global::Q.X();
            syncRoot = new object();
        }
    }
    internal static class FatalMessages
    {
        private static readonly object syncRoot;

        private static Dictionary<int, string> entries;

        static FatalMessages()
        {
            global::Q.X();
            syncRoot = new object();
        }
    }
    internal static class StatusMessages
    {
        private static readonly object syncRoot;

        private static Dictionary<int, string> entries;

        static StatusMessages()
        {
            global::Q.X();
            syncRoot = new object();
        }
    }
}
namespace App.Caches
{
    /// <summary>
    /// As with the message tables, entries starts null and only syncRoot exists after type
    /// initialization.
    /// </summary>
    internal static class ResultCache
    {
        private static readonly object syncRoot;

        private static Dictionary<int, string> entries;

        static ResultCache()
        {
            global::Q.X();
            syncRoot = new object();
        }
    }
    internal static class ParseCache
    {
        private static readonly object syncRoot;

        private static Dictionary<int, string> entries;

        static ParseCache()
        {
            global::Q.X();
            syncRoot = new object();
        }
    }
    internal static class FormatCache
    {
        private static readonly object syncRoot;

        private static Dictionary<int, string> entries;

        static FormatCache()
        {
            global::Q.X();
            syncRoot = new object();
        }
    }
    internal static class LookupCache
    {
        private static readonly object syncRoot;

        private static Dictionary<int, string> entries;

        static LookupCache()
        {
            global::Q.X();
            syncRoot = new object();
        }
    }
    internal static class ValueCache
    {
        private static readonly object syncRoot;

        private static Dictionary<int, string> entries;

        static ValueCache()
        {
            global::Q.X();
            syncRoot = new object();
        }
    }
    internal static class TextCache
    {
        private static readonly object syncRoot;

        private static Dictionary<int, string> entries;

        static TextCache()
        {
            global::Q.X();
            syncRoot = new object();
        }
    }
}
