// Jobs I1-I5 of 008_NETIISTool: each runs NETIISTool.exe (its Main) under Mono on the IIS stand-in, with its own
// metabase file and registry in a temp folder, and checks the metabase file afterwards.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace NETIISTool.Tests
{
    public class NETIISToolTests : IDisposable
    {
        /// <summary>
        /// NETIISTool.exe and the MetaBase.xml template are expected in the same folder as the test
        /// assembly.
        /// </summary>
        static readonly string bin = Path.GetDirectoryName(new Uri(typeof(NETIISToolTests).Assembly.CodeBase).LocalPath);
        readonly string dir = Path.Combine(Path.GetTempPath(), "netiistool-" + Guid.NewGuid().ToString("N"));
        string MetaBase { get { return Path.Combine(dir, "MetaBase.xml"); } }
        int exitCode;

        public NETIISToolTests()
        {
            Directory.CreateDirectory(dir);
            // Each test edits its own copy, so changes to the metabase never reach another test.
            File.Copy(Path.Combine(bin, "MetaBase.xml"), MetaBase);
            // Every test starts as version 6; the IIS5 test overwrites the value before running
            // anything.
            SetMajorVersion(6);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        // InetStp\MajorVersion in the Mono file registry the program reads (MONO_REGISTRY_PATH).
        void SetMajorVersion(int aVersion)
        {
            string lKey = Path.Combine(dir, "registry", "LocalMachine", "software", "microsoft", "inetstp");
            Directory.CreateDirectory(lKey);
            File.WriteAllText(Path.Combine(lKey, "values.xml"), "<values><value name=\"MajorVersion\" type=\"int\">" + aVersion + "</value></values>");
        }

        string Run(params string[] aArgs)
        {
            // Each argument is quoted so "Default Web Site" stays one argument and an empty string
            // still reaches the program as "".
            var lInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "NETIISTool.exe") + "\" " + string.Join(" ", aArgs.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            lInfo.EnvironmentVariables["IIS_METABASE_PATH"] = MetaBase;
            lInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "registry");
            // Mono maps paths case-insensitively and accepts backslashes, so Windows-style paths
            // resolve on a case-sensitive file system.
            lInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process lProcess = Process.Start(lInfo))
            {
                // Standard error is drained in the background while standard output is read, so a
                // full pipe cannot block the child process.
                var lErr = lProcess.StandardError.ReadToEndAsync();
                string lOut = lProcess.StandardOutput.ReadToEnd();
                lProcess.WaitForExit();
                exitCode = lProcess.ExitCode;
                // The result is all of standard output followed by all of standard error, not
                // interleaved.
                return lOut + lErr.Result;
            }
        }

        // The metabase key at W3SVC/<aNames...> in the metabase file, or null.
        XElement Key(params string[] aNames)
        {
            // The first Key under the root is W3SVC, and the null-conditional returns null at the
            // first missing level instead of throwing.
            XElement lNode = XDocument.Load(MetaBase).Root.Element("Key");
            foreach (string lName in aNames)
                lNode = lNode?.Elements("Key").FirstOrDefault(k => (string)k.Attribute("Name") == lName);
            return lNode;
        }

        void AddKey(XElement aKey, params string[] aUnder)
        {
            XDocument lDoc = XDocument.Load(MetaBase);
            XElement lNode = lDoc.Root.Element("Key");
            foreach (string lName in aUnder)
                lNode = lNode.Elements("Key").First(k => (string)k.Attribute("Name") == lName);
            lNode.Add(aKey);
            lDoc.Save(MetaBase);
        }

        static XElement VDir(string aName, params object[] aContent)
        {
            return new XElement("Key", new XAttribute("Name", aName), new XAttribute("Class", "IIsWebVirtualDir"), aContent);
        }

        string W3svcStatus()
        {
            return (string)XDocument.Load(MetaBase).Root.Element("Service").Attribute("Status");
        }

        [Fact]
        public void I1_ListWebSites_PrintsEachSiteName()
        {
            AddKey(new XElement("Key", new XAttribute("Name", "3"), new XAttribute("Class", "IIsWebServer"), new XAttribute("ServerComment", "Shop")));
            string lBefore = File.ReadAllText(MetaBase);

            // Sites print in metabase order, each ending in "\n", so the appended site 3 comes
            // last.
            Assert.Equal("Default Web Site\nIntranet\nShop\n", Run("listwebsites", "localhost"));
            Assert.Equal(lBefore, File.ReadAllText(MetaBase));
        }

        [Fact]
        public void I2_GetVdir_PrintsSitesAndVirtualDirectoryTrees()
        {
            AddKey(VDir("shop", VDir("admin")), "1", "Root");
            string lBefore = File.ReadAllText(MetaBase);

            string[] lLines = Run("getvdir", "localhost").Split('\n');

            // Each nesting level adds two spaces; Intranet has no directories, and the final
            // newline leaves a trailing empty element.
            Assert.Equal(new[] { "Default Web Site", "  shop|IIS://localhost/w3svc/1/Root/shop",
                "    admin|IIS://localhost/w3svc/1/Root/shop/admin", "Intranet", "" }, lLines);
            Assert.Equal(lBefore, File.ReadAllText(MetaBase));
        }

        [Fact]
        public void I3_StopStartRestartAppPool_ChangeThePoolState()
        {
            Run("stop", "localhost", "IntranetPool");
            // A stopped pool is stored as AppPoolState 4 and a started one as 2.
            Assert.Equal("4", (string)Key("AppPools", "IntranetPool").Attribute("AppPoolState"));

            // Restarting a stopped pool fails with this message and a nonzero exit code.
            Assert.Contains("The service has not been started.", Run("restartapppool", "localhost", "IntranetPool"));
            Assert.NotEqual(0, exitCode);

            Run("start", "localhost", "IntranetPool");
            Assert.Equal("2", (string)Key("AppPools", "IntranetPool").Attribute("AppPoolState"));
            Assert.Equal("", Run("restartapppool", "localhost", "IntranetPool"));
            Assert.Equal(0, exitCode);
        }

        [Fact]
        public void I4_Create_AddsTheVirtualDirectoryAsApplicationInThePool()
        {
            // A nested directory of the same name is not the one the create replaces.
            AddKey(VDir("blog", VDir("shop")), "1", "Root");
            // The verbatim string passes doubled backslashes, which are stored as single ones; an
            // empty parent puts the directory directly under Root.
            Assert.Equal("", Run("create", "localhost", "Default Web Site", "shop", @"c:\\sites\\shop", "", "ShopPool"));

            XElement lShop = Key("1", "Root", "shop");
            Assert.Equal("IIsWebVirtualDir", (string)lShop.Attribute("Class"));
            Assert.Equal(@"c:\sites\shop", (string)lShop.Attribute("Path"));
            Assert.Equal("True|False|False|True|True|default.aspx", string.Join("|", new[] { "AccessRead", "AccessWrite",
                "AccessExecute", "AccessScript", "AuthNTLM", "DefaultDoc" }.Select(p => (string)lShop.Attribute(p))));
            Assert.Equal("/LM/W3SVC/1/Root/shop", (string)lShop.Attribute("AppRoot"));
            Assert.Equal("ShopPool", (string)lShop.Attribute("AppPoolId"));
            Assert.Equal("2", (string)Key("AppPools", "ShopPool").Attribute("AppPoolState"));
            Assert.NotNull(Key("1", "Root", "blog", "shop"));
        }

        [Fact]
        public void I4_Create_JustForRead_LeavesAPlainDirectoryWithoutScripts()
        {
            AddKey(VDir("shop"), "2", "Root");

            Assert.Equal("", Run("create", "localhost", "Intranet", "docs", @"c:\docs", "shop", "IntranetPool", "JustForRead"));

            XElement lDocs = Key("2", "Root", "shop", "docs");
            Assert.Equal("False", (string)lDocs.Attribute("AccessScript"));
            // JustForRead leaves the directory without an AppRoot, so it is not made an
            // application.
            Assert.Null(lDocs.Attribute("AppRoot"));
        }

        [Fact]
        public void I4_Create_MissingParentPath_GivesVirtualPathNotFound()
        {
            string lOut = Run("create", "localhost", "Default Web Site", "shop", @"c:\shop", "nope", "DefaultAppPool");

            // The message names the site and the missing parent, and nothing is created.
            Assert.Equal("Virtual Path Not Found. Create it first: Default Web Site/nope\n", lOut);
            Assert.Null(Key("1", "Root", "shop"));
        }

        [Fact]
        public void I5_Delete_RemovesTheVirtualDirectory()
        {
            AddKey(VDir("shop", VDir("admin")), "1", "Root");

            // The path is relative to the site's Root, and only its last segment is removed.
            Assert.Equal("", Run("delete", "localhost", "Default Web Site", "shop/admin"));

            Assert.Null(Key("1", "Root", "shop", "admin"));
            Assert.NotNull(Key("1", "Root", "shop"));
        }

        [Fact]
        public void IIS5_StopAndCreate_UseTheW3svcServiceAndParentPaths()
        {
            SetMajorVersion(5);

            Run("stop", "localhost", "DefaultAppPool");
            // Under version 5, stop acts on the W3SVC service status while the pool state stays 2.
            Assert.Equal("Stopped", W3svcStatus());
            Assert.Equal("2", (string)Key("AppPools", "DefaultAppPool").Attribute("AppPoolState"));

            Assert.Equal("", Run("create", "localhost", "Default Web Site", "shop", @"c:\shop", "", "DefaultAppPool"));
            XElement lShop = Key("1", "Root", "shop");
            Assert.Equal("True", (string)lShop.Attribute("AspEnableParentPaths"));
            Assert.Equal("1", (string)lShop.Attribute("AppIsolated"));
            // Version 5 marks the application with AppIsolated instead of assigning a pool.
            Assert.Null(lShop.Attribute("AppPoolId"));
            Assert.Equal("Running", W3svcStatus());
        }
    }
}
