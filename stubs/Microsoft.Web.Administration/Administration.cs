// Stand-in for Microsoft.Web.Administration (IIS 7's management API; IIS is a Windows host that can't be had here).
// Written from its callers in 004_Brivivio (IISMgr/myClasess.cs): the types and members they name.
// ServerManager reads the server's configuration from a file in applicationHost.config format and CommitChanges
// writes it back: the file named by the environment variable IIS7_APPHOST_CONFIG, else applicationHost.config
// beside the program. A missing file starts an empty configuration.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public enum ManagedPipelineMode
    {
        Integrated = 0,
        Classic = 1
    }

    /// <summary>One element of the configuration file; its properties are the element's attributes.</summary>
    public abstract class ConfigurationElement
    {
        internal readonly XElement element;

        internal ConfigurationElement(XElement aElement) { element = aElement; }

        internal string get(string aAttribute) { return (string)element.Attribute(aAttribute); }
        internal void set(string aAttribute, object aValue) { element.SetAttributeValue(aAttribute, aValue); }
    }

    /// <summary>
    /// The child elements of one kind under a parent element, keyed by one attribute. The string indexer
    /// compares keys without case and gives null when the key is missing.
    /// </summary>
    public abstract class ConfigurationCollection<T> : IEnumerable<T> where T : ConfigurationElement
    {
        private readonly XElement parent;
        private readonly string childName;
        private readonly string keyName;

        internal ConfigurationCollection(XElement aParent, string aChildName, string aKeyName)
        {
            parent = aParent;
            childName = aChildName;
            keyName = aKeyName;
        }

        internal abstract T wrap(XElement aElement);

        private IEnumerable<XElement> elements() { return parent.Elements(childName); }

        public int Count { get { return elements().Count(); } }
        public T this[int aIndex] { get { return wrap(elements().ElementAt(aIndex)); } }
        public T this[string aKey]
        {
            get
            {
                XElement e = elements().FirstOrDefault(x => string.Equals((string)x.Attribute(keyName), aKey, StringComparison.OrdinalIgnoreCase));
                return e == null ? null : wrap(e);
            }
        }

        internal XElement addElement(string aKey)
        {
            if (this[aKey] != null)
                throw new InvalidOperationException("Cannot add duplicate collection entry of type '" + childName + "' with unique key attribute '" + keyName + "' set to '" + aKey + "'");
            XElement e = new XElement(childName, new XAttribute(keyName, aKey));
            XElement lastOne = elements().LastOrDefault();
            if (lastOne != null) lastOne.AddAfterSelf(e); else parent.Add(e);   // beside its kind, as IIS writes it
            return e;
        }

        public IEnumerator<T> GetEnumerator() { return elements().Select(wrap).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class VirtualDirectory : ConfigurationElement
    {
        internal VirtualDirectory(XElement aElement) : base(aElement) { }
        public string Path { get { return get("path"); } }
        public string PhysicalPath { get { return get("physicalPath"); } set { set("physicalPath", value); } }
    }

    public class VirtualDirectoryCollection : ConfigurationCollection<VirtualDirectory>
    {
        internal VirtualDirectoryCollection(XElement aApplication) : base(aApplication, "virtualDirectory", "path") { }
        internal override VirtualDirectory wrap(XElement aElement) { return new VirtualDirectory(aElement); }

        public VirtualDirectory Add(string aPath, string aPhysicalPath)
        {
            XElement e = addElement(aPath);
            e.SetAttributeValue("physicalPath", aPhysicalPath);
            return wrap(e);
        }
    }

    public class Application : ConfigurationElement
    {
        internal Application(XElement aElement) : base(aElement) { }
        public string Path { get { return get("path"); } }
        public string ApplicationPoolName { get { return get("applicationPool"); } set { set("applicationPool", value); } }
        public VirtualDirectoryCollection VirtualDirectories { get { return new VirtualDirectoryCollection(element); } }
    }

    public class ApplicationCollection : ConfigurationCollection<Application>
    {
        internal ApplicationCollection(XElement aSite) : base(aSite, "application", "path") { }
        internal override Application wrap(XElement aElement) { return new Application(aElement); }

        /// <summary>A new application gets its root virtual directory "/" on the physical path given.</summary>
        public Application Add(string aPath, string aPhysicalPath)
        {
            Application app = wrap(addElement(aPath));
            app.VirtualDirectories.Add("/", aPhysicalPath);
            return app;
        }
    }

    public class Site : ConfigurationElement
    {
        internal Site(XElement aElement) : base(aElement) { }
        public string Name { get { return get("name"); } }
        public long Id { get { return Convert.ToInt64(get("id") ?? "0"); } }
        public ApplicationCollection Applications { get { return new ApplicationCollection(element); } }
    }

    public class SiteCollection : ConfigurationCollection<Site>
    {
        internal SiteCollection(XElement aSites) : base(aSites, "site", "name") { }
        internal override Site wrap(XElement aElement) { return new Site(aElement); }
    }

    public class ApplicationPool : ConfigurationElement
    {
        internal ApplicationPool(XElement aElement) : base(aElement) { }
        public string Name { get { return get("name"); } }
        public string ManagedRuntimeVersion { get { return get("managedRuntimeVersion"); } set { set("managedRuntimeVersion", value); } }
        public bool Enable32BitAppOnWin64
        {
            get { return string.Equals(get("enable32BitAppOnWin64"), "true", StringComparison.OrdinalIgnoreCase); }
            set { set("enable32BitAppOnWin64", value ? "true" : "false"); }
        }
        /// <summary>IIS 7 writes nothing for Integrated, its default.</summary>
        public ManagedPipelineMode ManagedPipelineMode
        {
            get { return string.Equals(get("managedPipelineMode"), "Classic", StringComparison.OrdinalIgnoreCase) ? ManagedPipelineMode.Classic : ManagedPipelineMode.Integrated; }
            set { set("managedPipelineMode", value.ToString()); }
        }
    }

    public class ApplicationPoolCollection : ConfigurationCollection<ApplicationPool>
    {
        internal ApplicationPoolCollection(XElement aPools) : base(aPools, "add", "name") { }
        internal override ApplicationPool wrap(XElement aElement) { return new ApplicationPool(aElement); }

        public ApplicationPool Add(string aName) { return wrap(addElement(aName)); }
    }

    public class ServerManager : IDisposable
    {
        public const string ConfigPathVariable = "IIS7_APPHOST_CONFIG";

        private readonly string fileName;
        private readonly XDocument doc;

        public ServerManager()
        {
            fileName = Environment.GetEnvironmentVariable(ConfigPathVariable);
            if (string.IsNullOrEmpty(fileName))
                fileName = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "applicationHost.config");
            doc = File.Exists(fileName) ? XDocument.Load(fileName) : new XDocument(new XElement("configuration"));
        }

        private XElement section(string aName)
        {
            XElement host = child(doc.Root, "system.applicationHost");
            return child(host, aName);
        }

        private static XElement child(XElement aParent, string aName)
        {
            XElement e = aParent.Element(aName);
            if (e == null) { e = new XElement(aName); aParent.Add(e); }
            return e;
        }

        public SiteCollection Sites { get { return new SiteCollection(section("sites")); } }
        public ApplicationPoolCollection ApplicationPools { get { return new ApplicationPoolCollection(section("applicationPools")); } }

        /// <summary>Writes the configuration back to its file.</summary>
        public void CommitChanges()
        {
            string dir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(fileName));
            Directory.CreateDirectory(dir);
            doc.Save(fileName);
        }

        /// <summary>
        /// Dispose releases nothing here, unlike the real ServerManager, which frees its hold on
        /// the configuration; this stub read the whole file in its constructor.
        /// </summary>
        public void Dispose() { }
    }
}
