using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Brivivio.foundation;
using Xunit;

namespace Bax.Tests
{
    public class RuleTests
    {
        [Fact]
        public void Appends_FromTwoWritersAtOnce_AllLand()
        {
            string f = Path.Combine(BaxApp.newTempDir("append"), "log.txt");
            // The worker uses the ANSI append and the caller the plain one, on the same file at
            // the same time. 400 whole lines means no append was lost or merged into another.
            var t = new Thread(() => { for (int i = 0; i < 200; i++) sydanoIO.appendToFileANSI(f, "worker " + i); });
            t.Start();
            for (int i = 0; i < 200; i++) sydanoIO.appendToFile(f, "caller " + i);
            t.Join();
            // Every line is ASCII, so reading as UTF-8 matches either writer's encoding.
            string[] lines = File.ReadAllLines(f, Encoding.UTF8);
            Assert.Equal(400, lines.Length);
            Assert.Equal(200, lines.Count(l => l.StartsWith("worker ")));
        }

        [Fact]
        public void StringAndEncoding_WritesBackInTheEncodingRead()
        {
            string d = BaxApp.newTempDir("enc");
            string f = Path.Combine(d, "t.txt");
            // Encoding.Unicode writes UTF-16 little-endian with the FF FE byte-order mark.
            File.WriteAllText(f, "año ∑", Encoding.Unicode);
            TbaxStringAndEncoding c = sydanoIO.readStringAndGetEncoding(f);
            Assert.Equal("año ∑", c.contentStr);
            c.contentStr += "!";
            // The "out" folder does not exist yet; saveStringInFile has to create it.
            string g = Path.Combine(d, "out", "t.txt");
            c.saveStringInFile(g);
            byte[] b = File.ReadAllBytes(g);
            // The saved file starts with the same mark, so the encoding that was read is kept.
            Assert.Equal(new byte[] { 0xFF, 0xFE }, b.Take(2).ToArray());
            Assert.Equal("año ∑!", Encoding.Unicode.GetString(b, 2, b.Length - 2));
            // Without a BOM the text is Latin-1.
            File.WriteAllBytes(f, new byte[] { 0x61, 0xF1, 0x6F });
            Assert.Equal("año", sydanoIO.readStringFromFile(f));
            // A missing file yields an empty string, not an exception.
            Assert.Equal("", sydanoIO.readStringFromFile(f + ".missing"));
        }

        [Fact]
        public void ConfigureLogger_SaveCallbackGetsTheMessages()
        {
            BaxApp.ensureStarted();
            var got = new List<string>();
            var logger = new TbaxLogger();
            sydanoLoggerAux.configureLogger(logger, new TbaxSettings(), m => { lock (got) got.Add(m); }, BaxApp.newTempDir("custom"));
            logger.logInfo("to the callback");
            // Messages reach the callback on another thread, hence the wait before asserting and
            // the lock around the list.
            logger.waitUntilLogIsOver();
            lock (got)
            {
                Assert.Contains(got, m => m.Contains("to the callback") && m.Contains("|Inf|"));
                // After the messages, the callback receives the flush command as its last call.
                Assert.Equal(sydanoDefaults.logFlushCommand4LogCustomMethod, got.Last());
            }
        }

        [Fact]
        public void Settings_LoadFileValue_ReadsFileBesideWithMacros()
        {
            string d = BaxApp.newTempDir("loadfile");
            File.WriteAllText(Path.Combine(d, "banner.txt"), "Welcome to %%s.App.Name%%");
            // The LoadFile path is relative to the config file's folder. Its text is expanded with
            // macros from the same settings.
            File.WriteAllText(Path.Combine(d, "a.config"), "[App]\r\nName=Shop\r\nBanner=LoadFile(banner.txt)\r\n");
            var s = new TbaxSettings();
            s.loadFromFile(Path.Combine(d, "a.config"));
            Assert.Equal("Welcome to Shop", s.s("App", "Banner", ""));
        }

        [Fact]
        public void DecipherStr_TamperedText_Throws()
        {
            string c = sydanoCipher.cipherStr("secret text");
            // The last six characters are swapped for a different six, so the text always changes.
            // decipherStr must throw rather than return altered text.
            string bad = c.Substring(0, c.Length - 6) + (c.EndsWith("AAAA==") ? "BBBB==" : "AAAA==");
            Assert.ThrowsAny<Exception>(() => sydanoCipher.decipherStr(bad));
        }
    }
}
