using System;
using System.IO;
using Brivivio.foundation;
using Xunit;

namespace Bax.Tests
{
    public class StartUpTests
    {
        [Fact]
        public void S1_StartUpForConsoleApp_PathsSettingsAndLog()
        {
            // Returns the program folder; the program is named "baxtest".
            string d = BaxApp.ensureStarted();
            Assert.True(sydanoAppCfg.isStarted);
            Assert.Equal("baxtest", sydanoAppCfg.exeName);
            // Folder paths end with a backslash. Settings and logs default to the program folder.
            Assert.Equal(d + "\\", sydanoAppCfg.path);
            Assert.Equal(sydanoAppCfg.path, sydanoAppCfg.pathSettings);
            Assert.Equal(sydanoAppCfg.path, sydanoAppCfg.pathLogs);
            Assert.Equal("Bax test", sydanoAppCfg.s.s("App", "Title", "none"));
            Assert.Equal("s3cret=x", sydanoAppCfg.settings.getString("App", "Pwd_CF"));
            // The start-up writes its "started OK" entry to <exeName>.log in that folder.
            string log = BaxApp.readLog(Path.Combine(d, "baxtest.log"), sydanoDefaults.logAppCfgStartedOK);
            Assert.Contains(sydanoDefaults.logAppCfgStartedOK, log);
        }

        /// <summary>Runs the web start-up in its own AppDomain: the framework's configuration is static.</summary>
        public class WebStartRunner : MarshalByRefObject
        {
            /// <summary>
            /// Runs inside the other domain and returns only strings, which cross the domain
            /// boundary by value.
            /// </summary>
            public string[] start(string aSiteDir)
            {
                // The site folder's parent is the root. Local settings come from
                // root\appInfo\cfgLocal, name and version from the site's
                // App_Data\designData\cfg\appInfo.config, and logs go to root\appInfo\logs.
                sydanoAppCfg.startUpForWebApp("idWeb", "WebTest", aSiteDir + "\\default.aspx", "http://localhost/webtest/");
                sydanoAppCfg.waitUntilLogIsOver();
                return new[] { sydanoAppCfg.pathRoot, sydanoAppCfg.pathSettings, sydanoAppCfg.s.s("App", "Color", ""), sydanoAppCfg.appName, sydanoAppCfg.version, sydanoAppCfg.pathLogs };
            }
        }

        /// <summary>A page that starts the simple web configuration on load, as a site's pages do.</summary>
        public class SimplePage : System.Web.UI.Page
        {
            public TbaxAppWebSimple app;
            protected override void OnLoad(EventArgs e) { app = new TbaxAppWebSimple(this); }
        }

        /// <summary>
        /// CreateApplicationHost loads this type from the site's bin folder, which is why both
        /// assemblies are copied there first.
        /// </summary>
        public class SimpleWebRunner : MarshalByRefObject
        {
            public string[] start()
            {
                var page = new SimplePage();
                // SimpleWorkerRequest provides an HttpContext without a web server. ProcessRequest
                // runs the page life cycle, so OnLoad builds the app.
                page.ProcessRequest(new System.Web.HttpContext(new System.Web.Hosting.SimpleWorkerRequest("default.aspx", "", new StringWriter())));
                return new[] { page.app.pathRoot, page.app.pathAppData, page.app.settings.s("Site", "Title", ""), sydanoAppCfg.pathLogs };
            }
        }

        [Fact]
        public void S1_TbaxAppWebSimple_SettingsFromAppData()
        {
            // An ASP.NET host for the site folder, with the assemblies in its bin folder.
            string site = BaxApp.newTempDir("simple");
            Directory.CreateDirectory(Path.Combine(site, "App_Data"));
            Directory.CreateDirectory(Path.Combine(site, "bin"));
            foreach (string dll in new[] { "Bax.Tests.dll", "Brivivio.Bax.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dll), Path.Combine(site, "bin", dll));
            File.WriteAllText(Path.Combine(site, "App_Data", "settings.ini"), "[Site]\r\nTitle=Simple site\r\n");
            var runner = (SimpleWebRunner)System.Web.Hosting.ApplicationHost.CreateApplicationHost(typeof(SimpleWebRunner), "/", site);
            string[] r = runner.start();
            // Separators are normalised before comparing the root path.
            Assert.Equal(site + "/", r[0].Replace('\\', '/'));
            Assert.Equal("Simple site", r[2]);
            // With the simple configuration, logs go to the same folder as the settings
            // (App_Data).
            Assert.Equal(r[1], r[3]);
        }

        [Fact]
        public void S1_StartUpForWebApp_ReadsSiteSettingsAndAppInfo()
        {
            string root = BaxApp.newTempDir("web");
            string site = Path.Combine(root, "site");
            Directory.CreateDirectory(Path.Combine(root, "appInfo", "cfgLocal"));
            Directory.CreateDirectory(Path.Combine(site, "App_Data", "designData", "cfg"));
            File.WriteAllText(Path.Combine(root, "appInfo", "cfgLocal", "settings.config"), "[App]\r\nColor=blue\r\n");
            File.WriteAllText(Path.Combine(site, "App_Data", "designData", "cfg", "appInfo.config"), "[AppData]\r\nName=Web Shop\r\nVersion=2.1\r\n");

            // A fresh domain with the same setup resolves the same assemblies while keeping this
            // domain's static configuration untouched.
            AppDomain dom = AppDomain.CreateDomain("webStart", null, AppDomain.CurrentDomain.SetupInformation);
            var runner = (WebStartRunner)dom.CreateInstanceAndUnwrap(typeof(WebStartRunner).Assembly.FullName, typeof(WebStartRunner).FullName);
            string[] r = runner.start(site);

            Assert.Equal(root + Path.DirectorySeparatorChar, r[0]);
            Assert.Equal(root + Path.DirectorySeparatorChar + "appInfo\\cfgLocal\\", r[1]);
            Assert.Equal("blue", r[2]);
            Assert.Equal("Web Shop", r[3]);
            Assert.Equal("2.1", r[4]);
            Assert.True(Directory.Exists(Path.Combine(root, "appInfo", "logs")));
        }
    }
}
