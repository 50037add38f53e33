/*
 * Checks the framework's string and file ciphering, its hashes, the AES deciphering that must
 * match OpenSSL output, and string compression. Each case is either a round trip or a comparison
 * with a fixed expected value.
 */
using System.IO;
using Brivivio.foundation;
using Xunit;

namespace Bax.Tests
{
    public class CipherTests
    {
        [Fact]
        public void S5_CipherStr_RoundTrips()
        {
            // The ciphered text is recognised by isStrChipered, differs from the input and
            // deciphers back to it.
            string c = sydanoCipher.cipherStr("secret text");
            Assert.True(sydanoCipher.isStrChipered(c));
            Assert.NotEqual("secret text", c);
            Assert.Equal("secret text", sydanoCipher.decipherStr(c));
            // Text not ciphered by the framework comes back as it is.
            Assert.Equal("plain", sydanoCipher.decypherStr("plain"));
        }

        [Fact]
        public void S5_CipherFile_AndDecipherToOtherFile()
        {
            string d = BaxApp.newTempDir("cipher");
            string f = Path.Combine(d, "data.txt");
            // The file is written in a single-byte code page so the accented letters are one byte
            // each, and the output is read back in that same encoding for the comparison.
            File.WriteAllText(f, "línea uno\r\nlínea dos", System.Text.Encoding.GetEncoding(28591));
            sydanoCipher.cipherFile(f);
            // A ciphered file starts with the BXC marker, the same marker that ciphered settings
            // values carry.
            Assert.StartsWith("BXC", File.ReadAllText(f));
            sydanoCipher.decipherFile(f, f + ".out");
            Assert.Equal("línea uno\r\nlínea dos", File.ReadAllText(f + ".out", System.Text.Encoding.GetEncoding(28591)));
        }

        [Fact]
        public void S5_Hashes()
        {
            Assert.Equal("LPJNul+wow4m6DsqxbninhsWHlwfp0JecwQzYpOLmCQ=", sydanoCipher.getHash256("hello"));
            // getHash is checked only by its length of 88 characters.
            Assert.Equal(88, sydanoCipher.getHash("hello").Length);
            // With true as the second argument, the MD5 digest comes back as 32 lowercase hex
            // characters.
            Assert.Equal("5d41402abc4b2a76b9719d911017c592", sydanoString.calculateMD5Hash("hello", true));
        }

        [Fact]
        public void S5_DecipherStringAes_MatchesOpenssl()
        {
            // printf 'Hola, mundo JS!' | openssl enc -aes-128-cbc -K <hex of 0123456789abcdef> -iv <same> -base64
            // A "+" that came through a URL as a space is put back.
            Assert.Equal("Hola, mundo JS!", CipherJSCompat.decipherStringAes(" nFZCfOuZIZ5kfiVWxBQ/A==", "0123456789abcdefXYZ"));
        }

        [Fact]
        public void S5_CompressString_RoundTrips()
        {
            string s = new string('a', 500) + "ñandú";
            string c = sydanoString.compressString(s);
            // The long run of 'a' makes the compressed form shorter than the input, and the
            // trailing accented letters check that non-ASCII text survives.
            Assert.True(c.Length < s.Length);
            Assert.Equal(s, sydanoString.decompressString(c));
            // str2Base64 encodes the UTF-8 bytes of the text, as the decode through
            // Convert.FromBase64String and UTF8 shows.
            Assert.Equal("ñandú", System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(sydanoString.str2Base64("ñandú"))));
        }
    }
}
