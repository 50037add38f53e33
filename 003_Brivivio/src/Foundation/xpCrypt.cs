namespace Brivivio.Foundation
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// xpCrypt cifra y descifra textos y archivos (AES con la llave de la aplicacion) y calcula hashes.
    /// El texto cifrado es Base64: IV (16 bytes) + datos cifrados + HMAC-SHA256 (32 bytes), asi que
    /// nunca empieza como un archivo plano ("DBMS=", ";Directives").
    /// Solo metodos estaticos
    /// </summary>
    public sealed class xpCrypt
    {
        private const string cDefaultKey = "Brivivio.xpCrypt/7Qm#2Lw9-Kd4*Rt8";
        private const int cIVSize = 16, cMACSize = 32;

        private static string TheKey = cDefaultKey;
        private static readonly object syncRoot = new object();

        private xpCrypt(){}

        /// <summary>
        /// Replaces the built-in key for every later call in the process.
        /// </summary>
        public static void SetKey(string aKey)
        {
            lock (syncRoot)
            {
                TheKey = aKey;
            }
        }

        public static string EncryptString(string aStr)
        {
            return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(aStr)));
        }

        /// <summary>
        /// Throws CryptographicException ("The data to decrypt is invalid") when the text was not
        /// ciphered with the current key or is not ciphered text at all.
        /// </summary>
        public static string DecryptString(string aStr)
        {
            // Detects a BOM the way StreamReader does, so an encrypted text file reads back as text.
            using (StreamReader sr = new StreamReader(new MemoryStream(Decrypt(aStr)), Encoding.UTF8, true))
                return sr.ReadToEnd();
        }

        /// <summary>
        /// Ciphers the file in place: its bytes become the ciphered text.
        /// </summary>
        public static void EncryptFile(TxpUser aUser, string aFileName)
        {
            string cipherText = Convert.ToBase64String(Encrypt(File.ReadAllBytes(aFileName)));
            File.WriteAllText(aFileName, cipherText, Encoding.ASCII);
        }

        /// <summary>
        /// Writes the original bytes of a ciphered file to aOutFileName; nothing is written when
        /// the key is wrong.
        /// </summary>
        public static void DecryptFile(TxpUser aUser, string aInFileName, string aOutFileName)
        {
            byte[] plain = Decrypt(File.ReadAllText(aInFileName, Encoding.ASCII));
            File.WriteAllBytes(aOutFileName, plain);
        }

        /// <summary>
        /// SHA-256 of the UTF-8 text, in Base64.
        /// </summary>
        public static string ComputeHash(string aStr)
        {
            using (SHA256 sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(aStr)));
        }

        #region Cipher
        private static void GetKeys(out byte[] aCipherKey, out byte[] aMACKey)
        {
            string key;
            lock (syncRoot)
            {
                key = TheKey ?? "";
            }
            using (SHA256 sha = SHA256.Create())
            {
                aCipherKey = sha.ComputeHash(Encoding.UTF8.GetBytes("enc:" + key));
                aMACKey = sha.ComputeHash(Encoding.UTF8.GetBytes("mac:" + key));
            }
        }

        private static byte[] Encrypt(byte[] aPlain)
        {
            byte[] cipherKey, macKey;
            GetKeys(out cipherKey, out macKey);
            using (Aes aes = Aes.Create())
            {
                aes.Key = cipherKey;
                aes.GenerateIV();
                byte[] cipher;
                using (ICryptoTransform enc = aes.CreateEncryptor())
                    cipher = enc.TransformFinalBlock(aPlain, 0, aPlain.Length);

                byte[] res = new byte[cIVSize + cipher.Length + cMACSize];
                Buffer.BlockCopy(aes.IV, 0, res, 0, cIVSize);
                Buffer.BlockCopy(cipher, 0, res, cIVSize, cipher.Length);
                using (HMACSHA256 hmac = new HMACSHA256(macKey))
                    Buffer.BlockCopy(hmac.ComputeHash(res, 0, cIVSize + cipher.Length), 0, res, cIVSize + cipher.Length, cMACSize);
                return res;
            }
        }

        private static byte[] Decrypt(string aCipherText)
        {
            byte[] data;
            try
            {
                data = Convert.FromBase64String(aCipherText.Trim());
            }
            catch (FormatException)
            {
                throw new CryptographicException("The data to decrypt is invalid (not ciphered text).");
            }
            if (data.Length < cIVSize + cMACSize + 16)
                throw new CryptographicException("The data to decrypt is invalid (too short).");

            byte[] cipherKey, macKey;
            GetKeys(out cipherKey, out macKey);
            int cipherLen = data.Length - cIVSize - cMACSize;
            byte[] mac;
            using (HMACSHA256 hmac = new HMACSHA256(macKey))
                mac = hmac.ComputeHash(data, 0, cIVSize + cipherLen);
            int diff = 0;
            for (int i = 0; i < cMACSize; i++)
                diff |= mac[i] ^ data[cIVSize + cipherLen + i];
            if (diff != 0)
                throw new CryptographicException("The data to decrypt is invalid (wrong key or damaged text).");

            using (Aes aes = Aes.Create())
            {
                aes.Key = cipherKey;
                byte[] iv = new byte[cIVSize];
                Buffer.BlockCopy(data, 0, iv, 0, cIVSize);
                aes.IV = iv;
                using (ICryptoTransform dec = aes.CreateDecryptor())
                    return dec.TransformFinalBlock(data, cIVSize, cipherLen);
            }
        }
        #endregion
    }
}
