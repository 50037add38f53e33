using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;
using xpcDoc01;

namespace XpcDoc.Tests
{
    /// <summary>
    /// Builds a small input folder, runs the documenter over it and checks the generated pages.
    /// </summary>
    public class DocumenterTests
    {
        // A model of two classes (Member without fk, relationsFrom, parents and methods), a menu
        // with one branch and one documented use case.
        const string ModelXml = @"<?xml version='1.0' encoding='utf-8'?>
<model>
  <application name='Library' description='Lends books.' />
  <menu id='0' caption='Root'>
    <menu id='7' caption='Desk' description='Front desk.'>
      <menu id='8' caption='Lend a book' description='The clerk lends a book.' />
    </menu>
  </menu>
  <DocUseCases><cdeuDoc id='8' name='Lending' description='A member takes a book.' /></DocUseCases>
  <class id='K1' name='Member' table='members' description='Reads %%Ent:Loan%% books.'>
    <pk><attrpk name='Card' fieldname='card' datatype='int' size='0' description='Card number.' /></pk>
    <attributes><attrdata name='Surname' fieldname='surname' datatype='char' size='40' nominal='1' required='1' duplicity='0' visible='1' persistent='1' description='Family name.' /></attributes>
    <relationsTo><relationTo from='Member' to='Loan' kind='Asociacion' cardinalityOri='1' cardinalityDest='0..n' /></relationsTo>
    <childs><child name='Loan' /></childs>
  </class>
  <class id='K2' name='Loan' table='loans' description='A book lent.'>
    <pk><attrpk name='Id' fieldname='id' datatype='int' size='0' description='Loan number.' /></pk>
    <fk><attrfk name='Member' fieldname='card' datatype='int' size='0' description='Borrower.' /></fk>
    <attributes><attrdata name='Due' fieldname='due' datatype='datetime' size='0' nominal='0' required='1' duplicity='1' visible='1' persistent='1' description='Return date.' /></attributes>
    <relationsTo />
    <relationsFrom><relationFrom from='Member' to='Loan' kind='Asociacion' cardinalityOri='1' cardinalityDest='0..n' /></relationsFrom>
    <parents><parent name='Member' /></parents>
    <childs />
    <methods><method header='void Close()' type='public' description='Ends the loan.' code='open = false;' /></methods>
  </class>
</model>";

        static string MakeInDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "xpcdoc_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "in"));
            File.WriteAllText(Path.Combine(dir, "in", "Model.xml"), ModelXml);
            // Two spaces per nesting level. Member (K1) sits above Loan (K2), which gives the
            // hierarchy spans checked on K2.htm.
            File.WriteAllText(Path.Combine(dir, "in", "LDeJerarquia.txt"), "Cla:Lending\n  Ent:Member:K1\n    Cla:Papers\n      Ent:Loan:K2\n");
            // The name matches use case id 8. The test only checks that the file is copied into
            // "diagrams".
            File.WriteAllBytes(Path.Combine(dir, "in", "CdeU_8.jpg"), new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            return dir;
        }

        static string Read(string aDir, string aFile)
        {
            return File.ReadAllText(Path.Combine(aDir, aFile));
        }

