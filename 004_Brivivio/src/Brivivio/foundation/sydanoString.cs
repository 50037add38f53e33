/*
 * Static string helpers for cutting text around markers, splitting and joining, parsing key=value
 * lists, cleaning identifiers and file names, random strings, SQL and JavaScript escaping, boolean
 * parsing, compression, token extraction and MD5 hex. The file read and write methods only forward
 * to sydanoIO with the arguments reordered or a null macro delegate added. The class keeps no
 * mutable static state, so each method works only on its arguments. Helpers reuse one another: the
 * isTrue family goes through toString(object), getStrAsValidVarNamePascalCase and getResStrId go
 * through getStrAsValidVarName, and compressString and decompressString share one "zip:" plus
 * length-prefix format.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace Brivivio.foundation
{
	public static class sydanoString
	{
		/// <summary>
		/// Removes every occurrence of aC and writes the result back through ref. Each pass rescans
		/// from the start, so the work grows with the number of matches.
		/// </summary>
		public static void removeChars(ref string aStr, char aC)
		{
			int i = aStr.IndexOf(aC);
			while (i > -1) {
				aStr = aStr.Remove(i, 1);
				i = aStr.IndexOf(aC);
			}
		}

		/// <summary>
		/// Returns the text after the first match, or from the match onward when
		/// aRemoveStrToFindAlso is false. For example, "key=value" with "=" gives "value", or
		/// "=value" with false. When there is no match, aStr is returned unchanged. This IndexOf
		/// uses the current culture, unlike the ordinal LastIndexOf used in the methods below.
		/// </summary>
		public static string removeUntil(string aStr, string aStrToFind, bool aRemoveStrToFindAlso = true)
		{
			if (aStr.Length == 0) { return string.Empty; }
			int i = aStr.IndexOf(aStrToFind);
			if (i == -1) { return aStr; }
			int offSet = 0;
			if (aRemoveStrToFindAlso) { offSet = aStrToFind.Length; }

			return aStr.Substring(i + offSet, aStr.Length - i - offSet);
		}

		/// <summary>
		/// Cuts at the last match and drops the marker and everything after it, so "a/b/c" with "/"
		/// gives "a/b". This is the same computation as getUntilLast.
		/// </summary>
		public static string removeUntilFromEnd(string aStr, string aStrToFind)
		{
			if (aStr.Length == 0) { return string.Empty; }
			int i = aStr.LastIndexOf(aStrToFind, StringComparison.Ordinal);
			if (i == -1) { return aStr; }
			return aStr.Substring(0, i);
		}

		/// <summary>
		/// Text before the first match: "a/b/c" with "/" gives "a".
		/// </summary>
		public static string getUntil(string aStr, string aStrToFind)
		{
			if (aStr.Length == 0) { return string.Empty; }
			int i = aStr.IndexOf(aStrToFind);
			if (i == -1) { return aStr; }

			return aStr.Substring(0, i);
		}

		public static string getUntilLast(string aStr, string aStrToFind)
		{
			if (aStr.Length == 0) { return string.Empty; }
			int i = aStr.LastIndexOf(aStrToFind, StringComparison.Ordinal);
			if (i == -1) { return aStr; }

			return aStr.Substring(0, i);
		}

		/// <summary>
		/// Returns the tail from the last match to the end, including the marker, so "a/b/c" with
		/// "/" gives "/c".
		/// </summary>
		public static string getUntilFromEnd(string aStr, string aStrToFind)
		{
			if (aStr.Length == 0) { return string.Empty; }
			int i = aStr.LastIndexOf(aStrToFind, StringComparison.Ordinal);
			if (i == -1) { return aStr; }
			// A match starting on the final character returns "" rather than the marker: "abc/"
			// gives "".
			if (i >= aStr.Length - 1) { return string.Empty; }
			return aStr.Substring(i, aStr.Length - i);
		}

		/// <summary>
		/// Text after the first match, without the marker: "a/b/c" gives "b/c". When there is no
		/// match, the whole input is returned.
		/// </summary>
		public static string getFromFirstToEnd(string aStr, string aStrToFind)
		{
			if (aStr.Length == 0) { return string.Empty; }
			int i = aStr.IndexOf(aStrToFind);
			if (i == -1) { return aStr; }

			return aStr.Substring(i + aStrToFind.Length, aStr.Length - (i + aStrToFind.Length));
		}

		/// <summary>
		/// Unlike the methods above, a missing start marker returns "" instead of aStr. A missing
		/// end marker takes the text to the end of the string.
		/// </summary>
		public static string getStrBetween(string aStr, string aIniStr, string aEndStr)
		{
			if (aStr.Length == 0) { return string.Empty; }
			int i = aStr.IndexOf(aIniStr);
			if (i == -1) { return string.Empty; }
			i += aIniStr.Length;
			// The end marker is searched case-insensitively and only after the start marker, so
			// "<b>x</b>" with "<b>" and "</B>" gives "x".
			int e = aStr.IndexOf(aEndStr, i, StringComparison.OrdinalIgnoreCase);
			if (e == -1) { e = aStr.Length; }

			return aStr.Substring(i, e - i);
		}

		public static string read(string aFileName)
		{
			return sydanoIO.readStringFromFile(aFileName);
		}

		public static string readStringFromFile(string aFileName)
		{
			return sydanoIO.readStringFromFile(aFileName);
		}

		/// <summary>
		/// The readContentFromFile overloads forward to sydanoIO and pass a null macro delegate
		/// when the caller gives none.
		/// </summary>
		public static string readContentFromFile(string aFileName, TbaxResourceSet aResSet)
		{
			return sydanoIO.readContentFromFile(aFileName, aResSet, (MethodToGetAStringToReplaceAMacro)null);
		}

		public static string readContentFromFile(string aFileName, TbaxResourceSet aResSet, MethodToGetAStringToReplaceAMacro aMethodToReplaceMacros)
		{
			return sydanoIO.readContentFromFile(aFileName, aResSet, aMethodToReplaceMacros);
		}

		public static string readContentFromFile(string aFileName, TbaxResourceSet aResSet, TbaxSettings aSettingsObj, params IClassThatCanReplaceMacros[] aObjectsThatCanReplaceMacros)
		{
			return sydanoIO.readContentFromFile(aFileName, aResSet, aSettingsObj, (MethodToGetAStringToReplaceAMacro)null, aObjectsThatCanReplaceMacros);
		}

		public static string readContentFromFile(string aFileName, TbaxSettings aSettingsObj, IClassThatCanReplaceMacros[] aObjs)
		{
			return sydanoIO.readContentFromFile(aFileName, aSettingsObj, aObjs);
		}

		public static string readContentFromFile(string aFileName, params IClassThatCanReplaceMacros[] aObjectsThatCanReplaceMacros)
		{
			return sydanoIO.readContentFromFile(aFileName, aObjectsThatCanReplaceMacros);
		}

		/// <summary>
		/// write and writeStringToFile differ only in name; both reverse the argument order for
		/// sydanoIO.saveToFile.
		/// </summary>
		public static void write(string aStr, string aFileName)
		{
			sydanoIO.saveToFile(aFileName, aStr);
		}

		public static void writeStringToFile(string aStr, string aFileName)
		{
			sydanoIO.saveToFile(aFileName, aStr);
		}

		public static void writeStringToFileAsync(string aStr, string aFileName)
		{
			// The write is wrapped in an Action and handed to sydanoThreads.runAsync, with
			// doWriteAsync as the entry point. When the file is done depends on that method.
			var write = new Action(() => writeStringToFile(aStr, aFileName));
			sydanoThreads.runAsync(new ParameterizedThreadStart(doWriteAsync), write, "WriteStrAsync");
		}

		private static void doWriteAsync(object aAction)
		{
			// Parallel.Invoke with a single action runs it and waits for it to finish. If aAction
			// is not an Action, the array holds null and Parallel.Invoke throws ArgumentException.
			Parallel.Invoke(new[] { aAction as Action });
		}

		public static void appendStringToFile(string aStr, string aFileName)
		{
			sydanoIO.appendToFile(aFileName, aStr);
		}

		public static void writeStringToUTF8File(string aStr, string aFileName)
		{
			sydanoIO.saveToFileUTF8(aFileName, aStr);
		}

		public static void writeStringToUTF8FileAsync(string aStr, string aFileName)
		{
			// Parallel.Invoke waits until its action completes, so the caller blocks until the
			// file is written; the same holds for writeStringToANSIFileAsync.
			Parallel.Invoke(new Action[] { () => writeStringToUTF8File(aStr, aFileName) });
		}

		public static void writeStringToANSIFile(string aStr, string aFileName)
		{
			sydanoIO.saveToFileANSI(aFileName, aStr);
		}

		public static void writeStringToANSIFileAsync(string aStr, string aFileName)
		{
			Parallel.Invoke(new Action[] { () => writeStringToANSIFile(aStr, aFileName) });
		}

		/// <summary>
		/// Splits on single spaces and closes a line once it reaches the limit after a word is
		/// added, so lines can run past the limit. With a limit of 10, "hello big world" stays one
		/// 15-character line.
		/// </summary>
		public static ArrayList breakInLines(string aString, int aMaxCharBeforeBR = 80)
		{
			var list = new ArrayList();
			string s = "";
			foreach (string str in aString.Split(" ".ToCharArray())) {
				if (s.Length > 0) { s += " "; }
				s += str;
				if (s.Length >= aMaxCharBeforeBR) {
					list.Add(s);
					s = "";
				}
			}
			if (s.Length > 0) { list.Add(s); }
			return list;
		}

		public static bool isNumber(object aObject)
		{
			return sydanoConvert.isNumber(aObject);
		}

		/// <summary>
		/// Runs in two ordinal passes: the first counts separators to size the array, the second
		/// fills it. "a,,b" with "," gives "a", "", "b", and leading or trailing separators also
		/// give empty parts.
		/// </summary>
		public static string[] split(string aStr, string aSep)
		{
			if (aStr.IndexOf(aSep) == -1) { return new[] { aStr }; }//ojo, if is not in the string ignore.

			// Starting at minus the separator length makes the first search begin at index 0.
			int i = -aSep.Length;
			int numberOfPartsInString = 0;
			var longAux = aSep.Length;
			do {
				i = aStr.IndexOf(aSep, i + longAux, StringComparison.Ordinal);
				if (i > -1) { numberOfPartsInString++; }
			} while (i > -1);
			numberOfPartsInString++;

			int partIndex = 0;
			int n = 0;
			var result = new string[numberOfPartsInString];
			do {
				i = aStr.IndexOf(aSep, n, StringComparison.Ordinal);
				if (i > -1) {
					result[partIndex] = aStr.Substring(n, i - n);
				} else {
					result[partIndex] = aStr.Substring(n);
				}
				// After the last part, i is -1, and the loop condition ends the loop before n is
				// used again.
				n = i + longAux;
				partIndex++;
			} while (i > -1);

			return result;
		}

		//es como split, pero regresa -obviamente- un Hashtable
		private static Hashtable toHashtable(string aStr, string aSep, bool aWithDataSecureForSQL)
		{
			int fromWho = 0;
			var sepLen = aSep.Length;

			Hashtable hash = new Hashtable();
			int to;
			do {
				to = aStr.IndexOf(aSep, fromWho, StringComparison.Ordinal);
				string thisPairOutOfBounds;
				if (to > 0) {
					thisPairOutOfBounds = aStr.Substring(fromWho, to - fromWho);
				} else {
					thisPairOutOfBounds = aStr.Substring(fromWho);
				}
				fromWho = to + sepLen;
				int theSep = thisPairOutOfBounds.IndexOf("=");
				if (theSep > 0) {
					string key = thisPairOutOfBounds.Substring(0, theSep);
					string value = thisPairOutOfBounds.Substring(theSep + 1);
					if (aWithDataSecureForSQL) {
						// Collapsing doubled quotes first and then doubling all of them means
						// "O'Brien" and "O''Brien" both store "O''Brien".
						value = value.Replace("''", "'").Replace("'", "''");
					}
					hash[key] = value;
				}
			} while (to > 0);
			return hash;
		}

		public static Hashtable toHashtable(string aStr, string aSep)
		{
			return toHashtable(aStr, aSep, false);
		}

		public static Hashtable toHashtableWithDataSecureForSQL(string aStr, string aSep)
		{
			return toHashtable(aStr, aSep, true);
		}

		/// <summary>
		/// Joins the items without a trailing separator by clearing aSep once count reaches the
		/// last index. ["a","b","c"] gives "a,b,c", and an empty list gives "". Lists of fewer than
		/// five items use a StringBuilder and longer ones use concatenation; the output is the
		/// same.
		/// </summary>
		public static string toString(List<string> aArray, string aSep = ",")
		{
			var ar = aArray.ToArray();
			int count = 0;
			var last = ar.Length - 1;
			if (ar.Length < 5) {
				StringBuilder sb = new StringBuilder(Math.Max(last, 0) * 256);
				foreach (string s in ar) {
					if (count >= last) { aSep = string.Empty; }
					count++;
					sb.Append(s + aSep);
				}
				return sb.ToString();
			} else {
				string a = string.Empty;
				foreach (string s in ar) {
					if (count >= last) { aSep = string.Empty; }
					count++;
					a = a + s + aSep;
				}
				return a;
			}
		}

		/// <summary>
		/// The separator is written before every item except the first, so nothing trails.
		/// </summary>
		public static string toString(string[] aArray, string aSep)
		{
			string value = string.Empty;
			StringBuilder sb = new StringBuilder(aArray.Length * 256);
			foreach (string str in aArray) {
				sb.Append(value + str);
				value = aSep;
			}
			return sb.ToString();
		}

		/// <summary>
		/// null, DBNull or text that prints as empty gives aDefault, or "" when aDefault is null.
		/// </summary>
		public static string toString(object aObj, string aDefault = null)
		{
			if (aObj == null || aObj == DBNull.Value || string.IsNullOrEmpty(aObj.ToString())) {
				return (aDefault ?? string.Empty);
			}
			return aObj.ToString();
		}

		/// <summary>
		/// Capitalizes the first letter of each word and joins the words, so "nombre del cliente"
		/// gives "NombreDelCliente". Empty parts from repeated spaces are skipped, and the result
		/// then goes through getStrAsValidVarName.
		/// </summary>
		public static string getStrAsValidVarNamePascalCase(string aStr)
		{
			aStr = aStr.Replace("  ", " ");
			var pstr = aStr.Split(' ');
			string result = string.Empty;
			foreach (var str in pstr) {
				if (str.Length > 0) {
					result += str.Substring(0, 1).ToUpper() + str.Substring(1);
				}
			}
			return getStrAsValidVarName(result);
		}

		[Obsolete("Usar cadena = getStrAsValidVarName(cadena) sin el ref")]
		public static void getStrAsValidVarName(ref string aStr)
		{
			aStr = getStrAsValidVarName(aStr);
		}

		/// <summary>
		/// Trims, then drops &lt; &gt; + - | #, turns spaces, colons, slashes, backslashes and dots
		/// into "_", and strips acute accents and ñ, so "Año fiscal." gives "Ano_fiscal_". Any
		/// other character, including a leading digit, passes through unchanged.
		/// </summary>
		public static string getStrAsValidVarName(string aStr)
		{
			aStr = aStr.Trim().Replace("<", "");
			aStr = aStr.Replace(">", "");
			aStr = aStr.Replace("+", "");
			aStr = aStr.Replace("-", "");
			aStr = aStr.Replace("|", "");
			aStr = aStr.Replace(" ", "_");
			aStr = aStr.Replace("á", "a");
			aStr = aStr.Replace("é", "e");
			aStr = aStr.Replace("í", "i");
			aStr = aStr.Replace("ó", "o");
			aStr = aStr.Replace("ú", "u");
			aStr = aStr.Replace("Á", "A");
			aStr = aStr.Replace("É", "E");
			aStr = aStr.Replace("Í", "I");
			aStr = aStr.Replace("Ó", "O");
			aStr = aStr.Replace("Ú", "U");
			aStr = aStr.Replace("ñ", "n");
			aStr = aStr.Replace("Ñ", "N");
			aStr = aStr.Replace(":", "_");
			aStr = aStr.Replace("\\", "_");
			aStr = aStr.Replace("/", "_");
			aStr = aStr.Replace(".", "_");
			aStr = aStr.Replace("#", "");
			return aStr;
		}

		[Obsolete("Usar cadena = getStrAsValidFileName(cadena) sin el ref")]
		public static void getStrAsValidFileName(ref string aStr)
		{
			aStr = getStrAsValidFileName(aStr);
		}

		/// <summary>
		/// Same mapping as getStrAsValidVarName except there is no trim and dots and # are kept, so
		/// "mi archivo.txt" gives "mi_archivo.txt".
		/// </summary>
		public static string getStrAsValidFileName(string aStr)
		{
			aStr = aStr.Replace("<", "");
			aStr = aStr.Replace(">", "");
			aStr = aStr.Replace("+", "");
			aStr = aStr.Replace("-", "");
			aStr = aStr.Replace("|", "");
			aStr = aStr.Replace(" ", "_");
			aStr = aStr.Replace("á", "a");
			aStr = aStr.Replace("é", "e");
			aStr = aStr.Replace("í", "i");
			aStr = aStr.Replace("ó", "o");
			aStr = aStr.Replace("ú", "u");
			aStr = aStr.Replace("Á", "A");
			aStr = aStr.Replace("É", "E");
			aStr = aStr.Replace("Í", "I");
			aStr = aStr.Replace("Ó", "O");
			aStr = aStr.Replace("Ú", "U");
			aStr = aStr.Replace("ñ", "n");
			aStr = aStr.Replace("Ñ", "N");
			aStr = aStr.Replace(":", "_");
			aStr = aStr.Replace("\\", "_");
			aStr = aStr.Replace("/", "_");
			return aStr;
		}

		public static string getRandomString(int aSize)
		{
			string s = "";
			using (var rng = RandomNumberGenerator.Create()) {
				var buf = new byte[4];
				for (int i = 0; i < aSize; i++) {
					rng.GetBytes(buf);
					// Each character comes from four random bytes taken modulo 92 plus 33, which
					// gives codes 33 to 124.
					char ch = Convert.ToChar(33 + (int)(BitConverter.ToUInt32(buf, 0) % 92));
					switch (ch) {
					// A drawn apostrophe is skipped rather than redrawn, so the result can be
					// shorter than aSize.
					case '\'':
					case '´':
						continue;
					}
					s += ch.ToString();
				}
			}
			return s;
		}

		public static string getRandomLines(int aNumLines, int aLenghtOfLine)
		{
			var sb = new StringBuilder(aNumLines + aLenghtOfLine);
			for (int i = 0; i < aNumLines; i++) {
				// Each line ends with CRLF and can be shorter than aLenghtOfLine for the same
				// reason as in getRandomString.
				sb.Append(getRandomString(aLenghtOfLine) + "\r\n");
			}
			return sb.ToString();
		}

		public static byte[] toByteArray(string aStr)
		{
			var buf = aStr.ToCharArray();
			var ret = new byte[buf.Length];
			for (int i = 0; i < buf.Length; i++) {
				// Casting a UTF-16 char to byte keeps only its low 8 bits, so U+0101 becomes 1.
				ret[i] = (byte)buf[i];
			}
			return ret;
		}

		public static char[] toCharArray(string aStr)
		{
			return aStr.ToCharArray();
		}

		public static string separateCapitalizedWords(string aStr)
		{
			if (aStr.Length == 0) { return string.Empty; }
			// Adds a space after a lowercase letter that precedes an uppercase one, and after an
			// uppercase letter that starts a new capitalized word. "HTMLParserId" gives "HTML
			// Parser Id".
			return Regex.Replace(aStr, "([a-z](?=[A-Z])|[A-Z](?=[A-Z][a-z]))", "$1 ");
		}

		public static string getStringSafeForSQL(string aStr, bool aPreserveLineBreaks = false)
		{
			// Curly single quotes become straight ones and the text is trimmed before quotes are
			// collapsed.
			aStr = aStr.Replace('\x2018', '\'').Replace('\x2019', '\'').Trim();
			// Repeating the pass collapses runs of any length to one quote, so the doubling below
			// never stacks on existing escapes. "It’s ''ok''" gives "It''s ''ok''".
			do {
				aStr = aStr.Replace("''", "'");
			} while (aStr.IndexOf("''") > -1);
			return replaceLineBreaksForSQL(aStr.Replace("'", "''"), aPreserveLineBreaks);
		}

		public static string assureMinLength(string aStr, int aMinLen)
		{
			// Pads on the right with spaces, so "ab" with 4 gives "ab  ". Longer strings are
			// returned as they are.
			while (aStr.Length < aMinLen) { aStr = aStr + ' '; }
			return aStr;
		}

		public static string arrayToString4JavaScript(string[] aArray, string aSep)
		{
			string value = string.Empty;
			StringBuilder sb = new StringBuilder(aArray.Length * 256);
			foreach (string s in aArray) {
				// Every element goes through toString4JavaScript before joining, so dates,
				// booleans and null get their special forms.
				sb.Append(value + toString4JavaScript(s));
				value = aSep;
			}
			return sb.ToString();
		}

		/// <summary>
		/// The SQL line-break concatenation fragment, which toString4JavaScript turns back into
		/// "\n".
		/// </summary>
		private const string cSQLLfConst = "' + CHAR(13) + CHAR(10) + '";
		public static string toString4JavaScript(object aVal, params object[] aParams)
		{
			// The literal text "null" is treated like a real null. Booleans become "true" or
			// "false".
			if (aVal == null || aVal == DBNull.Value || aVal.ToString() == "null") {
				return string.Empty;
			} else if (aVal is DateTime) {
				return sydanoDate.toStringForJavaScript(Convert.ToDateTime(aVal));
			} else if (aVal is bool) {
				return aVal.ToString().ToLower();
			} else {
				// Braces are doubled so string.Format gives the text back unchanged. Then
				// backslashes and quotes are backslash-escaped, CR is dropped, the result is
				// HTML-encoded, and LF becomes "<br/>". "a\nb" gives "a<br/>b" and "x<y" gives
				// "x&lt;y".
				string a = string.Format(toString(aVal, null)
					.Replace("{", "{{")
					.Replace("}", "}}")
					.Replace(cSQLLfConst, "\n")
					.Replace('\x2018', '\'') //(‘) U+2018 LEFT SINGLE QUOTATION MARK
					.Replace('\x2019', '\'') //(’) U+2019 RIGHT SINGLE QUOTATION MARK
					, aParams);
				//http://www.i18nguy.com/unicode/codepages.html quotes appear as 0x92, 0x93, 0x94

				a = HttpUtility.HtmlEncode(a
					.Replace("\\", "\\\\")
					.Replace("'", "\\'")
					.Replace("\"", "\\\"")
					.Replace("\r", "")
					)
					.Replace("\n", "<br/>")
					;
				return a;
			}
		}

		/// <summary>
		/// Only "0" and strings starting with "false" in any case are false. Everything else,
		/// including "" and "no", is true.
		/// </summary>
		public static bool isTrue(string aStr)
		{
			if (aStr == "0") { return false; }
			aStr = aStr.ToLower();
			if (aStr.StartsWith("false", StringComparison.InvariantCultureIgnoreCase)) {
				return false;
			} else {
				return true;
			}
		}

		public static bool isTrue(object aStr)
		{
			// null, DBNull and empty values become "0", so they read as false.
			return isTrue(toString(aStr, "0").ToLower());
		}

		public static string toStringBool(object aVal)
		{
			return isTrue(aVal).ToString().ToLower();
		}

		/// <summary>
		/// toString returns a string, so this resolves to the string overload and yields "true" or
		/// "false".
		/// </summary>
		public static string isTrueAsStr(object aStr)
		{
			return isTrueAsStr(toString(aStr, "0"));
		}

		public static string isTrueAsStr(string aStr)
		{
			return isTrue(aStr).ToString().ToLower();
		}

		public static string toCamelCase(string aStr)
		{
			if (aStr.Length == 0) { return string.Empty; }
			if (aStr.Length == 1) { return aStr.ToLower(); }
			// Only the first character changes: "CustomerId" gives "customerId".
			return aStr[0].ToString().ToLower() + aStr.Substring(1);
		}

		public static string toPascalCase(string aStr)
		{
			if (aStr.Length == 0) { return string.Empty; }
			if (aStr.Length == 1) { return aStr.ToUpper(); }
			return aStr[0].ToString().ToUpper() + aStr.Substring(1);
		}

		public static string replaceLineBreaksForSQL(string aStr, bool aPreserveRealLineBreak = false)
		{
			// Only carriage returns are removed, so "a\r\nb" gives "a\nb".
			aStr = aStr.Replace("\r", string.Empty);
			return aStr;
		}

		public static string str2Base64(object aValue)
		{
			string s = toString(aValue);
			// UTF-8 bytes then Base64, so "hi" gives "aGk=". null and empty values give "".
			if (s.Length > 0) {
				return Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
			} else {
				return string.Empty;
			}
		}

		public static string compressString(string aStr)
		{
			var bytes = Encoding.UTF8.GetBytes(aStr);
			var memStream = new MemoryStream(); //no using due infinite loop :-/
			// leaveOpen is true so memStream can still be read after disposing the GZip stream,
			// which writes its final block.
			using (var tinyZipStream = new System.IO.Compression.GZipStream(memStream, System.IO.Compression.CompressionMode.Compress, true)) {
				tinyZipStream.Write(bytes, 0, bytes.Length);
			}
			memStream.Position = 0;
			var compressedData = new byte[memStream.Length];
			memStream.Read(compressedData, 0, compressedData.Length);
			var gzipBuffer = new byte[compressedData.Length + 4];
			Buffer.BlockCopy(compressedData, 0, gzipBuffer, 4, compressedData.Length);
			// The first four bytes hold the uncompressed UTF-8 length, which decompressString uses
			// to size its buffer.
			Buffer.BlockCopy(BitConverter.GetBytes(bytes.Length), 0, gzipBuffer, 0, 4);
			return "zip:" + Convert.ToBase64String(gzipBuffer);
		}

		public static string decompressString(string aCompressedStr)
		{
			if (aCompressedStr.StartsWith("zip:")) {
				aCompressedStr = aCompressedStr.Remove(0, 4);
			}
			var gzBuffer = Convert.FromBase64String(aCompressedStr);
			using (var memoryStream = new MemoryStream()) {
				// Reads the four-byte length prefix written by compressString and feeds only the
				// bytes after it to GZip.
				int msgLength = BitConverter.ToInt32(gzBuffer, 0);
				memoryStream.Write(gzBuffer, 4, gzBuffer.Length - 4);

				var buffer = new byte[msgLength];

				memoryStream.Position = 0;
				using (var tinyUnZipStream = new System.IO.Compression.GZipStream(memoryStream, System.IO.Compression.CompressionMode.Decompress)) {
					int totalRead = 0;
					int bytesRead;
					// Read can return fewer bytes than asked, so it loops until the buffer is full
					// or the stream ends. A short stream leaves zero bytes that decode as NUL
					// characters.
					while (totalRead < buffer.Length && (bytesRead = tinyUnZipStream.Read(buffer, totalRead, buffer.Length - totalRead)) > 0) {
						totalRead += bytesRead;
					}
				}
				string str = Encoding.UTF8.GetString(buffer);
				return str;
			}
		}

		public static string getToken(ref string aStr, string aDelim1, string aDelim2 = null, bool aReturnLastToken = true, bool aDeleteToken = true)
		{
			string res = aStr;
			// res2 is a lowercased copy used for case-insensitive searches, and its indices are
			// applied to res.
			string res2 = res.ToLower();
			aDelim1 = aDelim1.ToLower();
			aDelim2 = aDelim2 == null ? null : aDelim2.ToLower();

			int startPos;
			// An empty aDelim1 makes the token start at position 0.
			if (aDelim1 == "") {
				startPos = 0;
			} else {
				startPos = res2.IndexOf(aDelim1);
			}

			int lenght;
			if (startPos > -1) {
				lenght = aDelim1.Length;
				res = res.Remove(startPos, lenght);
				res2 = res2.Remove(startPos, lenght);
			}

			int endPos;
			if (string.IsNullOrEmpty(aDelim2)) {
				endPos = res.Length;
			} else {
				// With no aDelim2, the token runs to the end. "key:value" with ":" gives "value"
				// and leaves "key" in aStr.
				endPos = res2.IndexOf(aDelim2, Math.Max(startPos, 0));
			}

			if (endPos > -1) {
				lenght = string.IsNullOrEmpty(aDelim2) ? 0 : aDelim2.Length;
				res = res.Remove(endPos, lenght);
			}

			//removeToken
			string token;
			// For "a[b]c" with "[" and "]", both delimiters are removed first ("abc"), then the
			// token "b" is taken, leaving "ac".
			if (endPos > -1 && startPos > -1) {
				token = res.Substring(startPos, endPos - startPos);
			} else {
				// When a delimiter is missing, aReturnLastToken returns the whole remainder and
				// empties aStr. Otherwise "" is returned and aStr is left as it was.
				if (aReturnLastToken) {
					token = res;
					aStr = string.Empty;
				} else {
					token = string.Empty;
				}
			}

			if (aDeleteToken && endPos > -1 && startPos > -1) {
				aStr = res.Remove(startPos, endPos - startPos);
			}

			return token;
		}

		public static string getResStrId(string aId, string aStr)
		{
			// A blank aId adds no underscore. Keeping only the last 50 characters means long
			// results lose their start, including the id.
			if (aId.Trim().Length > 0) { aId += "_"; }
			var result = aId + getStrAsValidVarName(aStr);
			int i = result.Length - 50;
			if (i < 0) { i = 0; } //in pascal => i := Max(0, i);
			result = result.Substring(i, result.Length - i);
			return result;
		}

		public static string getGuid()
		{
			return Guid.NewGuid().ToString();
		}

		public static int parseInt(string aVal)
		{
			int r = 0;
			if (aVal != null) {
				// Takes the first run of digits, so "abc-42x7" gives 42 with the sign ignored. No
				// digits, null input or overflow gives 0.
				int.TryParse(Regex.Match(aVal, @"\d+").Value, out r);
			}
			return r;
		}

		public static string getPlural(string aWord, string aCultureSpec = "es-mx")
		{
			//simple Spanish Language only, no exceptions :-P. Tried with CultureInfo.CurrentCulture.Name but didn't work
			if (string.IsNullOrEmpty(aWord)) {
				return aWord;
			}
			string[] Cadenas = aWord.Split(' ');
			var p = Cadenas[0];
			// Only the first word is pluralized, with case-sensitive endings: "mesa roja" gives
			// "mesas roja", "papel" gives "papeles", and "mes" stays "mes".
			if (p.EndsWith("a") || p.EndsWith("e") || p.EndsWith("o")) {
				p += "s";
			} else {
				if (!p.EndsWith("s")) {
					p += "es";
				}
			}
			Cadenas[0] = p;
			return toString(Cadenas, " ");
		}

		public static string getHTMLCodeFromClientSide(string aStr)
		{
			//'<' = 1
			//'>' = 2
			//'&' = 3
			return aStr.Replace(Convert.ToChar(1), '<').Replace(Convert.ToChar(2), '>').Replace(Convert.ToChar(3), '&');
		}

		public static string calculateMD5Hash(string aStr, bool aLowerCase = false)
		{
			//Cantidad de hexadecimal para el formateo de la salida
			string f = "X2"; //aqui indicamos a cuantos hexadecimales queremos que formatee la salida
			//Si tenemos lowerCase la salida del hexadecimal es en minúscula
			if (aLowerCase) { f = "x2"; }

			MD5 md5Hash = MD5.Create();
			//Convertimos el string sobre un array de bytes para calcular el hash
			byte[] data = Encoding.ASCII.GetBytes(aStr);
			byte[] hash = md5Hash.ComputeHash(data);
			//StringBuilder para almacenar el resultado final
			StringBuilder sBuilder = new StringBuilder();

			for (int i = 0; i < hash.Length; i++) {
				sBuilder.Append(hash[i].ToString(f));
			}
			//Retornamos nuestro objeto result formateado como String
			return sBuilder.ToString();
		}

		public static string encodeURL(string aURL)
		{
			return HttpUtility.UrlEncode(aURL);
		}

		public static string deecodeURL(string aURL)
		{
			return HttpUtility.UrlDecode(aURL);
		}

		public static string[] dataTableToArray(DataTable aTbl, Func<DataRow, string> aFormatFunc)
		{
			// Gives one string per row, in row order, each formatted by aFormatFunc.
			return aTbl.Rows.OfType<DataRow>().Select(aFormatFunc).ToArray();
		}

		public static bool IsNullOrEmptyOrUndefined(this string aStr)
		{
			// An extension method that also treats "undefined" in any case as empty.
			return string.IsNullOrEmpty(aStr) || (string.Compare(aStr, "undefined", StringComparison.InvariantCultureIgnoreCase) == 0);
		}
	}
}
