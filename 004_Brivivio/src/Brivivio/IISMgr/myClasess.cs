using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Brivivio.IISMgr {
    /// <summary>
    /// Holds one ServerManager. Site wrappers it returns share it, so their edits stay pending
    /// until commitChanges is called on one of them.
    /// </summary>
    public sealed class TbaxIIS7 {
        private readonly Microsoft.Web.Administration.ServerManager iis;
        public string name;
             
        public TbaxIIS7()
        {
            iis = new Microsoft.Web.Administration.ServerManager();
        }

        /// <summary>
        /// Matches site names case-insensitively by lowering both sides. Returns null when no site
        /// matches, but name is still set to the requested text.
        /// </summary>
        public TbaxIIS7Site getWebSiteWithName(string aWebSiteName) {
            name = aWebSiteName;
            string lNameLower = aWebSiteName.ToLower();
            foreach (Microsoft.Web.Administration.Site tSite in iis.Sites)
            {
                if (tSite.Name.ToLower() == lNameLower)
                {
                    return new TbaxIIS7Site(iis, tSite);
                }
            }
            return null;
        }

        public string[] getWebSites(string aOtherTextsInArray) {
            List<string> r = new List<string>();
            foreach (Microsoft.Web.Administration.Site lSite in iis.Sites)
            {
                r.Add(lSite.Name);
            }
            // Pipe-separated extras go after the site names. Empty segments are kept, so "a||b"
            // adds three entries.
            if (!string.IsNullOrEmpty(aOtherTextsInArray))
            {
                string[] lArr = aOtherTextsInArray.Split('|');
                r.AddRange(lArr);
            }
            return r.ToArray();
        }
    }

    public class TbaxIIS7App
    {
        private readonly Microsoft.Web.Administration.Application app;

        public TbaxIIS7App(Microsoft.Web.Administration.Application aApplication)
        {
            app = aApplication;
        }
    }

    public sealed class TbaxIIS7Site {
        private readonly Microsoft.Web.Administration.ServerManager iis;
        private readonly Microsoft.Web.Administration.Site site;
        private readonly Microsoft.Web.Administration.Application root;
        public string name;

        public TbaxIIS7Site(Microsoft.Web.Administration.ServerManager aIIs, Microsoft.Web.Administration.Site aSite)
        {
            iis = aIIs;
            site = aSite;
            name = site.Name;
            // Only the first application is checked, and root is set only when its path is "/".
            Microsoft.Web.Administration.Application tApp = site.Applications[0];
            if (tApp.Path == "/")
            {
                root = tApp;
            }
        }

        public bool virtualDirExists(string aVirtualPath)
        {
            return root.VirtualDirectories[aVirtualPath] != null;
        }

        public void createVirtualDir(string aVirtualPath, string aPhysPath)
        {
            // Normalizes the path, e.g. "docs/" or "docs//" becomes "/docs". TrimEnd strips every
            // trailing slash.
            if (!aVirtualPath.StartsWith("/"))
            {
                aVirtualPath = "/" + aVirtualPath;
            }
            if (aVirtualPath.EndsWith("/"))
            {
                aVirtualPath = aVirtualPath.TrimEnd('/');
            }
            // An existing virtual directory is left as it is, and its physical path is not
            // updated. The folder on disk is only created when a new entry is added.
            if (root.VirtualDirectories[aVirtualPath] == null)
            {
                if (!Directory.Exists(aPhysPath))
                {
                    Directory.CreateDirectory(aPhysPath);
                }
                root.VirtualDirectories.Add(aVirtualPath, aPhysPath);
            }
        }

        public void createApp(string aVirtualPath, string aPhysPath, string aAppPool)
        {
            // The Integrated, v4.0 and 32-bit settings apply only to a newly created pool. An
            // existing pool keeps its own settings.
            if (iis.ApplicationPools[aAppPool] == null)
            {
                Microsoft.Web.Administration.ApplicationPool appPool = iis.ApplicationPools.Add(aAppPool);
                appPool.ManagedPipelineMode = Microsoft.Web.Administration.ManagedPipelineMode.Integrated;
                appPool.ManagedRuntimeVersion = "v4.0";
                appPool.Enable32BitAppOnWin64 = true;
            }
            // An existing application keeps its current pool, even if aAppPool differs.
            if (site.Applications[aVirtualPath] == null)
            {
                Microsoft.Web.Administration.Application app = site.Applications.Add(aVirtualPath, aPhysPath);
                app.ApplicationPoolName = aAppPool;
            }

        }

        public void commitChanges() {
            iis.CommitChanges();
        }
    }

}

