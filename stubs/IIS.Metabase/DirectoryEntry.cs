// Stand-in for System.DirectoryServices (ADSI) as 008_NETIISTool uses it: IIS:// paths on the IIS 5/6 metabase
// of Metabase.cs. Only the members IISManager calls. An entry binds to its key on first use; only the local
// machine answers; Children.Add takes effect on CommitChanges; Invoke runs the IIS methods IISManager calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace System.DirectoryServices
{
    public class DirectoryEntry
    {
        readonly string path;
        readonly string server;
        readonly string[] names;
        string newClass;   // set while the entry is added but not yet committed
        readonly Dictionary<string, object> changes = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public DirectoryEntry(string path)
        {
            this.path = path;
            string lRest = path.StartsWith("IIS://", StringComparison.OrdinalIgnoreCase) ? path.Substring(6) : null;
            string[] lParts = (lRest ?? "").Split('/');
            server = lRest == null ? null : lParts[0];
            names = lParts.Skip(1).ToArray();
        }

        internal DirectoryEntry(string path, string aNewClass) : this(path)
        {
            newClass = aNewClass;
        }

        public string Path { get { return path; } }

        public string Name { get { return names.Length > 0 ? names[names.Length - 1] : server; } }

        public string SchemaClassName { get { return newClass ?? (string)Bind(Metabase.Load()).Attribute("Class"); } }

        public DirectoryEntry Parent { get { return new DirectoryEntry(path.Substring(0, path.LastIndexOf('/'))); } }

        public DirectoryEntries Children { get { return new DirectoryEntries(this); } }

        public PropertyCollection Properties { get { return new PropertyCollection(this); } }

        // The key of this entry in aDoc; throws as ADSI does when the server or the key can't be reached.
        internal XElement Bind(XDocument aDoc)
        {
            if (server == null)
                throw Metabase.Error(0x80005000, "Unknown error (0x80005000)");
            if (!Metabase.IsLocal(server))
                throw Metabase.Error(0x800706BA, "The RPC server is unavailable.");
            XElement lNode = Metabase.Find(aDoc, names);
            if (lNode == null || newClass != null)
                throw Metabase.Error(0x80070003, "The system cannot find the path specified.");
            return lNode;
        }

        internal string[] Property(string aName)
        {
            string[] lProp = Metabase.Property(SchemaClassName, aName);
            if (lProp == null)
                throw Metabase.Error(0x8000500D, "The directory property cannot be found in the cache.");
            return lProp;
        }

        internal object GetValue(string[] aProp)
        {
            object lValue;
            if (changes.TryGetValue(aProp[0], out lValue))
                return lValue;
            XDocument lDoc = Metabase.Load();
            return Metabase.Read(newClass != null ? Parent.Bind(lDoc) : Bind(lDoc), aProp);
        }

        internal void SetValue(string[] aProp, object aValue)
        {
            changes[aProp[0]] = aValue;
        }

        public void CommitChanges()
        {
            XDocument lDoc = Metabase.Load();
            XElement lNode;
            if (newClass != null)
            {
                XElement lParent = Parent.Bind(lDoc);
                if (Metabase.Child(lParent, Name, null) != null)
                    throw Metabase.Error(0x800700B7, "Cannot create a file when that file already exists.");
                lNode = new XElement("Key", new XAttribute("Name", Name), new XAttribute("Class", newClass));
                lParent.Add(lNode);
            }
            else lNode = Bind(lDoc);
            foreach (KeyValuePair<string, object> lChange in changes)
                Metabase.Write(lNode, Metabase.Property((string)lNode.Attribute("Class"), lChange.Key), lChange.Value);
            Metabase.Save(lDoc);
            newClass = null;
            changes.Clear();
        }

        public void Close()
        {
            changes.Clear();
        }

        // Runs an IIS method on the key. Errors of the method come wrapped in a TargetInvocationException, as
        // from a late-bound call; an unknown method or a key that can't be bound throws directly.
        public object Invoke(string methodName, params object[] args)
        {
            XDocument lDoc = Metabase.Load();
            XElement lNode = Bind(lDoc);
            string lClass = (string)lNode.Attribute("Class");
            args = args ?? new object[0];
            try
            {
                if (lClass == "IIsApplicationPool" && methodName == "Start" && Args(args, 0))
                    lNode.SetAttributeValue("AppPoolState", Metabase.MD_APPPOOL_STATE_STARTED);
                else if (lClass == "IIsApplicationPool" && methodName == "Stop" && Args(args, 0))
                    lNode.SetAttributeValue("AppPoolState", Metabase.MD_APPPOOL_STATE_STOPPED);
                else if (lClass == "IIsApplicationPool" && methodName == "Recycle" && Args(args, 0))
                {
                    if ((int)Metabase.Read(lNode, Metabase.Property(lClass, "AppPoolState")) != Metabase.MD_APPPOOL_STATE_STARTED)
                        throw Metabase.Error(0x80070426, "The service has not been started.");
                }
                else if (lClass == "IIsWebVirtualDir" && methodName == "AppCreate" && Args(args, 1))
                    AppCreate(lNode, Convert.ToBoolean(args[0]) ? 0 : 1, null);
                else if (lClass == "IIsWebVirtualDir" && methodName == "AppCreate3" && Args(args, 3))
                {
                    string lPool = Convert.ToString(args[1]);
                    XElement lPools = Metabase.Find(lDoc, new[] { "W3SVC", "AppPools" });
                    if (lPool.Length > 0 && Metabase.Child(lPools, lPool, "IIsApplicationPool") == null)
                    {
                        if (!Convert.ToBoolean(args[2]))
                            throw Metabase.Error(0x80070003, "The system cannot find the path specified.");
                        lPools.Add(new XElement("Key", new XAttribute("Name", lPool), new XAttribute("Class", "IIsApplicationPool"),
                            new XAttribute("AppPoolState", Metabase.MD_APPPOOL_STATE_STARTED)));
                    }
                    AppCreate(lNode, Convert.ToInt32(args[0]), lPool.Length > 0 ? lPool : null);
                }
                else if (lClass == "IIsWebVirtualDir" && methodName == "AppDelete" && Args(args, 0))
                {
                    lNode.SetAttributeValue("AppRoot", null);
                    lNode.SetAttributeValue("AppIsolated", null);
                    lNode.SetAttributeValue("AppPoolId", null);
                }
                else if (methodName == "Delete" && Args(args, 2))
                {
                    XElement lChild = Metabase.Child(lNode, Convert.ToString(args[1]), Convert.ToString(args[0]));
                    if (lChild == null)
                        throw Metabase.Error(0x80070003, "The system cannot find the path specified.");
                    lChild.Remove();
                }
                else throw new MissingMethodException(lClass, methodName);
            }
            catch (MissingMethodException)
            {
                throw Metabase.Error(0x80020006, "Unknown name.");
            }
            catch (Exception e)
            {
                throw new TargetInvocationException(e);
            }
            Metabase.Save(lDoc);
            return null;
        }

        static bool Args(object[] aArgs, int aCount)
        {
            if (aArgs.Length != aCount)
                throw Metabase.Error(0x8002000E, "Invalid number of parameters.");
            return true;
        }

        static void AppCreate(XElement aNode, int aIsolation, string aPool)
        {
            aNode.SetAttributeValue("AppRoot", Metabase.MetabasePath(aNode));
            aNode.SetAttributeValue("AppIsolated", aIsolation);
            if (aPool != null)
                aNode.SetAttributeValue("AppPoolId", aPool);
        }
    }

    public class DirectoryEntries : IEnumerable
    {
        readonly DirectoryEntry parent;

        internal DirectoryEntries(DirectoryEntry aParent)
        {
            parent = aParent;
        }

        public IEnumerator GetEnumerator()
        {
            XElement lNode = parent.Bind(Metabase.Load());
            return lNode.Elements("Key").Select(k => new DirectoryEntry(parent.Path + "/" + (string)k.Attribute("Name"))).ToList().GetEnumerator();
        }

        public DirectoryEntry Add(string name, string schemaClassName)
        {
            return new DirectoryEntry(parent.Path + "/" + name, schemaClassName);
        }

        public DirectoryEntry Find(string name, string schemaClassName)
        {
            XElement lChild = Metabase.Child(parent.Bind(Metabase.Load()), name, schemaClassName);
            if (lChild == null)
                throw Metabase.Error(0x80070003, "The system cannot find the path specified.");
            return new DirectoryEntry(parent.Path + "/" + (string)lChild.Attribute("Name"));
        }
    }

    public class PropertyCollection
    {
        readonly DirectoryEntry entry;

        internal PropertyCollection(DirectoryEntry aEntry)
        {
            entry = aEntry;
        }

        // Throws when the key's class has no such property.
        public PropertyValueCollection this[string propertyName]
        {
            get { return new PropertyValueCollection(entry, entry.Property(propertyName)); }
        }
    }

    // The one value of a metabase property (the properties IISManager touches are single-valued).
    public class PropertyValueCollection
    {
        readonly DirectoryEntry entry;
        readonly string[] property;

        internal PropertyValueCollection(DirectoryEntry aEntry, string[] aProperty)
        {
            entry = aEntry;
            property = aProperty;
        }

        public object Value
        {
            // With nothing set on the key or its ancestors, this gives false, 0 or empty text by
            // the property's type, where System.DirectoryServices gives null for an empty
            // property.
            get { return entry.GetValue(property); }
            // Null is kept as a pending change and commits as false, 0 or empty text, where
            // System.DirectoryServices clears the property instead.
            set { entry.SetValue(property, value); }
        }

        public object this[int index]
        {
            // Index 0 answers even when no value is set, where System.DirectoryServices throws
            // ArgumentOutOfRangeException for any index of an empty collection.
            get { Check(index); return Value; }
            set { Check(index); Value = value; }
        }

        static void Check(int aIndex)
        {
            if (aIndex != 0)
                throw new ArgumentOutOfRangeException("index");
        }
    }
}
