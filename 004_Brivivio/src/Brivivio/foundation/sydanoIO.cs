namespace Brivivio.foundation {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;
	using System.Threading;

	/// <summary>Text files: read (encoding by BOM: UTF-8/UTF-16, else Latin-1), write, append, and
	/// key=value/line collections from files.</summary>
	public static class sydanoIO {
		static readonly Encoding encANSI = Encoding.GetEncoding(28591);
		static readonly object appendLock = new object();

		public static void assureDirExistence(string aDir) {
			sydanoOSFiles.assureDirExists(aDir);
		}

		/// <summary>The encoding of the file by its BOM; Latin-1 when it has none or is missing.</summary>
		public static Encoding getEncoding(string aFileName) {
			if (!File.Exists(aFileName)) return encANSI;
			byte[] bom = new byte[3];
			using (FileStream fs = new FileStream(aFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				fs.Read(bom, 0, 3);
			if (bom[0] == 0xEF && bom[1] == 0xBB && bom[2] == 0xBF) return Encoding.UTF8;
			if (bom[0] == 0xFF && bom[1] == 0xFE) return Encoding.Unicode;
			if (bom[0] == 0xFE && bom[1] == 0xFF) return Encoding.BigEndianUnicode;
			return encANSI;
		}

		/// <summary>The whole text of the file, "" when it does not exist.</summary>
		public static string readStringFromFile(string aFileName) {
			if (!File.Exists(aFileName)) return string.Empty;
			Encoding enc = getEncoding(aFileName);
			using (StreamReader reader = new StreamReader(new FileStream(aFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), enc, false))
				return reader.ReadToEnd().TrimStart('\uFEFF');
		}

		public static TbaxStringAndEncoding readStringAndGetEncoding(string aFileName) {
			return new TbaxStringAndEncoding(readStringFromFile(aFileName), getEncoding(aFileName));
		}

		// ------------------------------------------------------------------
		// Contents with macros expanded

		public static string readContentFromFile(string aFileName, TbaxResourceSet aResSet, MethodToGetAStringToReplaceAMacro aMethodToReplaceMacros) {
			return readContentFromFile(aFileName, aResSet, null, aMethodToReplaceMacros);
		}

		public static string readContentFromFile(string aFileName, TbaxResourceSet aResSet, TbaxSettings aSettingsObj, MethodToGetAStringToReplaceAMacro aMethodToReplaceMacros, params IClassThatCanReplaceMacros[] aObjectsThatCanReplaceMacros) {
			TbaxMacroParser mp = new TbaxMacroParser();
			if (aResSet != null) mp.setResourceSet(aResSet);
			if (aSettingsObj != null) mp.setSettingsObj(aSettingsObj);
			if (aMethodToReplaceMacros != null) mp.registerDefaultReplacementMethod(aMethodToReplaceMacros);
			return mp.replaceMacros(readStringFromFile(aFileName), aObjectsThatCanReplaceMacros);
		}

		public static string readContentFromFile(string aFileName, TbaxSettings aSettingsObj, params IClassThatCanReplaceMacros[] aObjs) {
			return readContentFromFile(aFileName, null, aSettingsObj, null, aObjs);
		}

		public static string readContentFromFile(string aFileName, params IClassThatCanReplaceMacros[] aObjectsThatCanReplaceMacros) {
			return readContentFromFile(aFileName, null, null, null, aObjectsThatCanReplaceMacros);
		}

		// ------------------------------------------------------------------
		// Collections

		/// <summary>Adds each line of the file to the list; false when the file does not exist.</summary>
		public static bool loadFromFile(string aFileName, IList aList) {
			if (!File.Exists(aFileName)) return false;
			foreach (string line in splitLines(readStringFromFile(aFileName)))
				aList.Add(line);
			return true;
		}

		/// <summary>key=value lines into the table; with aPreserveValuesInTable the keys already there keep their values.</summary>
		public static bool loadFromFile(string aFileName, Hashtable aTable, bool aPreserveValuesInTable) {
			return loadKeyValues(aFileName, false, (k, v) => {
				if (!aPreserveValuesInTable || !aTable.ContainsKey(k)) aTable[k] = v;
			});
		}

		public static bool loadFromFile(string aFileName, Dictionary<string, string> aDic, bool aKeysToLower, bool aPreserveValuesInTable) {
			return loadKeyValues(aFileName, aKeysToLower, (k, v) => {
				if (!aPreserveValuesInTable || !aDic.ContainsKey(k)) aDic[k] = v;
			});
		}

		static bool loadKeyValues(string aFileName, bool aKeysToLower, Action<string, string> aSet) {
			if (!File.Exists(aFileName)) return false;
			foreach (string line in splitLines(readStringFromFile(aFileName))) {
				int ix = line.IndexOf('=');
				if (ix <= 0) continue;
				string key = line.Substring(0, ix).Trim();
				aSet(aKeysToLower ? key.ToLower() : key, line.Substring(ix + 1).Trim());
			}
			return true;
		}

		static string[] splitLines(string aStr) {
			if (aStr.Length == 0) return new string[0];
			string[] lines = aStr.Replace("\r\n", "\n").Split('\n');
			// A final line break does not make one more, empty line.
			if (lines[lines.Length - 1].Length == 0) Array.Resize(ref lines, lines.Length - 1);
			return lines;
		}

		// ------------------------------------------------------------------
		// Writers

		public static void saveToFile(string aFileName, string aStr) {
			saveToFileUTF8(aFileName, aStr);
		}

		/// <summary>One line per item, CR LF ended.</summary>
		public static void saveToFile(string aFileName, IList aList) {
			StringBuilder sb = new StringBuilder();
			foreach (object line in aList)
				sb.Append(line).Append("\r\n");
			saveToFile(aFileName, sb.ToString());
		}

		public static void saveToFileUTF8(string aFileName, string aStr) {
			saveToFileEncoding(aFileName, aStr, Encoding.UTF8);
		}

		public static void saveToFileANSI(string aFileName, string aStr) {
			saveToFileEncoding(aFileName, aStr, encANSI);
		}

		/// <summary>Writes the text with the encoding's preamble, creating the folder.</summary>
		internal static void saveToFileEncoding(string aFileName, string aStr, Encoding aEncoding) {
			string dir = Path.GetDirectoryName(aFileName);
			if (!string.IsNullOrEmpty(dir)) assureDirExistence(dir);
			using (FileStream fs = new FileStream(aFileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite)) {
				byte[] preamble = aEncoding.GetPreamble();
				byte[] buff = aEncoding.GetBytes(aStr ?? string.Empty);
				fs.Write(preamble, 0, preamble.Length);
				fs.Write(buff, 0, buff.Length);
			}
		}

		/// <summary>Appends a line in the file's own encoding (UTF-8 for a new file).</summary>
		public static void appendToFile(string aFileName, string aStr) {
			doAppend(aFileName, aStr, null);
		}

		/// <summary>Appends a line in Latin-1.</summary>
		public static void appendToFileANSI(string aFileName, string aStr) {
			doAppend(aFileName, aStr, encANSI);
		}

		/// <summary>Appends aStr and a line break. Writers in this process take turns; a file held
		/// by another process is retried for a while.</summary>
		static void doAppend(string aFileName, string aStr, Encoding aEncoding) {
			string dir = Path.GetDirectoryName(aFileName);
			if (!string.IsNullOrEmpty(dir)) assureDirExistence(dir);
			lock (appendLock) {
				for (int retries = 20; ; retries--) {
					try {
						bool isNew = !File.Exists(aFileName) || new FileInfo(aFileName).Length == 0;
						Encoding enc = aEncoding ?? (isNew ? Encoding.UTF8 : getEncoding(aFileName));
						using (FileStream fs = new FileStream(aFileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) {
							if (isNew) {
								byte[] preamble = enc.GetPreamble();
								fs.Write(preamble, 0, preamble.Length);
							}
							byte[] buff = enc.GetBytes(aStr + "\r\n");
							fs.Write(buff, 0, buff.Length);
						}
						return;
					} catch (IOException) {
						if (retries == 0) throw;
						Thread.Sleep(50);
					}
				}
			}
		}
	}

	/// <summary>A file's text with the encoding it was read in, so that it can be written back the same way.</summary>
	public sealed class TbaxStringAndEncoding {
		public string contentStr { get; set; }
		readonly Encoding encoding;

		public TbaxStringAndEncoding(string aContent, Encoding aEncoding) {
			contentStr = aContent;
			encoding = aEncoding;
		}

		public void saveStringInFile(string aFileName) {
			sydanoIO.saveToFileEncoding(aFileName, contentStr, encoding);
		}
	}

	/// <summary>Data quality assurance of paths.</summary>
	public static class sydanoDQA {
		/// <summary>The path with a trailing separator; null or empty as is.</summary>
		public static string assurePath(string aPath) {
			if (string.IsNullOrEmpty(aPath)) return aPath;
			return (aPath.EndsWith("\\") || aPath.EndsWith("/")) ? aPath : aPath + "\\";
		}
	}

	public static class sydanoMath {
		/// <summary>Evaluates an [if (...)] condition already in "= and or &lt;&gt; '" form (System.Data
		/// expression syntax): "True" or "False".</summary>
		public static string evalIfCondition(string aCondition) {
			using (System.Data.DataTable dt = new System.Data.DataTable()) {
				object r = dt.Compute(aCondition, string.Empty);
				return Convert.ToBoolean(r) ? "True" : "False";
			}
		}
	}

	public static class sydanoLoggerAux {
		/// <summary>Sets the logger's method from [Log] LogMethod (LogFile by default; CustomMethod when a
		/// save callback is given) and [Log] Log2FileAlso; log files go to aPathLogs.</summary>
		public static void configureLogger(TbaxLogger aLogger, TbaxSettings aSettings, Action<string> aOnSaveLogMsgs, string aPathLogs) {
			LogMethod method = LogMethod.LogFile;
			if (aOnSaveLogMsgs != null)
				method = LogMethod.CustomMethod;
			else {
				LogMethod fromSettings;
				if (Enum.TryParse(aSettings.s("Log", "LogMethod", "LogFile"), true, out fromSettings) && fromSettings != LogMethod.NotSet)
					method = fromSettings;
			}
			bool log2FileAlso = aSettings.getBool("Log", "Log2FileAlso", false);
			// The service queue takes its folder from [Log] ServiceQueuePath when given an empty path.
			string path = method == LogMethod.ServiceQueue ? string.Empty : aPathLogs;
			aLogger.setLogMethod(method, log2FileAlso, path, aOnSaveLogMsgs);
		}
	}
}
