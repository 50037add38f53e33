namespace Brivivio.foundation {
	using System;
	using System.IO;
	using System.Linq;
	using System.Security.Cryptography;
	using System.Text;


	/// <summary>
	/// Ciphers strings with a key and IV cut from one row of keysData. The row index and the cut
	/// positions are embedded in the output so the decipher side can cut the same key and IV.
	/// </summary>
	public class sydanoCipher {
		static DLogInfo logInfo, logError;
		static DGetKindOfApp getKindOfApp;
		static DFlushLog flushLog;
		static bool keysLoadedLogged;

		/// <summary> The cipher logs through these (set by sydanoAppCfg at start-up).</summary>
		public static void setLogMethods(DLogInfo aLogInfo, DLogInfo aLogError, DGetKindOfApp aGetKindOfApp, DFlushLog aFlushLog) {
			logInfo = aLogInfo;
			logError = aLogError;
			getKindOfApp = aGetKindOfApp;
			flushLog = aFlushLog;
		}

		/// <summary>
		/// The "keys loaded" message is logged only once per process.
		/// </summary>
		static void logKeysLoaded() {
			if (keysLoadedLogged) return;
			keysLoadedLogged = true;
			logInfo?.Invoke(sydanoDefaults.logCipherKeysLoaded);
		}

		/// <summary>
		/// With a null name, as both callers pass, no instance is created, and the Rijndael
		/// fallback is used. So both sides get a 256-bit key and block, CBC and PKCS7.
		/// </summary>
		static SymmetricAlgorithm getCryptoProvider(string aCryptoAlgorithm) {
			SymmetricAlgorithm alg = null;
			if (string.IsNullOrEmpty(aCryptoAlgorithm)) {
				try {
					alg = (SymmetricAlgorithm)Activator.CreateInstance(Type.GetType(aCryptoAlgorithm));
				} catch (Exception) {
					alg = null;
				}
			}

			if (alg == null) {
				alg = new RijndaelManaged();
				alg.KeySize = 256;
				alg.BlockSize = 256;
				alg.Mode = CipherMode.CBC;
				alg.Padding = PaddingMode.PKCS7;
			}
			return alg;
		}
		/// <summary>
		/// Copies the low byte of each char, up to aKeyLength bytes. A shorter string leaves the
		/// remaining bytes zero, so 20 chars into 32 bytes zero bytes 20..31.
		/// </summary>
		static byte[] getCryptoKey(int aKeyLength, string aKey) {
			byte[] bytKey = new byte[aKeyLength];
			aKeyLength--;
			for (int i = 0; i < aKey.Length; i++) {
				bytKey[i] = (byte)aKey[i];
				if (i == aKeyLength) break;
			}
			return bytKey;
		}
		static byte[] getCryptoIV(int aIVLength, string aInitVector) {
			byte[] bytIV = new byte[aIVLength];
			aIVLength--;
			for (int i = 0; i < aInitVector.Length; i++) {
				bytIV[i] = (byte)aInitVector[i];
				if (i == aIVLength) break;
			}
			return bytIV;
		}
		/// <summary>
		/// The result lies in [aMin, aMax), with aMax excluded, so (10, 30) gives 10..29. aMax must
		/// be greater than aMin.
		/// </summary>
		static int nextRandom(RandomNumberGenerator aRng, int aMin, int aMax) {
			byte[] buff = new byte[4];
			aRng.GetBytes(buff);
			uint val = BitConverter.ToUInt32(buff, 0);
			return aMin + (int)(val % (uint)(aMax - aMin));
		}
		static readonly string[] keysData = {
		"KEY_PLACEHOLDER_01".PadRight(102, 'x'),
		"KEY_PLACEHOLDER_02".PadRight(102, 'x'),
		"KEY_PLACEHOLDER_03".PadRight(102, 'x'),
		"KEY_PLACEHOLDER_04".PadRight(102, 'x'),
		"KEY_PLACEHOLDER_05".PadRight(102, 'x'),
		"KEY_PLACEHOLDER_06".PadRight(102, 'x'),
		"KEY_PLACEHOLDER_07".PadRight(102, 'x'),
		"KEY_PLACEHOLDER_08".PadRight(102, 'x'),
		"KEY_PLACEHOLDER_09".PadRight(102, 'x'),
		"KEY_PLACEHOLDER_10".PadRight(102, 'x'),
		"KEY_PLACEHOLDER_11".PadRight(102, 'x'),
		"KEY_PLACEHOLDER_12".PadRight(102, 'x'),
		"KEY_PLACEHOLDER_13".PadRight(102, 'x'),
		"KEY_PLACEHOLDER_14".PadRight(102, 'x'),
		};

		/// <summary> A SHA512 hash of the string.</summary>
		private static string doGetHash(string aStr) {
			// Only the low byte of each char is hashed, so text within U+0000..U+00FF hashes as
			// its ISO-8859-1 bytes.
			HashAlgorithm hash = new SHA512Managed();
			char[] chrArr = aStr.ToCharArray();
			Byte[] bytes = new Byte[chrArr.Length];					// usando base64
			for (int i = 0; i < chrArr.Length; i++) {
				bytes[i] = (byte)chrArr[i];
			}
			return Convert.ToBase64String(hash.ComputeHash(bytes));
		}
		/// <summary> A SHA512 hash of the string.</summary>
		public static string getHash(string aStr) {
			return doGetHash(aStr);
		}
		public static string getHash256(string aStr) {
			HashAlgorithm hash = new SHA256Managed();
			char[] chrArr = aStr.ToCharArray();
			Byte[] bytes = new Byte[chrArr.Length];					// usando base64
			for (int i = 0; i < chrArr.Length; i++) {
				bytes[i] = (byte)chrArr[i];
			}
			return Convert.ToBase64String(hash.ComputeHash(bytes));
		}

		/// <summary> Encipher with complex encoration with diferent keys every time.</summary>
		public static string cipherStr(string aString) { return doCipherStr(aString); }
		public static string cypherStr(string aString) { return doCipherStr(aString); }
		/// <summary> Encipher with complex encoration with diferent keys every time.</summary>
		private static string doCipherStr(string aString) {
			logKeysLoaded();
			// Seleccionar entre las claves del array en forma aleatoria.
			RandomNumberGenerator frnd = RandomNumberGenerator.Create();
			int keyNro = nextRandom(frnd, 0, keysData.Length - 1);
			int lenDelK1 = nextRandom(frnd, 10, 30);
			// The start is at most 101 - length, so the cut ends inside the 102-char row. With
			// length 25 the start is 10..76. Starts of 10..91 and lengths of 10..29 keep every
			// embedded number at exactly two digits.
			int initPosK1 = nextRandom(frnd, 10, keysData[0].Length - lenDelK1);
			int lenDelIV = nextRandom(frnd, 10, 30);
			int initPosIV = nextRandom(frnd, 10, keysData[0].Length - lenDelIV);
			string s = keysData[keyNro];
			string k1 = s.Substring(initPosK1, lenDelK1);
			string iv = s.Substring(initPosIV, lenDelIV);
			SymmetricAlgorithm alg = getCryptoProvider(null);
			// A 256-bit key and block make both arrays 32 bytes, so at most 32 chars of k1 and iv
			// are used.
			byte[] bytKey = getCryptoKey(alg.Key.Length, k1);
			byte[] bytIV = getCryptoIV(alg.IV.Length, iv);

			// Encipher
			MemoryStream strmData = new MemoryStream();
			CryptoStream strmEncrypted = new CryptoStream(strmData, alg.CreateEncryptor(bytKey, bytIV), CryptoStreamMode.Write);
			StreamWriter writer = new StreamWriter(strmEncrypted);
			writer.Write(aString);
			writer.Flush();
			strmEncrypted.FlushFinalBlock();
			strmData.Flush();

			// GetBuffer can be longer than the written data, so only strmData.Length bytes are
			// encoded.
			byte[] bytes = strmData.GetBuffer();
			int offset = 0;
			long size = strmData.Length;
			string res = Convert.ToBase64String(bytes, offset, int.Parse(size.ToString()));
			string head = "BXC05.00.00.00:";
			// Each index counts the characters inserted before it. Decipher reads two digits at 5,
			// 9, 13, 16 and 20. The ciphertext is at least one 32-byte block, which is 44 base64
			// chars, so position 20 always exists.
			string offsetsHead = res
				.Insert(5, keyNro.ToString("00"))
				.Insert(9, initPosK1.ToString())
				.Insert(13, lenDelK1.ToString())
				.Insert(16, initPosIV.ToString())
				.Insert(20, lenDelIV.ToString())
				;
			return head + offsetsHead; 
		}

		/// <summary> Devuelve true si el string comienza con BXC...</summary>
		public static bool isStrChipered(string aStr) {
			// Only the "BXC" prefix is checked, not the version part of the header.
			return aStr.StartsWith("BXC");
		}

		/// <summary> Decipher the string ciphered with the method cipherStr.<br/> 
		/// Throw an exception if the aString or key are not the same as those used to encipher.</summary>
		public static string decipherStr(string aString) { return doDecipherStr(aString); }
		public static string decypherStr(string aString) { return doDecipherStr(aString); }
		/// <summary> Decipher the string ciphered with the method cipherStr.<br/> 
			/// Throw an exception if the aString or key are not the same as those used to encipher.</summary>
		private static string doDecipherStr(string aString) {
			logKeysLoaded();
			string first = getUntil(aString, ":");
			// Text without the expected header is logged and returned unchanged rather than thrown
			// on.
			if (first != "BXC05.00.00.00") {
				logError?.Invoke(string.Format(sydanoDefaults.errStringNotChiperWithSYDANO, aString));
				return aString;
			}
			aString = aString.Remove(0, aString.IndexOf(':') + 1);
			int keyNro = Convert.ToInt32(aString.Substring(5, 2));
			int initPosK1 = Convert.ToInt32(aString.Substring(9, 2));
			int lenDelK1 = Convert.ToInt32(aString.Substring(13, 2));
			int initPosIV = Convert.ToInt32(aString.Substring(16, 2));
			int lenDelIV = Convert.ToInt32(aString.Substring(20, 2));
			// remove offsets:
			aString = aString.Remove(20, 2);
			aString = aString.Remove(16, 2);
			aString = aString.Remove(13, 2);
			aString = aString.Remove(9, 2);
			aString = aString.Remove(5, 2);

			string s = keysData[keyNro];
			string k1 = s.Substring(initPosK1, lenDelK1);
			string iv = s.Substring(initPosIV, lenDelIV);
			SymmetricAlgorithm alg = getCryptoProvider(null);
			byte[] bytKey = getCryptoKey(alg.Key.Length, k1);
			byte[] bytIV = getCryptoIV(alg.IV.Length, iv);

			StreamReader reader;
			// Decipher
			try {
				reader = new StreamReader(new CryptoStream(new MemoryStream(Convert.FromBase64String(aString)), alg.CreateDecryptor(bytKey, bytIV), CryptoStreamMode.Read));
			} catch(Exception ex) {
				throw new Exception("Error with message: " + ex.Message + ". Probably the string is not encripted or is encripted with different algorithm.");
			}
			return reader.ReadToEnd();
		}

		/// <summary> Returns aStr up to the first occurrence of aStrToFind, or the whole string if it is not found.</summary>
		/// <param name="aStrToFind">Token char or string to be searched.</param>
		private static string getUntil(string aStr, string aStrToFind) {
			if (aStr.Length == 0) return String.Empty;
			int ix = aStr.IndexOf(aStrToFind);
			if (ix == -1) {
				return aStr;
			}
			return aStr.Substring(0, ix);
		}
		private static void saveToFileANSI(string aFileName, string aStr) {
			// Code page 28591 is ISO-8859-1. Ciphered text is ASCII header plus base64, so it maps
			// one byte per char.
			doSaveToFileEncoding(aFileName, aStr, Encoding.GetEncoding(28591));
		}
		private static void doSaveToFileEncoding(string aFileName, string aStr, Encoding aEncoding) {
			// An existing file is deleted because FileMode.CreateNew throws if the file exists. A
			// directory is created only for a new file whose name has a directory part.
			if (File.Exists(aFileName)) {
				File.Delete(aFileName);
			} else {
				string dir = Path.GetDirectoryName(aFileName);
				if (!Directory.Exists(dir) && dir.Length > 0) {
					Directory.CreateDirectory(dir);
				}
			}

			BinaryWriter writer = new BinaryWriter(new FileStream(aFileName, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite));
			try {
				byte[] preamble = aEncoding.GetPreamble();
				byte[] buff = aEncoding.GetBytes(aStr);
				if(preamble.Length != 0)
					writer.Write(preamble, 0, preamble.Length);
				writer.Write(buff, 0, buff.Length);
			} finally {
				writer.Close();
			}
		}

		public static void cipherFile(string aFileName, string aFileNameOut = null) {
			// Without an output name the file is ciphered in place.
			if (aFileNameOut == null) aFileNameOut = aFileName;
			doCipherFile(aFileName, aFileNameOut);
		}
		private static void doCipherFile(string aFileName, string aFileNameOut) {
			string s = doReadStringFromFile(aFileName);
			s = sydanoCipher.cipherStr(s); 
			sydanoCipher.saveToFileANSI(aFileNameOut, s); 
		}
		public static void decipherFile(string aFileNameIn, string aFileNameOut) {
			doDecipherFile(aFileNameIn, aFileNameOut);
		}
		private static void doDecipherFile(string aFileNameIn, string aFileNameOut) {
			string s = doReadStringFromFile(aFileNameIn);
			s = sydanoCipher.decipherStr(s); 
			// UTF-8 is chosen only when a char exceeds U+00FF, which ISO-8859-1 cannot hold.
			sydanoCipher.doSaveToFileEncoding(aFileNameOut, s, s.Any(c => c > '\u00FF') ? Encoding.UTF8 : Encoding.GetEncoding(28591)); 
		}
		public static string decipherFile(string aFileNameIn) {
			return doDecipherFile(aFileNameIn);
		}
		private static string doDecipherFile(string aFileNameIn) {
			string s = doReadStringFromFile(aFileNameIn);
			return sydanoCipher.decipherStr(s); 
		}

		/// <summary>
		/// A missing file yields an empty string.
		/// </summary>
		private static string doReadStringFromFile(string aFileName, Encoding aEncoding = null) {
			if (File.Exists(aFileName)) {
				StreamReader stream = getStreamReader(aFileName, aEncoding);
				try {
					return stream.ReadToEnd();
				} finally {
					stream.Close();
					stream.Dispose();
				}
			}
			return String.Empty;
		}

		private static StreamReader getStreamReader(string aFileName, Encoding aEncoding = null) {
			FileStream fs = new FileStream(aFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			Encoding enc = aEncoding ?? getEncoding(fs);
			return new StreamReader(fs, enc);
		}

		/// <summary>
		/// Reads up to four bytes to look for a BOM, then rewinds so the reader sees the whole
		/// file. No BOM means ISO-8859-1, and a non-seekable stream means ASCII.
		/// </summary>
		private static Encoding getEncoding(FileStream aFileStream) {
			/* EF BB BF UTF-8 
			 * FF FE UTF-16, little endian 
			 * FE FF UTF-16, big endian 
			 * FF FE 00 00 UTF-32, little endian 
			 * 00 00 FE FF UTF-32, big-endian */
			Encoding enc;
			if (aFileStream.CanSeek) {
				var bom = new byte[4];
				aFileStream.Read(bom, 0, 4);
				if (bom[0] == 0xEF && bom[1] == 0xBB && bom[2] == 0xBF) {
					enc = Encoding.UTF8;
				} else if ((bom[0] == 0xFF && bom[1] == 0xFE) || (bom[0] == 0xFE && bom[1] == 0xFF) || (bom[0] == 0 && bom[1] == 0 && bom[2] == 0xFE && bom[3] == 0xFF)) {
					enc = Encoding.Unicode;
				} else {
					enc = Encoding.GetEncoding(28591);
				}
				aFileStream.Seek(0, SeekOrigin.Begin);
			} else {
				enc = Encoding.ASCII;
			}
			return enc;
		}
	}

}
