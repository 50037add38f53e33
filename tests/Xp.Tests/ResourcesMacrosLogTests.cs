using System;
using System.IO;
using Brivivio.BusinessMetaObjects;
using Brivivio.Foundation;
using XpExample;
using Xunit;

namespace Xp.Tests
{
    public class ResourcesMacrosLogTests
    {
        public ResourcesMacrosLogTests() { XpSite.Init(); }

        [Fact]
        public void X9_ResourceStrings_PerCulture()
        {
            File.WriteAllText(xpApp.PathGlobalizationStrings + "strs_es-MXContent.config", ";es-MX\nUsuario inválido.\n");
            // The culture folder must exist for ResourcePath to end in it; without it the path is
            // the bare globalization folder.
            Directory.CreateDirectory(xpApp.PathGlobalizationStrings + "es-MX");
            TxpResourceManager es = new TxpResourceManager();
            // Only the first tag of this Accept-Language style list is used, and it is split into
            // Lang and SubCult.
            es.SetCulture("es-MX,es;q=0.8");
            Assert.Equal("es-MX", es.TheCultureInfoName);
            Assert.Equal("es", es.Lang);
            Assert.Equal("MX", es.SubCult);
            Assert.Equal("Usuario inválido.", es.GetString("InvalidUser"));
            Assert.Equal("", es.GetString("InvalidPassword"));          // past the end of the content file
            // The physical path ends in a backslash, while the virtual path uses forward slashes.
            Assert.Equal(xpApp.PathGlobalizationStrings + @"es-MX\", es.ResourcePath);
            Assert.Equal("/app/globalization/es-MX/", es.ResourcePathVirtual);

            TxpResourceManager en = new TxpResourceManager();
            en.SetCulture("en-GB");                                       // not inventoried: "en" -> default
            Assert.Equal("default", en.TheCultureInfoName);
            Assert.Equal("Invalid user.", en.GetString("InvalidUser"));
            // The second argument is placed into the message text.
            Assert.Equal("Internal system error (code 10). Please contact the administrator.", en.GetString("ShowInternalSystemErrorMsg", "10"));
            Assert.Equal("", en.GetString("NoSuchKey"));
        }

        [Fact]
        public void X9_Mend_ResourcePathWithoutCultureFolderIsTheGlobalizationFolder()
        {
            TxpResourceManager de = new TxpResourceManager();
            de.SetCulture("de-DE");
            Assert.Equal(xpApp.PathGlobalizationStrings, de.ResourcePath);
            Assert.Equal("/app/globalization/", de.ResourcePathVirtual);
        }

        [Fact]
        public void X10_Macros_BuiltInsResourcesUserClassRegisteredDefaultAndUnknown()
        {
            TxpUser ana = XpSite.SignIn("ana");
            TCustomer cust = new TCustomer(ana);
            cust.Name.AsString = "ACME";
            TxpMacroParser parser = new TxpMacroParser(cust);
            parser.RegisterMacro("Greeting", (s, m) => "Hello");
            parser.RegisterDefaultReplacementMethod((s, m) => m == "Other" ? "from default" : "----NO----");
            string text = "%%Greeting%% %%Name%% (%%TheUser.IdUser%%/%%TheUser.IdRol%%/%%TheUser.FullName%%) %%rs:DlgOK%% "
                + "%%ApplicationURL%% %%Other%% [%%Missing%%] %%Date%%";
            parser.ReplaceMacros(ref text);
            // %%Name%% reads the customer's field, TheUser.* reads the signed-in user, rs: reads a
            // resource string, and the default method's "----NO----" falls through to the "--NO
            // VALUE FOR MACRO" text.
            Assert.Equal("Hello ACME (3/1/Ana Gil) OK /app/ from default [--NO VALUE FOR MACRO: Missing] " + DateTime.Now.ToShortDateString(), text);
        }

        [Fact]
        public void X11_AppLog_InfoErrorBlocksAndTransactions()
        {
            TxpAppLogger log = new TxpAppLogger();
            // The space becomes an underscore and ".log.config" is appended, as asserted below.
            log.LogFileName = "x11 app";
            log.ResetLogFile();
            log.LogInfo("started");
            log.LogCodeBlockStart("block");
            log.BeginTran();
            log.LogInfo("inside");
            Assert.DoesNotContain("inside", File.ReadAllText(log.LogFileNameFull));   // held until CommitTran
            log.CommitTran();
            log.LogCodeBlockEnd("block end");
            Assert.False(log.InErrorState);
            log.LogError("failed");
            Assert.True(log.InErrorState);
            Assert.Equal(xpApp.PathLogs + "x11_app.log.config", log.LogFileNameFull);
            string[] lines = File.ReadAllLines(log.LogFileNameFull);
            // The transaction's line is indented two spaces, and the block markers take the " { "
            // and " } " tags.
            Assert.Equal(5, lines.Length);
            Assert.EndsWith("-Inf--started", lines[0]);
            Assert.EndsWith("- { --block", lines[1]);
            Assert.EndsWith("-Inf--  inside", lines[2]);
            Assert.EndsWith("- } --block end", lines[3]);
            Assert.EndsWith("-Err--failed", lines[4]);
            Assert.Equal("failed", log.LastError);
        }
    }
}
