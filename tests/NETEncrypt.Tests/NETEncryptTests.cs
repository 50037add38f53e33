using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace NETEncrypt.Tests
{
    /// <summary>Jobs E1 and E2: NETEncrypt's Main as the command line runs it.</summary>
    public class NETEncryptTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "netenc_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// CR LF, non-ASCII characters and a NUL byte make the round trip check raw bytes, not just
        /// plain text.
        /// </summary>
        private static readonly byte[] Original = Encoding.UTF8.GetBytes("DBMS=ODBC;Driver=x;\r\n\u00f1\0\u00ff end");

        public NETEncryptTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private static void RunMain(params string[] aArgs)
        {
            // Both public and non-public flags are passed, so Main is found whatever its access
            // modifier.
            MethodInfo main = Assembly.Load("NETEncrypt").GetType("NETEncrypt.Class")
                .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            try
            {
                main.Invoke(null, new object[] { aArgs });
            }
            catch (TargetInvocationException ex)
            {
                // Rethrowing the inner exception lets Assert.Throws see the CryptographicException
                // itself instead of the reflection wrapper.
                throw ex.InnerException;
            }
        }

        private string NewFile()
        {
            string f = Path.Combine(dir, "data.txt");
            File.WriteAllBytes(f, Original);
            return f;
        }

        [Fact]
        public void E1_EncryptInPlaceAndKeepEncCopy()
        {
            string f = NewFile();
            RunMain("k1", f, "Enc");

            byte[] cipher = File.ReadAllBytes(f);
            Assert.NotEqual(Original, cipher);
            string text = Encoding.ASCII.GetString(cipher);
            Assert.False(text.StartsWith("DBMS="));
            // Throws a FormatException, and so fails the test, if the encrypted file is not Base64
            // text.
            Convert.FromBase64String(text);
            Assert.Equal(cipher, File.ReadAllBytes(f + ".enc"));
        }

        [Fact]
        public void E2_DecryptGivesOriginalBytes()
        {
            string f = NewFile();
            RunMain("k1", f, "Enc");
            RunMain("k1", f, "Dec");

            Assert.Equal(Original, File.ReadAllBytes(f + ".dec"));
        }

        [Fact]
        public void E2_WrongKeyFails()
        {
            string f = NewFile();
            RunMain("k1", f, "Enc");

            Assert.Throws<CryptographicException>(() => RunMain("k2", f, "Dec"));
            Assert.False(File.Exists(f + ".dec"));
        }

        [Fact]
        public void E2_MissingFileDoesNothing()
        {
            string f = Path.Combine(dir, "missing.txt");
            RunMain("k1", f, "Enc");
            RunMain("k1", f, "Dec");

            // Neither run may leave any file behind, including an .enc or .dec copy.
            Assert.Empty(Directory.GetFiles(dir));
        }
    }
}
