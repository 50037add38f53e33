using System;
using System.Collections;
using System.Collections.Specialized;
using System.DirectoryServices;

using System.ServiceProcess;
using Microsoft.Win32;

namespace NETIISTool
{
  
public class IISManager
{
    private  string _VirtualDirName;
    private  string _ServerName;
    private  string _WebSiteID;
    private  string _WebSiteName;
    private  DirectoryEntry IISAdmin;
    private  DirectoryEntry VDir;
    private  bool IISHaveAppPools;
    public static string VirDirSchemaName = "IIsWebVirtualDir";
    public void setServerName(string aServerName)
    {
        _ServerName = aServerName;

        // determine whether IIS has application pools or not (ISS ver > 5.0 have)
        string sIIS_MajorVer = ReadRegKey(@"Software\Microsoft\InetStp\", "MajorVersion");
        // Any major version other than "5" counts as having pools, including an empty string, so
        // an unreadable version selects the pool branch.
        IISHaveAppPools = (sIIS_MajorVer != "5");
    }

    public string ReadRegKey(string aPath, string aKey)
        {
            // OpenSubKey opens the key read-only and returns null when it is absent.
            RegistryKey rKey = Registry.LocalMachine.OpenSubKey(aPath);
            try
            {
                if (rKey == null)
                    return string.Empty;

                // GetValue returns null when the value is missing, which is read as empty.
                object rValue = rKey.GetValue(aKey);
                return rValue == null ? string.Empty : rValue.ToString();
            }
            finally
            {
                if (rKey != null)
                    rKey.Close();
            }
        }

    public void setWebSiteName(string aWebSiteName)
    {
        _WebSiteName = aWebSiteName;
        _WebSiteID = GetWebSiteID(_ServerName, aWebSiteName);
        // This must be done here because the WebSiteID cannot be null. The WebSiteID is collected in GetWebSiteID() from aWebSiteName
        IISAdmin = new DirectoryEntry(@"IIS://" + _ServerName + "/W3SVC/" + _WebSiteID + "/Root");
    }

    // aVirtualDirName  - this can be like "subfolder/subfolder/vdir"
    public void setVirtualDirName(string aVirtualDirName)
    {
        _VirtualDirName = aVirtualDirName;
    }

    /// <summary>
    /// Depth-first search that returns the first entry whose ADSI path ends with aPath. The match
    /// is by suffix only, so "def" also matches ".../abcdef", and a nested entry can win over a
    /// later sibling.
    /// </summary>
    private DirectoryEntry RecursivePathSearch(DirectoryEntries DEnt, string aPath)
    {
        // making it work nicely either with / or \ path separators
        aPath = aPath.Replace("\\", "/") ;

        foreach (DirectoryEntry Child in DEnt)
        {
            // The test compares the raw text of the path, so it is case sensitive and ignores path
            // segment boundaries.
            if (Child.Path.EndsWith(aPath))
                return Child;

            DirectoryEntry na = RecursivePathSearch(Child.Children, aPath);
            if (na != null)
                return na;
        }
        return null;
    }

    // this function returns the ID of the web site aWebSiteName
    private string GetWebSiteID(string aServerName, string aWebSiteName)
    {
        // Default site has always ID=1
        if (aWebSiteName == "1" || aWebSiteName.Length == 0 || aWebSiteName.ToLower() == "default" || aWebSiteName.ToLower() == "default site")
            return "1";

		// Sites are matched on ServerComment (the display name), not on the numeric key. When two
		// sites share a comment, the first one enumerated wins.
		DirectoryEntry env = new DirectoryEntry(@"IIS://" + aServerName + "/w3svc");

		foreach (DirectoryEntry dEntry in env.Children)
		{
		    if (dEntry.SchemaClassName == "IIsWebServer")
            {
                // Indexing [0] throws when a site has no ServerComment value, which aborts the
                // whole lookup.
                if (dEntry.Properties["ServerComment"][0].ToString() == aWebSiteName) return dEntry.Name;
            }
		}
		return string.Empty;
	}

    public string StopAppPool(string aAppPoolName)
    {
        try
        {
            // if newer IIS stop application pool
            if (IISHaveAppPools) 
            {
                try
                {
                    // Constructing a DirectoryEntry does not bind to the pool, so a missing pool
                    // only shows up when Invoke runs.
                    DirectoryEntry newpool = new DirectoryEntry(@"IIS://" + _ServerName + "/W3SVC/AppPools/" + aAppPoolName);
                    if (newpool != null)
                    {
                        // A failure here comes back as the returned text, so the caller can tell
                        // a stop from a failed stop.
                        newpool.Invoke("Stop");
                        return string.Empty;
                    }
                }
                catch (Exception e)
                {
                    return e.Message;
                }
            }
            else StopIIS();

        }
        catch (Exception e)
        {
            // Flattens the message and the first inner message into a new plain Exception; the
            // stack trace and exception type are lost.
            string lError = e.Message;
            if (e.InnerException != null)
                lError = lError + " IE:" + e.InnerException.Message;

            throw new Exception(lError);
        }
        return string.Empty;
    }

    public string StartAppPool(string aAppPoolName)
    {
        try
        {
            // if newer IIS start application pool
            if (IISHaveAppPools)
            {
                try
                {
                    // Failures here come back the same way as in StopAppPool.
                    DirectoryEntry newpool = new DirectoryEntry(@"IIS://" + _ServerName + "/W3SVC/AppPools/" + aAppPoolName);
                    if (newpool != null)
                    {
                        newpool.Invoke("Start");
                        return string.Empty;
                    }
                }
                catch (Exception e)
                {
                    return e.Message;
                }
            }
            else StartIIS();

        }
        catch (Exception e)
        {
            string lError = e.Message;
            if (e.InnerException != null)
                lError = lError + " IE:" + e.InnerException.Message;

            throw new Exception(lError);
        }
        return string.Empty;
    }

    /// <summary>
    /// Unlike start and stop, there is no fallback for servers without pools, so on those servers
    /// the Invoke call throws and is rethrown.
    /// </summary>
    public string RecycleAppPool(string aAppPoolName)
    {
        try
        {        
            DirectoryEntry newpool = new DirectoryEntry(@"IIS://" + _ServerName + "/W3SVC/AppPools/" + aAppPoolName);
            if (newpool != null)
            {
                newpool.Invoke("Recycle");
                return string.Empty;
            }
        }
        catch (Exception e)
        {
            string lError = e.Message;
            if (e.InnerException != null)
                lError = lError + " IE:" + e.InnerException.Message;

            throw new Exception(lError);
        }
        return string.Empty;
    }
    
    public string DeleteVDir(string aVirtualDirName)
    {
        string result = string.Empty;
        // The name is found by suffix match under the site root, so a shorter name can delete a
        // different directory whose path ends the same way.
        DirectoryEntry vDirectory = RecursivePathSearch(IISAdmin.Children, aVirtualDirName);

        if (vDirectory != null)
        {
            try
            {
                // The parent removes the child through the ADSI Delete method, which takes the
                // class and the name; the entry cannot delete itself this way.
                vDirectory.Parent.Invoke("Delete", new string[] { vDirectory.SchemaClassName, vDirectory.Name });

            }
            catch (Exception e)
            {
                result = result + e.Message;
                if (e.InnerException != null)
                    result = result + e.InnerException.Message;
            }
        }
        return result;
    }

    public string CreateVDirForApp(string aPhysicalPath)
    {
        // Read and scripts on, write and execute off, Windows auth on; an empty parent and an
        // empty pool mean it is created under Root with the default pool.
        return CreateVDir(aPhysicalPath, string.Empty, string.Empty, true, false, false, true, true);
    }

    public string CreateVDirForApp(string aPhysicalPath, string PathWhereToCreate, string aApplicationPool, bool aJustForRead)
    {
        if (aJustForRead)
            return CreateVDir(aPhysicalPath, PathWhereToCreate, aApplicationPool, true, false, false, false, true);
        else
            // chkCanRead should be TRUE if chkCanExecScriptASP is true too
            return CreateVDir(aPhysicalPath, PathWhereToCreate, aApplicationPool, true, false, false, true, true);
    }


    // The root Virtual Directory must be already present under the Web Site. This function creates a new Virtual Directory relative to the root node  
    // Function DOES NOT create directories, you must do it your self before invoking this method
    // The root of the new Virtual Directory is in _WebSiteName - this is actually the actual virtual directory of the Web Site.
    // aPhysicalPath can be like "c:\folder\subfolder\"
    // PathWhereToCreate is path of parent Virtual Directory from the root of Web Site - so if we want to create VD such as SITE.COM/abd/def, it will have
    //                   _WebSiteName = "SITE.COM"
    //                   PathWhereToCreate = "abd/def"
    //                   _VirtualDirName = "virtualdirname"
    //                   aPhysicalPath = "c:\folder\subfolder\"    This is folder where all files of the app reside.
    // chkCanRead - Default document flag
    // chkCanWrite - do not allow writing access to user account which runs IIS. by default it is IIS user and anonymous users not allowed to create/write/move/copy/delete FILES.
    // chkCanExecuteEXEandCGI - Conditions: 1. only executable dlls
    // chkCanExecScriptASP - IIS will execute ASP scripts. Doesnt work if chkCanRead is false.
    // chkWindowsAuth - true means that IIS will authenticate user under given windows domain/user first and then allow access to directory.
    // Result: IN ASP.NET, to check your login status on another site, you may use:
    //         IIdentity myIdentity = Context.User.Identity;
    //         myIdentity.IsAuthenticated will be true if Windows user was authenticated.

    public string CreateVDir(string aPhysicalPath, string PathWhereToCreate, string aApplicationPool, bool chkCanRead, 
                       bool chkCanWrite, bool chkCanExecuteEXEandCGI, bool chkCanExecScriptASP, bool chkWindowsAuth)
    {
        string result = string.Empty;
        
        try
        {
			// Collapses doubled backslashes, so "c:\\a\\b" becomes "c:\a\b"; a leading UNC prefix
			// would be collapsed too.
			aPhysicalPath = aPhysicalPath.Replace(@"\\",@"\");
	 
	        // Any existing directory of the same name is removed first so Children.Add does not
	        // fail on a duplicate. Errors from that delete come back as a returned string and are
	        // ignored.
	        DeleteVDir((PathWhereToCreate != "" ? PathWhereToCreate : IISAdmin.Path) + "/" + _VirtualDirName);
     
			DirectoryEntry newVDirParent;
		    // Critical! Virtual path of the Virtual Directory must already be created as Virtual Directory,
		    // otherwise new virtual directory will NOT be present as APPLICATION
            if (PathWhereToCreate != "")
            {
                newVDirParent = RecursivePathSearch(IISAdmin.Children, PathWhereToCreate);
            }
            else newVDirParent = IISAdmin;

            if (newVDirParent == null)
                // error
                throw new Exception("Virtual Path Not Found. Create it first: " + _WebSiteName + "/" + PathWhereToCreate);
            else
                // this must be done like this because the Virtual Path of Virtual Directory HAVE TO EXIST as VDirectory.
                VDir = newVDirParent.Children.Add(_VirtualDirName, "IIsWebVirtualDir");

        
            // creating Virtual Directory with PERMISSIONS
            VDir.Properties["AccessRead"][0] = chkCanRead;
            VDir.Properties["AccessExecute"][0] = chkCanExecuteEXEandCGI;     // specifies whether CGI and other executabled scripting code is allowed to run. Do not use and set to TRUE if you dont know why.
            VDir.Properties["AccessWrite"][0] = chkCanWrite;              // One doesnt need to write into virtual directory
            VDir.Properties["AccessScript"][0] = chkCanExecScriptASP;               // specifies whether ASP and other script mapped to the script engines in the metabase run. false for javascript only directories
            VDir.Properties["AuthNTLM"][0] = chkWindowsAuth;                // Windows Integrated Authentication

            VDir.Properties["EnableDefaultDoc"][0] = true;
            VDir.Properties["EnableDirBrowsing"][0] = false;    // Enable Directory browsing
            VDir.Properties["DefaultDoc"][0] = "default.aspx";  // Default documents
            VDir.Properties["Path"][0] = aPhysicalPath;         // Physical path

            // AspEnableParentPaths is set only on servers without pools.
            if (!IISHaveAppPools) VDir.Properties["AspEnableParentPaths"][0] = true;

            // The properties must be committed before the AppCreate calls, because those calls
            // work on the stored metabase entry.
            VDir.CommitChanges();
            

            // Create Application and AppPool for this directory
            if (!IISHaveAppPools)
                VDir.Invoke("AppCreate", new object[] { false });
            else if (aApplicationPool.Length > 0)
                VDir.Invoke("AppCreate3", new object[] { 1 , aApplicationPool , true });
            else
                VDir.Invoke("AppCreate", 1);

            // A read-only directory with no scripts gets its application removed again, so it ends
            // up as a plain virtual directory. Since scripts need read access, this is the
            // JustForRead case.
            if (chkCanRead && !chkCanExecScriptASP)
                VDir.Invoke("AppDelete");
        }
        catch (Exception e)
        {
            // Errors are returned as text rather than thrown. The inner message is appended with
            // no separator.
            result = result + e.Message;
            if (e.InnerException != null)
                result = result + e.InnerException.Message;
        }
        return result;
    }

    public WebSiteEntry[] getWebSites()
    {
	    string path = @"IIS://" + _ServerName + "/W3SVC";
 	    DirectoryEntry  iis6 = null;
	    try
	    {
		    iis6 = new DirectoryEntry( path );
	    }
	    catch	
	    {
		    // Construction only stores the path, so this catch rarely fires; errors from a missing
		    // server show up in the Children enumeration below.
		    return null;
	    }
 
	    if( iis6 == null )
		    return null;
 
	    ArrayList siteEntries = new ArrayList(20);
        foreach (DirectoryEntry childDirectory in iis6.Children) 
        {
            if (childDirectory.SchemaClassName != "IIsWebServer")
                continue;
            PropertyCollection prop = childDirectory.Properties;
            WebSiteEntry siteEntry = new WebSiteEntry();
	        try
            {
                // IIs 6.0 names =  ServerComment,ServerBindings,KeyType,LogonMethod,MimeMap
                // IIs 5.0 names = ServerComment, .... ?
				// IIS 7.0 < ??? > , Name, ServerBindings, ServerComment
			    siteEntry.SiteName =(string) prop["ServerComment"].Value;
			    siteEntry.IISPath = childDirectory.Path;
			    siteEntries.Add(siteEntry);
	        }
	        catch 
	        {}
        
        }    

	    iis6.Close();
	    return (WebSiteEntry[])(siteEntries.ToArray(typeof( WebSiteEntry )));
    }

    private void StopIIS()
    {
        ServiceController controller = new ServiceController("W3SVC");
        if (controller != null)
        {

            // Polls with no delay until the service leaves every pending state, so this loop spins
            // the CPU and never ends if the service hangs in a pending state.
            do
            {
                controller.Refresh();
            }
            while ((controller.Status == ServiceControllerStatus.ContinuePending) || (controller.Status == ServiceControllerStatus.PausePending) || (controller.Status == ServiceControllerStatus.StartPending) || (controller.Status == ServiceControllerStatus.StopPending));

            if ((controller.Status == ServiceControllerStatus.Paused) || (controller.Status == ServiceControllerStatus.Running))
            {
                controller.Stop();
                // WaitForStatus with no timeout blocks for as long as the service takes to stop.
                controller.WaitForStatus(ServiceControllerStatus.Stopped);
            }

            controller.Close();
        }

    }

    private void StartIIS()
    {
        ServiceController controller = new ServiceController("W3SVC");
        if (controller != null)
        {

            do
            {
                controller.Refresh();
            }
            while ((controller.Status == ServiceControllerStatus.ContinuePending) || (controller.Status == ServiceControllerStatus.PausePending) || (controller.Status == ServiceControllerStatus.StartPending) || (controller.Status == ServiceControllerStatus.StopPending));

            if (controller.Status == ServiceControllerStatus.Stopped)
            {
                // Stopped needs Start, while Paused needs Continue; Running is left as it is.
                controller.Start();
                controller.WaitForStatus(ServiceControllerStatus.Running);
            }
            else if (controller.Status == ServiceControllerStatus.Paused)
            {
                controller.Continue();
                controller.WaitForStatus(ServiceControllerStatus.Running);
            }
            controller.Close();
        }
    }
    
    // This function recursively gets all web sites and all virtual directories
    public StringCollection GetSitesAndVDs  (string aServerName)
    {
        StringCollection aNodes = new StringCollection();

        try
        {
            
			DirectoryEntry iis = new DirectoryEntry(@"IIS://" + aServerName + "/w3svc");
            foreach (DirectoryEntry site in iis.Children)
            {
                if (site.SchemaClassName == "IIsWebServer")
                {
                    // Indentation in the output grows by two spaces for each level of depth, which
                    // gives a tree view as lines of the form "  name|path".
                    aNodes.Add(site.Properties["ServerComment"].Value.ToString());
                    
   	                // Directory with ISS   Root
				    GetVirtualDirectories(site, aNodes, "  ");
                }
            }
        }
        catch (Exception  e) 
        {
            Console.WriteLine(e.Message);
        }
        
        foreach (String s in aNodes)
        {
            Console.WriteLine(s);
        }
        return aNodes;
    }

    private void GetVirtualDirectories(DirectoryEntry aSite, StringCollection aNodes, string aSang)
    {
        // ROOT VIRTUAL DIRECTORY MUST BE THERE
		string vDirectory = "IIsWebVirtualDir" ; // in C++ IIS::DIR;
		// Find throws when the site has no Root virtual directory, and the caller's catch then
		// stops the listing for all remaining sites.
		DirectoryEntry root = aSite.Children.Find("Root", vDirectory);

        AddChildDirectories(root, aNodes, aSang);
        return;
    }

    private void AddChildDirectories(DirectoryEntry aDir, StringCollection aNodes, string aSang)
    {
        foreach(DirectoryEntry childDir in aDir.Children)
        {
            aNodes.Add(aSang + childDir.Name + "|" + childDir.Path);
            AddChildDirectories(childDir, aNodes, aSang + "  ");
        }
    }

  
    
}

    
    // just a bunch of members
public class WebSiteEntry
{
	public string SiteName = "";
	/// <summary>
	/// Comment is never filled by getWebSites.
	/// </summary>
	public string Comment = "";
	public string IISPath = "";
}


}
