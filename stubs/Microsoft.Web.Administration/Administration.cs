// Stand-in for Microsoft.Web.Administration (IIS 7's management API, a Windows host that can't be had here).
// Written from its callers in 004_Brivivio (IISMgr/myClasess.cs): the types and members they name,
// kept in memory. Reading and saving the server's configuration belongs to the IIS 7 stand-in (issue 10).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Web.Administration
{
    public enum ManagedPipelineMode
    {
        Integrated = 0,
        Classic = 1
    }

    /// <summary>Named elements of one kind; the string indexer gives null when the name is missing.</summary>
    public abstract class NamedCollection<T> : IEnumerable<T> where T : class
    {
        protected readonly List<T> items = new List<T>();
        protected abstract string keyOf(T aItem);

        public int Count { get { return items.Count; } }
        public T this[int aIndex] { get { return items[aIndex]; } }
        public T this[string aName]
        {
            get { return items.Find(i => string.Equals(keyOf(i), aName, StringComparison.OrdinalIgnoreCase)); }
        }

        protected T addItem(T aItem)
        {
            if (this[keyOf(aItem)] != null)
                throw new InvalidOperationException("Cannot add duplicate collection entry '" + keyOf(aItem) + "'");
            items.Add(aItem);
            return aItem;
        }

        public bool Remove(T aItem) { return items.Remove(aItem); }
        public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    public class VirtualDirectory
    {
        public string Path { get; set; }
        public string PhysicalPath { get; set; }
    }

    public class VirtualDirectoryCollection : NamedCollection<VirtualDirectory>
    {
        protected override string keyOf(VirtualDirectory aItem) { return aItem.Path; }
        public VirtualDirectory Add(string aPath, string aPhysicalPath)
        {
            return addItem(new VirtualDirectory { Path = aPath, PhysicalPath = aPhysicalPath });
        }
    }

    public class Application
    {
        public string Path { get; set; }
        public string ApplicationPoolName { get; set; }
        public VirtualDirectoryCollection VirtualDirectories { get; } = new VirtualDirectoryCollection();
    }

    public class ApplicationCollection : NamedCollection<Application>
    {
        protected override string keyOf(Application aItem) { return aItem.Path; }
        public Application Add(string aPath, string aPhysicalPath)
        {
            Application app = addItem(new Application { Path = aPath, ApplicationPoolName = "DefaultAppPool" });
            app.VirtualDirectories.Add("/", aPhysicalPath);
            return app;
        }
    }

    public class Site
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public ApplicationCollection Applications { get; } = new ApplicationCollection();
    }

    public class SiteCollection : NamedCollection<Site>
    {
        protected override string keyOf(Site aItem) { return aItem.Name; }
        public Site Add(string aName, string aPhysicalPath, int aPort)
        {
            Site site = addItem(new Site { Name = aName, Id = Count + 1 });
            site.Applications.Add("/", aPhysicalPath);
            return site;
        }
    }

    public class ApplicationPool
    {
        public string Name { get; set; }
        public ManagedPipelineMode ManagedPipelineMode { get; set; }
        public string ManagedRuntimeVersion { get; set; }
        public bool Enable32BitAppOnWin64 { get; set; }
    }

    public class ApplicationPoolCollection : NamedCollection<ApplicationPool>
    {
        protected override string keyOf(ApplicationPool aItem) { return aItem.Name; }
        public ApplicationPool Add(string aName)
        {
            return addItem(new ApplicationPool { Name = aName });
        }
    }

    public class ServerManager : IDisposable
    {
        public SiteCollection Sites { get; } = new SiteCollection();
        public ApplicationPoolCollection ApplicationPools { get; } = new ApplicationPoolCollection();

        /// <summary>Saving the configuration is the IIS 7 stand-in's part (issue 10).</summary>
        public void CommitChanges()
        {
            throw new NotSupportedException("No IIS 7 configuration store is available here.");
        }

        public void Dispose() { }
    }
}
