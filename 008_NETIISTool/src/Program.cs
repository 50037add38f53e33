using System;

namespace NETIISTool
{
    class Class
    {
        [STAThread]
        // args[0] = command: "create", "delete", "listwebsites", "getvdir", "start", "stop", "restartapppool"
        // args[1] = server name, e.g. "localhost" or "remoteserver"
        // args[2] = website name for [create | delete], application pool name for [start | stop | restartapppool]
        // args[3] = virtual directory name => virtual directory name optinally can be like "parent/subparent/vdirname"...
        // args[4] = physical path for [create]
        // args[5] = parent virtual directory path (not including appname) => "subfolder/subfolder2" for example (localhost/subfolder/subparent1/subparent2/vdirname for example)
        // args[6] = application pool for [create]
        // args[7] = optional parameter "JustForRead". If present, create makes the VDir without script execution. By default scripts are allowed.
        static void Main(string[] args)
        {
            // args[1] is read before the command is checked, so every command needs at least two
            // arguments, or an IndexOutOfRangeException results.
            IISManager manager = new IISManager();
			manager.setServerName(args[1]);
             
             if (args[0].ToLower() == "listwebsites")
             {
                 WebSiteEntry[] sites = manager.getWebSites();
                 string sitesStr = string.Empty;
                 // getWebSites can return null, which would throw here.
                 foreach (WebSiteEntry si in sites)
                 {
                     sitesStr = sitesStr + si.SiteName + "\n";
                 }
                  Console.Write(sitesStr);
                  return;
             }

             if (args[0].ToLower() == "restartapppool")
             {
                 manager.RecycleAppPool(args[2]);
                 return;
             }
             if (args[0].ToLower() == "start")
             {
                 manager.StartAppPool(args[2]);
                 return;
             }
             if (args[0].ToLower() == "stop")
             {
                 manager.StopAppPool(args[2]);
                 return;
             }
             if (args[0].ToLower() == "getvdir")
             {
                // The server name is passed again because GetSitesAndVDs takes its own argument
                // instead of using the stored name.
                manager.GetSitesAndVDs(args[1]);
                return;
             }
            
            manager.setWebSiteName(args[2]);
            manager.setVirtualDirName(args[3]);
            string result = string.Empty;

            // Unlike the commands above, delete and create are matched case sensitively; any other
            // command still needs args[2] and args[3], and then does nothing.
            if (args[0] == "delete")
            {
                result = manager.DeleteVDir(args[3]);
            }
            else if (args[0] == "create")
            {
                // The pool is stopped while the directory is rebuilt, and finally restarts it even
                // when creation throws. create needs at least seven arguments.
                manager.StopAppPool( args[6] ) ;

                try
                {
                    // JustForRead is honoured only when exactly eight arguments are given, and its
                    // text must match exactly.
                    if (args.Length == 8)
                        result = manager.CreateVDirForApp(args[4],args[5], args[6], args[7]=="JustForRead");
                    else
                        result = manager.CreateVDirForApp(args[4],args[5], args[6] , false );
                }
                finally
                {
                    manager.StartAppPool(args[6] ) ;
                }
            }
            if (result.Length > 0)
                Console.Out.WriteLine(result);
        }
    }
}
