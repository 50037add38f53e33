using System.IO;
using System.Linq;
using Brivivio.compress;
using Brivivio.foundation;
using Xunit;

namespace Bax.Tests
{
    public class FormatsZipTests
    {
        [Fact]
        public void S15_ResourceSet_FormatsFromSettings()
        {
            BaxApp.ensureStarted();
            // An Accept-Language value; the first culture listed, es-MX, is the one chosen.
            TbaxResourceSet rs = sydanoResourceManager.getResourceSet("es-MX,es;q=0.9,en;q=0.8");
            Assert.Equal("es-MX", rs.cultureName);
            Assert.Equal("es", rs.lang);
            Assert.Equal("MX", rs.subCult);
            // These come from the [Formats] and [Formats_es-MX] sections written by
            // BaxApp.ensureStarted.
            Assert.Equal("Y-m-d", rs.getFormatForSmartType(TiSmartType.Date));
            Assert.Equal("MX$ 0.00", rs.getFormatForSmartType(TiSmartType.Currency));
            Assert.Equal("yyyy-MM-dd", rs.getGlobalDateFormat());
            // Sets are kept by language: another Spanish culture gets the same set.
            Assert.Same(rs, sydanoResourceManager.getResourceSet("es-AR"));
            // Neither section of the test file sets Time, so this is the framework's own default.
            Assert.Equal("H:i", sydanoResourceManager.getResourceSet("fr-FR").getFormatForSmartType(TiSmartType.Time));
        }

        [Fact]
        public void S16_ZipDirectory_EntriesUnderGivenFolder()
        {
            string d = BaxApp.newTempDir("zip");
            string src = Path.Combine(d, "act");
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            File.WriteAllText(Path.Combine(src, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(src, "sub", "b.txt"), "beta");
            // The backups folder does not exist yet, so zipDirectory has to create it.
            string zip = Path.Combine(d, "backups", "v_1.zip");

            // The prefix ends in a backslash, yet the entries come out with forward slashes, as
            // zip entry names use.
            sydanoCompress.zipDirectory(zip, src, "act\\");

            using (var z = Ionic.Zip.ZipFile.Read(zip))
            {
                var names = z.Entries.Where(e => !e.IsDirectory).Select(e => e.FileName).OrderBy(n => n).ToArray();
                Assert.Equal(new[] { "act/a.txt", "act/sub/b.txt" }, names);
                var ms = new MemoryStream();
                z["act/sub/b.txt"].Extract(ms);
                Assert.Equal("beta", System.Text.Encoding.UTF8.GetString(ms.ToArray()));
            }
        }
    }
}
