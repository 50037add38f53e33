using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Brivivio.IISMgr;
using Xunit;

namespace BaxNet.Tests
{
    /// <summary>S13: TbaxIIS7/TbaxIIS7Site on the Microsoft.Web.Administration stand-in (an applicationHost.config file).</summary>
    public class S13_IIS7Tests
    {
        [Fact]
        public void S13_IIS7_CreateVirtualDirAndAppWithNewPoolAndCommit()
        {
            string dir = Loopback.newDir("iis7");
            string config = dir + "applicationHost.config";
            // A minimal host file: one pool in Classic mode and one site with a root application
            // and virtual directory.
            File.WriteAllText(config,
                "<configuration><system.applicationHost>" +
                "<applicationPools><add name=\"DefaultAppPool\" managedPipelineMode=\"Classic\" /></applicationPools>" +
                "<sites><site name=\"Default Web Site\" id=\"1\"><application path=\"/\" applicationPool=\"DefaultAppPool\">" +
                "<virtualDirectory path=\"/\" physicalPath=\"" + dir + "wwwroot\" /></application>" +
                "<bindings><binding protocol=\"http\" bindingInformation=\"*:80:\" /></bindings></site></sites>" +
                "</system.applicationHost></configuration>");
            // Must be set before new TbaxIIS7() below, since it names the file to open.
            Environment.SetEnvironmentVariable("IIS7_APPHOST_CONFIG", config);

            TbaxIIS7 iis = new TbaxIIS7();
            // The argument is expected after the site names from the file.
            Assert.Equal(new[] { "Default Web Site", "extra" }, iis.getWebSites("extra"));
            Assert.Null(iis.getWebSiteWithName("Nowhere"));
            // The lookup must ignore case: "default web site" finds "Default Web Site".
            TbaxIIS7Site site = iis.getWebSiteWithName("default web site");
            Assert.False(site.virtualDirExists("/docs"));
            // Given without a leading slash and with a trailing one, yet checked as "/docs". The
            // physical folder must also be created.
            site.createVirtualDir("docs/", dir + "docs");
            Assert.True(site.virtualDirExists("/docs"));
            Assert.True(Directory.Exists(dir + "docs"));
            // ShopPool does not exist yet. It must be created with the settings asserted below.
            site.createApp("/shop", dir + "shop", "ShopPool");
            site.createApp("/legacy", dir + "legacy", "DefaultAppPool");
            // The XML is read back only after commitChanges, so everything above must reach the
            // file here.
            site.commitChanges();

            XElement host = XDocument.Load(config).Root.Element("system.applicationHost");
            XElement siteXml = host.Element("sites").Element("site");
            XElement root = siteXml.Elements("application").Single(a => (string)a.Attribute("path") == "/");
            Assert.Equal(dir + "docs", (string)root.Elements("virtualDirectory").Single(v => (string)v.Attribute("path") == "/docs").Attribute("physicalPath"));
            XElement shop = siteXml.Elements("application").Single(a => (string)a.Attribute("path") == "/shop");
            Assert.Equal("ShopPool", (string)shop.Attribute("applicationPool"));
            Assert.Equal(dir + "shop", (string)shop.Element("virtualDirectory").Attribute("physicalPath"));
            XElement pool = host.Element("applicationPools").Elements("add").Single(p => (string)p.Attribute("name") == "ShopPool");
            Assert.Equal("Integrated", (string)pool.Attribute("managedPipelineMode"));
            Assert.Equal("v4.0", (string)pool.Attribute("managedRuntimeVersion"));
            Assert.Equal("true", (string)pool.Attribute("enable32BitAppOnWin64"));
            // An existing pool keeps its own settings.
            XElement defPool = host.Element("applicationPools").Elements("add").Single(p => (string)p.Attribute("name") == "DefaultAppPool");
            Assert.Equal("Classic", (string)defPool.Attribute("managedPipelineMode"));
            Assert.Null(defPool.Attribute("managedRuntimeVersion"));

            // A new TbaxIIS7 reads the committed file, so the change must persist.
            Assert.True(new TbaxIIS7().getWebSiteWithName("Default Web Site").virtualDirExists("/docs"));
        }
    }
}
