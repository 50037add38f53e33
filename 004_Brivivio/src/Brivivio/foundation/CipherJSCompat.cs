using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Brivivio.foundation
{
	public static class CipherJSCompat
	{
		/// <summary>
		/// A '+' that passed through URL form decoding arrives as a space, so spaces are turned
		/// back into '+' before Base64 decoding.
		/// </summary>
		public static string decipherStringAes(string aStr, string aPassPhrase)
		{
			aStr = aStr.Replace(" ", "+");
			aPassPhrase = aPassPhrase.Replace(" ", "+");
			// The passphrase needs at least 16 characters or Substring throws. The same 16
			// characters feed both key and IV. Non-ASCII characters make the UTF-8 bytes longer
			// than 16, which changes or invalidates the AES key size.
			byte[] key = Encoding.UTF8.GetBytes(aPassPhrase.Substring(0, 16));
			byte[] IV = Encoding.UTF8.GetBytes(aPassPhrase.Substring(0, 16));
			return decryptStringFromBytes(Convert.FromBase64String(aStr), key, IV);
		}

		/// <summary>
		/// Decrypts AES-CBC with PKCS7 padding. A wrong key or IV usually surfaces as a
		/// CryptographicException about padding when the stream is read. Null or empty input throws
		/// ArgumentNullException.
		/// </summary>
		static string decryptStringFromBytes(byte[] cipherText, byte[] key, byte[] iv)
		{
			if (cipherText == null || cipherText.Length == 0) {
				throw new ArgumentNullException("cipherText");
			}
			if (key   == null || key.Length == 0) {
				throw new ArgumentNullException("key");
			}
			if (iv    == null || iv.Length == 0) {
				throw new ArgumentNullException("key");
			}

			string plaintext = null;

			using (var rijAlg = new RijndaelManaged()) {
				rijAlg.Mode = CipherMode.CBC;
				rijAlg.Padding = PaddingMode.PKCS7;
				rijAlg.FeedbackSize = 128;

				rijAlg.Key = key;
				rijAlg.IV  = iv;

				var decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);
				using (var msDecrypt = new MemoryStream(cipherText)) {
					using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read)) {
						using (var srDecrypt = new StreamReader(csDecrypt)) {
							plaintext = srDecrypt.ReadToEnd();
						}
					}
				}
			}
			return plaintext;
		}

		/// <summary>
		/// Mirror of the decrypt settings; bytes written here decrypt with decryptStringFromBytes
		/// given the same key and IV.
		/// </summary>
		static byte[] encryptStringToBytes(string plainText, byte[] key, byte[] iv)
		{
			if (plainText == null || plainText.Length <= 0) {
				throw new ArgumentNullException("plainText");
			}
			if (key == null      || key.Length == 0) {
				throw new ArgumentNullException("key");
			}
			if (iv == null       || iv.Length == 0) {
				throw new ArgumentNullException("key");
			}

			using (var rijAlg = new RijndaelManaged()) {
				rijAlg.Mode = CipherMode.CBC;
				rijAlg.Padding = PaddingMode.PKCS7;
				rijAlg.FeedbackSize = 128;

				rijAlg.Key = key;
				rijAlg.IV = iv;

				var encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);
				using (var msEncrypt = new MemoryStream()) {
					using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write)) {
						using (var swEncrypt = new StreamWriter(csEncrypt)) {
							swEncrypt.Write(plainText);
						}
						// Read only after the writer's disposal has flushed the CryptoStream's
						// final padded block; reading earlier would miss it.
						return msEncrypt.ToArray();
					}
				}
			}
		}
	}
}