/// <summary>
/// The load comes from a text file that is read once per loop pass.
/// </summary>
public class CPUUsage
{
    protected PerformanceCounter counter;
    protected float lastSample;
    protected DateTime lastSampleTime;
    public double cpu;
    public int totalHit;
    protected object syncLock = new object();

    public CPUUsage()
    {
        counter = new PerformanceCounter("Processor", "% Processor Time", "_Total", true);
    }

    public float GetCurrentValue()
    {
        if (!File.Exists(Brivivio.foundation.sydanoAppCfg.pathTools + "cpu.txt"))
        {
            return 0;
        }
        cpu = Brivivio.foundation.sydanoConvert.toDouble(File.ReadAllText(Brivivio.foundation.sydanoAppCfg.pathTools + "cpu.txt"));
        // totalHit counts consecutive readings above 23, and any lower reading resets it. With the
        // one-second loop, warnings fire at 30, 60, 90 hits.
        if (cpu > 23)
        {
            totalHit++;
            if (totalHit % 30 == 0)
            {
                Brivivio.foundation.sydanoAppCfg.logWarning("CPU demasiado ocupada ( " + cpu + "% ) por más de " + totalHit + " segundos.");
            }
        }
        else
        {
            totalHit = 0;
        }
        return lastSample;
    }
    public void run()
    {
        Brivivio.foundation.sydanoThreads.runAsync(new System.Threading.ThreadStart(this.doLog));
    }
    /// <summary>
    /// This loop never exits, so it runs for the lifetime of the thread.
    /// </summary>
    void doLog()
    {
        while(true)
        {
            GetCurrentValue();
            System.Threading.Thread.Sleep(1000);
        }
    }
}

public static class RegexExtensions
{
    /// <summary>
    /// Replaces each capture of the named group inside every match and keeps the rest of the match.
    /// Example: pattern a(?&lt;d&gt;\d)+ on "a12" with "x" gives "axx". A match without captures is
    /// returned unchanged.
    /// </summary>
    public static string ReplaceGroup(this System.Text.RegularExpressions.Regex regex, string input, string groupName, string replacement)
    {
        return regex.Replace(input, m =>
        {
            var group = m.Groups[groupName];
            var sb = new System.Text.StringBuilder();
            int previousCaptureEnd = 0;
            foreach (var capture in group.Captures.Cast<System.Text.RegularExpressions.Capture>())
            {
                // Offsets are relative to the match start because Substring works on m.Value.
                var currentCaptureEnd = capture.Index + capture.Length - m.Index;
                var currentCaptureLength = capture.Index - m.Index - previousCaptureEnd;
                sb.Append(m.Value.Substring(previousCaptureEnd, currentCaptureLength));
                sb.Append(replacement);
                previousCaptureEnd = currentCaptureEnd;
            }
            sb.Append(m.Value.Substring(previousCaptureEnd));
            return sb.ToString();
        });
    }

}

public class TbaxAppCfgInfo : Brivivio.foundation.IClassThatCanReplaceMacros
{
    public string replaceMacro(object aSender, string aMacro, string aMacroOri, string[] aArgsLower = null, string[] aArgsOri = null)
    {
        switch (aMacro)
        {
            case "appname": return Brivivio.foundation.sydanoAppCfg.appName;
            case "exename": return Brivivio.foundation.sydanoAppCfg.exeName;
            case "uid": return Brivivio.foundation.sydanoAppCfg.exeName;
            default: return null;
        }

    }
}
