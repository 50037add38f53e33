using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace MacroTempProcessor.Tests
{
    /// <summary>
    /// Runs macroTempProcessor.exe as a user does (mono, MONO_IOMAP=all, the net stand-in on PATH)
    /// on a copy of the example shipped in 005_part/example, with the output below a "D:" folder.
    /// </summary>
    public class MacroTempProcessorTests : IDisposable
    {
        static readonly string RepoRoot = FindRepoRoot();
        readonly string work = Path.Combine(Path.GetTempPath(), "mtp_" + Guid.NewGuid().ToString("N"));

        static string FindRepoRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test binaries to the first folder that contains 005_part.
            while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "005_part")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }

        public void Dispose()
        {
            if (Directory.Exists(work)) Directory.Delete(work, true);
        }

        string Model => Path.Combine(work, "Model.xml");
        string Templates => Path.Combine(work, "templates");
        /// <summary>
        /// The output lies inside work, so Dispose removes it.
        /// </summary>
        string Out => Path.Combine(work, "D:", "gen", "App");
        string Act => Path.Combine(Out, "act");

        /// <summary>Copies the shipped example into the work folder.</summary>
        void CopyExample()
        {
            string ex = Path.Combine(RepoRoot, "005_part", "example");
            foreach (string f in Directory.GetFiles(ex, "*", SearchOption.AllDirectories))
            {
                // The + 1 skips the separator after the example folder path.
                string to = Path.Combine(work, f.Substring(ex.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(f, to);
            }
            // TMPDIR points at tmp, and the output goes below D:, so both must exist before a run.
            Directory.CreateDirectory(Path.Combine(work, "D:"));
            Directory.CreateDirectory(Path.Combine(work, "tmp"));
        }

        (int code, string output) Run(string aWrapper, params string[] aArgs)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "macroTempProcessor.exe");
            // Every argument is quoted, the exe first, so paths with spaces stay whole.
            string args = string.Join(" ", new[] { exe }.Concat(aArgs).Select(a => "\"" + a + "\""));
            // With a wrapper such as "10 xvfb-run -a", the command becomes "timeout 10 xvfb-run -a
            // mono ...", which is ended after 10 s.
            var psi = new ProcessStartInfo(aWrapper == null ? "mono" : "timeout", aWrapper == null ? args : aWrapper + " mono " + args)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = work
            };
            // MONO_IOMAP=all makes Mono ignore case and accept backslashes in paths.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["TMPDIR"] = Path.Combine(work, "tmp");
            // The stubs folder comes first on PATH, so its commands win over system ones.
            psi.EnvironmentVariables["PATH"] = Path.Combine(RepoRoot, "stubs", "net") + ":" + Environment.GetEnvironmentVariable("PATH");
            using (var p = Process.Start(psi))
            {
                // stderr is read in the background while stdout is read to the end, so neither
                // pipe can fill and stall the child.
                var err = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(180000), "macroTempProcessor did not end");
                // stdout comes first, then stderr.
                return (p.ExitCode, output + err.Result);
            }
        }

        (int code, string output) Generate(params string[] aExtra)
        {
            // Positional arguments: model, templates, output folder, log folder, then extras such
            // as "multiapp".
            var r = Run(null, new[] { Model, Templates, Out, Path.Combine(work, "log") }.Concat(aExtra).ToArray());
            Assert.True(r.code == 0, r.output);
            return r;
        }

        static void Edit(string aFile, string aOld, string aNew)
        {
            string s = File.ReadAllText(aFile);
            // A template that loses the marker fails here instead of silently leaving the file
            // unedited.
            Assert.Contains(aOld, s);
            File.WriteAllText(aFile, s.Replace(aOld, aNew));
        }

        [Fact]
        public void M1_GenerateFromExampleModel_ExpandsTemplatesAndKeepsCustomCodeOnSecondRun()
        {
            CopyExample();
            Generate();

            Assert.Equal(File.ReadAllText(Path.Combine(Templates, "LEEME.txt")), File.ReadAllText(Path.Combine(Act, "LEEME.txt")));
            string info = File.ReadAllText(Path.Combine(Act, "app", "appInfo.ini"));
            Assert.Contains("exe=ventas", info);
            Assert.Contains("kind=console", info);
            Assert.DoesNotContain("kind=web", info);
            Assert.Contains("C2=Pedido", info);
            string cls = File.ReadAllText(Path.Combine(Act, "logic", "classes", "Ventas", "TCliente.cs"));
            Assert.Contains("using System;", cls);
            Assert.Contains("public sealed class TCliente : TbaxClass", cls);
            Assert.Contains("public object Nombre;   // VARCHAR(80)", cls);
            Assert.Contains("return \"Hola \" + Nombre;", cls);
            Assert.Contains("cRecursive = false", File.ReadAllText(Path.Combine(Act, "logic", "classes", "Ventas", "TPedido_Cliente.cs")));
            Assert.Contains("Pedido = opW.getClsWithId(\"C2\") as TPedido;", File.ReadAllText(Path.Combine(Act, "logic", "opws", "Ventas", "OpW_Ventas_1_1.cs")));
            string cx = Path.Combine(Act, "app", "cx_Principal.sql");
            Assert.Contains("server=(local);database=ventas;", File.ReadAllText(cx));
            Assert.True(File.Exists(Path.Combine(work, "log", "macroTempProcessor.log")));

            // Hand edits inside custom-code blocks of a class, a plain (.p.) and a @foreach-cxadbms file.
            Edit(Path.Combine(Act, "logic", "classes", "Ventas", "TCliente.cs"), "// Own code of the class goes here; it is kept when the class is generated again.", "int mine = 1;");
            // The insertion goes before the end marker, so it lands inside the custom-code block.
            Edit(Path.Combine(Act, "app", "appInfo.ini"), "/* Custom code ends */", "extra=1\n/* Custom code ends */");
            Edit(cx, "/* Custom code ends */", "GO -- mine\n/* Custom code ends */");
            Generate();

            Assert.Contains("int mine = 1;", File.ReadAllText(Path.Combine(Act, "logic", "classes", "Ventas", "TCliente.cs")));
            Assert.Contains("extra=1", File.ReadAllText(Path.Combine(Act, "app", "appInfo.ini")));
            Assert.Contains("GO -- mine", File.ReadAllText(cx));
            // Regeneration leaves exactly one v_1_*.zip in App_backups, beside the output folder,
            // and it holds the edited class.
            string zip = Directory.GetFiles(Path.Combine(work, "D:", "gen", "App_backups"), "v_1_*.zip").Single();
            using (var z = ZipFile.OpenRead(zip))
            {
                // Entry names may use backslashes, so they are normalised before comparing.
                var entry = z.Entries.Single(e => e.FullName.Replace('\\', '/') == "act/logic/classes/Ventas/TCliente.cs");
                using (var r = new StreamReader(entry.Open()))
                {
                    Assert.Contains("int mine = 1;", r.ReadToEnd());
                }
            }
        }

        [Fact]
        public void M1_MissingModelFile_IsReportedAndNothingGenerated()
        {
            CopyExample();
            // The argument check shows a message box after the console text: run it under Xvfb and end it.
            var r = Run("10 xvfb-run -a", Path.Combine(work, "none.xml"), Templates, Out, Path.Combine(work, "log"));
            // The check must name the missing file.
            Assert.Contains("Model file: " + Path.Combine(work, "none.xml") + " not found.", r.output);
            // A failed argument check must create no output folder.
            Assert.False(Directory.Exists(Out));
        }

        [Fact]
        public void M2_MultiApp_WritesAppFilesUnderAppExeNameAndKeepsCustomCode()
        {
            CopyExample();
            // In multiapp mode the output goes under gen/Ventas instead of gen/App, and app files
            // go to app_ventas.
            Generate("multiapp");

            string act = Path.Combine(work, "D:", "gen", "Ventas", "act");
            Assert.False(Directory.Exists(Path.Combine(act, "app")));
            string info = Path.Combine(act, "app_ventas", "appInfo.ini");
            Assert.Contains("app_ventas", File.ReadAllText(info));
            Assert.True(File.Exists(Path.Combine(act, "logic", "classes", "Ventas", "TPedido.cs")));
            Edit(info, "/* Custom code ends */", "extra=2\n/* Custom code ends */");
            Generate("multiapp");

            Assert.Contains("extra=2", File.ReadAllText(info));
        }

        [Fact]
        public void M3_TestMode_StartsFrameworkAndEnds()
        {
            Directory.CreateDirectory(work);
            var r = Run(null, "test");
            Assert.Equal(0, r.code);
            // The expected text is matched exactly, spelling included.
            Assert.Contains("Starts. Just testing valid assambly...Ends.", r.output);
        }

        [Fact]
        public void PreservedFile_KeepsHandEditOnRegeneration()
        {
            CopyExample();
            // A ".preserve." template produces keep.txt. For the example model, %%AppVersion%%
            // expands to 2.
            File.WriteAllText(Path.Combine(Templates, "app", "keep.preserve.txt"), "version=%%AppVersion%%\n");
            Generate();
            string kept = Path.Combine(Act, "app", "keep.txt");
            Assert.Equal("version=2\n", File.ReadAllText(kept));
            File.WriteAllText(kept, "mine\n");
            // The second run must leave the edited keep.txt as it is.
            Generate();

            Assert.Equal("mine\n", File.ReadAllText(kept));
        }

        [Fact]
        public void RootFiles_AreMovedBesideAct()
        {
            CopyExample();
            // Files under @rootFiles must end up in the output folder beside act, and the folder
            // itself must not be copied into act.
            Directory.CreateDirectory(Path.Combine(Templates, "@rootFiles"));
            File.WriteAllText(Path.Combine(Templates, "@rootFiles", "build.bat"), "msbuild\n");
            Generate();

            Assert.Equal("msbuild\n", File.ReadAllText(Path.Combine(Out, "build.bat")));
            Assert.False(Directory.Exists(Path.Combine(Act, "@rootFiles")));
        }
    }
}
