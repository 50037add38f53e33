// Stand-in for the IIS 5/6 metabase (the store behind ADSI's IIS:// provider and the W3SVC service on Windows),
// written from the calls of 008_NETIISTool/src/IISManager.cs. The metabase is an XML file (MetaBase.xml): its path
// is IIS_METABASE_PATH, else MetaBase.xml beside the program. Each <Key Name Class> is a metabase key and its other
// attributes the properties set on it; <Service Name Status> holds a Windows service's state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace System.DirectoryServices
{
    internal static class Metabase
    {
        // Properties each key class has, with their type (b = bool, i = int, s = string). A property the class
        // lacks can't be read; one the key doesn't set is inherited from its ancestors, else its type's default.
        static readonly string web = "AccessRead:b AccessWrite:b AccessExecute:b AccessScript:b AuthAnonymous:b AuthNTLM:b " +
            "EnableDefaultDoc:b EnableDirBrowsing:b DefaultDoc:s AspEnableParentPaths:b AppPoolId:s AppRoot:s AppIsolated:i";
        static readonly Dictionary<string, string> schema = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "IIsWebService", web },
            { "IIsWebServer", web + " ServerComment:s ServerBindings:s" },
            { "IIsWebVirtualDir", web + " Path:s" },
            { "IIsApplicationPools", "AppPoolAutoStart:b" },
            { "IIsApplicationPool", "AppPoolAutoStart:b AppPoolState:i" },
            { "IIsFilters", "FilterLoadOrder:s" },
            { "IIsWebInfo", "" },
        };

        public const int MD_APPPOOL_STATE_STARTED = 2;
        public const int MD_APPPOOL_STATE_STOPPED = 4;

        public static string FileName
        {
            get
            {
                string lFile = Environment.GetEnvironmentVariable("IIS_METABASE_PATH");
                return string.IsNullOrEmpty(lFile) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MetaBase.xml") : lFile;
            }
        }

        public static XDocument Load()
        {
            return XDocument.Load(FileName);
        }

        public static void Save(XDocument aDoc)
        {
            aDoc.Save(FileName);
        }

        public static COMException Error(uint aHResult, string aMessage)
        {
            return new COMException(aMessage, unchecked((int)aHResult));
        }

        public static bool IsLocal(string aServer)
        {
            string[] lNames = { "localhost", ".", "127.0.0.1", "::1", Environment.MachineName };
            return lNames.Any(n => string.Equals(n, aServer, StringComparison.OrdinalIgnoreCase));
        }

        // The key at the given names under the document root (case-insensitive), or null.
        public static XElement Find(XDocument aDoc, IEnumerable<string> aNames)
        {
            XElement lNode = aDoc.Root;
            foreach (string lName in aNames)
            {
                lNode = Child(lNode, lName, null);
                if (lNode == null)
                    return null;
            }
            return lNode;
        }

        public static XElement Child(XElement aNode, string aName, string aClass)
        {
            return aNode.Elements("Key").FirstOrDefault(k =>
                string.Equals((string)k.Attribute("Name"), aName, StringComparison.OrdinalIgnoreCase) &&
                (aClass == null || string.Equals((string)k.Attribute("Class"), aClass, StringComparison.OrdinalIgnoreCase)));
        }

        // The property's name as the schema spells it and its type, or null when the class lacks it.
        public static string[] Property(string aClass, string aName)
        {
            string lProps;
            if (!schema.TryGetValue(aClass ?? "", out lProps))
                return null;
            foreach (string lProp in lProps.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] lPair = lProp.Split(':');
                if (string.Equals(lPair[0], aName, StringComparison.OrdinalIgnoreCase))
                    return lPair;
            }
            return null;
        }

        // Value of a property at aNode: set there, else on the nearest ancestor key, else the type's default.
        public static object Read(XElement aNode, string[] aProperty)
        {
            for (XElement lNode = aNode; lNode != null && lNode.Name == "Key"; lNode = lNode.Parent)
            {
                XAttribute lAttr = lNode.Attribute(aProperty[0]);
                if (lAttr != null)
                    return Parse(lAttr.Value, aProperty[1]);
            }
            return Parse(null, aProperty[1]);
        }

        static object Parse(string aText, string aType)
        {
            if (aType == "b")
                return aText != null && bool.Parse(aText);
            if (aType == "i")
                return aText == null ? 0 : int.Parse(aText, CultureInfo.InvariantCulture);
            return aText ?? string.Empty;
        }

        public static void Write(XElement aNode, string[] aProperty, object aValue)
        {
            object lValue = aProperty[1] == "b" ? Convert.ToBoolean(aValue, CultureInfo.InvariantCulture)
                : aProperty[1] == "i" ? (object)Convert.ToInt32(aValue, CultureInfo.InvariantCulture)
                : Convert.ToString(aValue, CultureInfo.InvariantCulture);
            aNode.SetAttributeValue(aProperty[0], Convert.ToString(lValue, CultureInfo.InvariantCulture));
        }

        // The key's metabase path, as AppRoot holds it: /LM/W3SVC/1/Root/...
        public static string MetabasePath(XElement aNode)
        {
            return "/LM/" + string.Join("/", aNode.AncestorsAndSelf("Key").Reverse().Select(k => (string)k.Attribute("Name")));
        }
    }
}