        [Fact]
        public void D1_DocumentModel_WritesSiteFromMain()
        {
            string dir = MakeInDir();
            string inDir = Path.Combine(dir, "in"), outDir = Path.Combine(dir, "site");
            // The assembly path and both folders are quoted so temp paths with spaces stay single
            // arguments.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + typeof(TDocumenter).Assembly.Location + "\" \"" + inDir + "\" \"" + outDir + "\"");
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            // Makes Mono ignore case and map '\' in paths.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process p = Process.Start(psi))
            {
                // Reads all output before waiting, so a full pipe cannot block the child; the
                // output becomes the failure message.
                string output = p.StandardOutput.ReadToEnd();
                // Allows two minutes.
                Assert.True(p.WaitForExit(120000));
                Assert.True(p.ExitCode == 0, output);
            }
            string index = Read(outDir, "Index.htm");
            Assert.Contains("<h1>Library</h1>", index);
            Assert.Contains("Lends books.", index);
            Assert.Contains("<a href='K1.htm'>Member</a>", index);
            Assert.Contains("<span class='SubMenu'>Desk</span>", index);
            Assert.Contains("<a href='uc_8.htm'>Lend a book</a>", index);
            Assert.Contains("<a href='ucd_8.htm'>Lending</a>", index);

            string loan = Read(outDir, "K2.htm");
            // A size of 0 appears as "-".
            Assert.Contains("<td>Id</td><td>id</td><td>int</td><td>-</td><td>Loan number.</td>", loan);
            Assert.Contains("<td>Member</td><td>card</td>", loan);
            Assert.Contains("<td>Due</td><td>due</td><td>datetime</td>", loan);
            // Row order is from, cardinalityOri, kind, cardinalityDest, to.
            Assert.Contains("<td><a href='K1.htm'>Member</a></td><td>1</td><td>Asociacion</td><td>0..n</td><td><a href='K2.htm'>Loan</a></td>", loan);
            Assert.Contains("<h3>void Close()</h3>", loan);
            // Spaces in method code are written as &nbsp;.
            Assert.Contains("open&nbsp;=&nbsp;false;", loan);
            Assert.Contains("<span class='HierarchyClassNormal'><a href='K1.htm'>Member</a></span>", loan);
            Assert.Contains("<span class='HierarchyClassHighlight'>Loan</span>", loan);
            // The %%Ent:Loan%% macro in Member's description must resolve on every page.
            Assert.DoesNotContain("Macro not found", loan + Read(outDir, "K1.htm"));
            Assert.Contains("<td>Surname</td><td>surname</td><td>char</td>", Read(outDir, "K1.htm"));

            Assert.Contains("The clerk lends a book.", Read(outDir, "uc_8.htm"));
            Assert.Contains("<img src='diagrams/CdeU_8.jpg'>", Read(outDir, "ucd_8.htm"));
            // The Desk branch also gets a page, though only id 8 has a use case entry.
            Assert.True(File.Exists(Path.Combine(outDir, "uc_7.htm")));
            Assert.True(File.Exists(Path.Combine(outDir, "theme", "HierarchyUp.gif")));
            Assert.Contains(".HierarchyClassHighlight", Read(Path.Combine(outDir, "theme"), "xpcDoc.css"));
            Assert.True(File.Exists(Path.Combine(outDir, "diagrams", "CdeU_8.jpg")));
            Assert.True(File.Exists(Path.Combine(inDir, "Documenter.log")));
            // Reached only when every assert passes; a failing run leaves its folder behind.
            Directory.Delete(dir, true);
        }

        [Fact]
        public void D1_Main_WithoutOutDir_StopsWithUsage()
        {
            MethodInfo main = typeof(TDocumenter).Assembly.EntryPoint;
            // Only one argument is given. Reflection wraps Main's exception, so the usage text is
            // on InnerException.
            TargetInvocationException e = Assert.Throws<TargetInvocationException>(() => main.Invoke(null, new object[] { new string[] { "in" } }));
            Assert.StartsWith("Usage: xpcDoc01", e.InnerException.Message);
        }

        [Fact]
        public void EntMacro_LinksClassByName()
        {
            string dir = MakeInDir();
            // Both folders end with '/', as XpEnv does for physical folders.
            new TDocumenter(Path.Combine(dir, "in") + "/", Path.Combine(dir, "site") + "/").DoYourThing(false);
            // The macro looks up the class by name and links to its id page.
            Assert.Contains("Reads <a href='K2.htm'>Loan</a> books.", Read(Path.Combine(dir, "site"), "K1.htm"));
            Directory.Delete(dir, true);
        }
    }
}
