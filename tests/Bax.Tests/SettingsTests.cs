/*
 * Takes a settings file through loading, automatic ciphering of its _CF key, writing new keys and
 * sections, reloading, and recovery from the .bak copy.
 */
using System.IO;
using Brivivio.foundation;
using Xunit;

namespace Bax.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void S2_Settings_ReadWriteCipherAndBackup()
        {
            string d = BaxApp.newTempDir("settings");
            string f = Path.Combine(d, "app.config");
            // Lines starting with ; are comments. Pwd_CF's value holds a second '=', so only the
            // first '=' splits key from value. The tab-indented Title line is still read as a key.
            File.WriteAllText(f, "; comment\r\n; keys with _CF or _PATH\r\n[Db]\r\nServer=127.0.0.1\r\nPwd_CF=top=secret\r\n[App]\r\nName=Demo\r\n\tTitle=My demo\r\n");

            var s = new TbaxSettings();
            s.loadFromFile(f);
            Assert.Equal("127.0.0.1", s.s("Db", "Server", ""));
            // Section and key lookups ignore case.
            Assert.Equal("top=secret", s.getString("db", "pwd_cf"));
            Assert.Equal("My demo", s.s("App", "Title", ""));
            string onDisk = File.ReadAllText(f);
            // Loading rewrote the file with the _CF value ciphered behind the BXC marker and left
            // a .bak copy next to it.
            Assert.DoesNotContain("top=secret", onDisk);
            Assert.Contains("Pwd_CF=BXC", onDisk);
            Assert.True(File.Exists(f + ".bak"));

            // Changes written with true are already on disk when s2 loads the same file below.
            s.setString("App", "Count", "5", true);
            s.setString("Mail", "Host", "localhost", true);
            s.setSectionComment("Extra", "added later");
            s.setString("Extra", "Key", "v", true);
            // sections holds lowercase names in the order they were first seen, with new ones
            // appended.
            Assert.Equal(new[] { "db", "app", "mail", "extra" }, s.sections);
            var s2 = new TbaxSettings();
            s2.loadFromFile(f);
            Assert.Equal(5, s2.getInt("App", "Count", 0));
            Assert.Equal("localhost", s2.s("Mail", "Host", ""));
            Assert.Equal("Demo", s2.s("App", "Name", ""));
            Assert.Equal("v", s2.s("Extra", "Key", ""));

            // A lost file comes back from its .bak copy.
            File.Delete(f);
            var s3 = new TbaxSettings();
            s3.loadFromFile(f);
            // The value recovered from the backup still deciphers to the original text.
            Assert.Equal("top=secret", s3.s("Db", "Pwd_CF", ""));
        }
    }
}
