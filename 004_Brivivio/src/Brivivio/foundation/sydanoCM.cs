namespace Brivivio.foundation {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Linq;
	using System.Text;


	/// <summary>Clase que permite leer, almacenar y consultar configuraciones en formato clave=val</summary>
	public sealed class sydanoCM {

		/// <summary>Lee un archivo de configuración (hashtable tipo nombre=valor) en la tabla pasada</summary>
		/// <remarks>No borra lo que estaba antes en topes de los ítemes.</remarks>
		public static bool loadFromFile(Hashtable aTable, string aFileName) {
			return loadFromFile(aTable, aFileName, false);
		}
		public static bool loadFromFile(StringCollection aCol, string aFileName) {
			return sydanoIO.loadFromFile(aFileName, aCol);
		}
		public static bool loadFromFile(List<string> aCol, string aFileName) {
			return sydanoIO.loadFromFile(aFileName, aCol);
		}
		/// <summary>Lee un archivo de configuración (hashtable tipo nombre=valor) en la tabla pasada</summary>
		public static bool loadFromFile(Hashtable aTable, string aFileName, bool aPreserveValuesInTable) {
			return sydanoIO.loadFromFile(aFileName, aTable, aPreserveValuesInTable);
		}
		public static bool loadFromFile(Dictionary<string, string> aDic, string aFileName, bool aKeysToLower = true, bool aPreserveValuesInTable = false) {
			return sydanoIO.loadFromFile(aFileName, aDic, aKeysToLower, aPreserveValuesInTable);
		}

		public static Hashtable getHashtableFromString(string aStr, char aSep) { return getHashtableFromString(aStr, aSep, false); }
		public static Hashtable getHashtableFromString(string aStr) { return getHashtableFromString(aStr, ';'); }
		public static Dictionary<string, string> getDictStrStrFromString(string aStr) { return getDictStrStrFromString(aStr, '\n', true); }
		public static Dictionary<string, string> getDictStrStrFromString(string aStr, bool aKeysToLowerCase) { return getDictStrStrFromString(aStr, '\n', aKeysToLowerCase); }
		public static Hashtable getHashtableFromString(string aStr, char aSep, bool aKeysToLowerCase) {
			Hashtable res = new Hashtable();
			doStringToDictStruct(aStr, aSep, aKeysToLowerCase, delegate (string[] aKeyV) {
				// A later duplicate key overwrites the earlier value.
				res[aKeyV[0]] = aKeyV[1].Trim();
				return 1;
			});
			return res;
		}
		public static Dictionary<string, string> getDictStrStrFromString(string aStr, char aSep, bool aKeysToLowerCase = true) {
			Dictionary<string, string> dict = new Dictionary<string, string>();
			doStringToDictStruct(aStr, aSep, aKeysToLowerCase, delegate (string[] aKeyV) {
				// A later duplicate key overwrites the earlier value.
				dict[aKeyV[0]] = aKeyV[1].Trim();
				return 1;
			});
			return dict;
		}
		/// <summary>
		/// Splits aStr on aSep, strips CR and LF, and skips empty entries and entries without '='.
		/// The split is limited to two parts, so "a=b=c" gives key "a" and value "b=c". Keys are
		/// not trimmed. A null aStr throws.
		/// </summary>
		private static void doStringToDictStruct(string aStr, char aSep, bool aKeysToLowerCase, Func<string[], int> aDictAssignment) {
			if (aStr.Length > 0) {
				string[] strArr = aStr.Split(aSep);
				foreach (string kv in strArr) {
					if (kv.Length != 0) {
						string s = kv;
						if (s.IndexOf('\r') > -1) s = s.Replace("\r", "");
						if (s.IndexOf('\n') > -1) s = s.Replace("\n", "");
						if (s.IndexOf('=') != -1) {
							string[] aKeyV = s.Split(new char[] { '=' }, 2);
							if (aKeysToLowerCase) aKeyV[0] = aKeyV[0].ToLower();
							aDictAssignment(aKeyV);
						}
					}
				}
			}
		}
		#region savers
		/// <summary> Guarda el contenido en aTable a disco. </summary>
		/// <param name="aTable">Tabla.</param>
		/// <param name="aFileName">Archivo a guardar.</param>
		public static void saveToFile(Hashtable aTable, string aFileName) {
			string s = getStringFromCollection(aTable, "\n");
			sydanoIO.saveToFile(aFileName, s);
		}
		/// <summary> Guarda el contenido en aCol a disco.</summary>
		/// <param name="aCol">Tabla.</param>
		/// <param name="aFileName">Archivo a guardar.</param>
		public static void saveToFile(StringCollection aCol, string aFileName) {
			string s = getStringFromCollection(aCol, "\n");
			sydanoIO.saveToFile(aFileName, s);
		}
		public static void saveToFile(List<string> aCol, string aFileName) {
			string s = getStringFromCollection(aCol, "\n");
			sydanoIO.saveToFile(aFileName, s);
		}
		public static void saveToFile(IDictionary<string, string> aDict, string aFileName) {
			string s = getStringFromCollection(aDict, "\n");
			sydanoIO.saveToFile(aFileName, s);
		}
		public static void saveToFile(IDictionary<string, int> aDict, string aFileName) {
			string s = getStringFromCollection(aDict, "\n");
			sydanoIO.saveToFile(aFileName, s);
		}
		#endregion savers

		#region getStringFromCollection
		private static string getStringFromCollection(IDictionary<string, int> aDict, string aSep) {
			StringBuilder sb = new StringBuilder();
			IEnumerator<KeyValuePair<string, int>> dictEnum = aDict.GetEnumerator();
			while (dictEnum.MoveNext()) {
				sb.Append(dictEnum.Current.Key + "=" + dictEnum.Current.Value);
				sb.Append(aSep);
			}
			return sb.ToString();
		}

		private static string getStringFromCollection(IEnumerable<KeyValuePair<string, string>> aDict, string aSep) {
			StringBuilder sb = new StringBuilder();
			IEnumerator<KeyValuePair<string, string>> dictEnum = aDict.GetEnumerator();
			while (dictEnum.MoveNext()) {
				sb.Append(dictEnum.Current.Key + "=" + dictEnum.Current.Value);
				sb.Append(aSep);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Every pair, the last included, is followed by aSep: {a=1, b=2} gives "a=1,b=2,".
		/// </summary>
		public static string getStringFromCollection(IDictionary aTbl, string aSep = ",") {
			StringBuilder sb = new StringBuilder();
			IDictionaryEnumerator dictEnum = aTbl.GetEnumerator();
			while (dictEnum.MoveNext()) {
				sb.Append(dictEnum.Key + "=" + dictEnum.Value + "");
				sb.Append(aSep);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Unlike the dictionary versions, the separator goes only between items: [x, y] gives
		/// "x,y".
		/// </summary>
		public static string getStringFromCollection(IList aTbl, string aSep = ",") {
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < aTbl.Count; i++) {
				sb.Append(aTbl[i]);
				if (i < aTbl.Count - 1) sb.Append(aSep);
			}
			return sb.ToString();
		}
		#endregion

		#region to collection
		public static StringCollection getCollectionFromString(string aStr) {
			StringCollection colStr = new StringCollection();
			// Each CR becomes LF, so a CRLF pair yields an empty entry, which the length check
			// drops.
			string[] strArr = aStr.Replace("\r", "\n").Split('\n'); // split lines: separar líneas para cada control y parámetro
			foreach (string s in strArr) {
				if (s.Length != 0) {
					colStr.Add(s.TrimEnd('\r'));
				}
			}
			return colStr;
		}
		#endregion to collection

		#region filter string to dictionary
		/// <summary>
		/// The input has the form "key=value|key=value", and each entry must contain '='. Values of
		/// repeated keys are joined with commas: "a=1|a=2|b=3" gives a="1,2" and b="3". Text after
		/// a second '=' in an entry is ignored.
		/// </summary>
		public static Dictionary<string, string> getDictionaryMdb2FiltersFromString(string aStr) {
			Dictionary<string, string> dictFilter = new Dictionary<string, string>();
			// if there is no filter return empty
			if (string.IsNullOrEmpty(aStr)) return dictFilter;

			if (aStr != "") {
				string[] separator2 = { "|" };
				string[] strSeparatedFilters = aStr.Split(separator2, StringSplitOptions.None);

				foreach (string strFilter in strSeparatedFilters) {
					string[] separator = { "=" };
					string[] strWithFilters = strFilter.Split(separator, StringSplitOptions.None);
					string sKey = strWithFilters[0];
					string sValue = strWithFilters[1];
					string sNewValue = string.Empty;
					if (dictFilter.TryGetValue(sKey, out sNewValue)) {
						sNewValue = sNewValue + "," + sValue;
						dictFilter[sKey] = sNewValue;
					} else {
						dictFilter.Add(sKey, sValue);
					}
				}
			}
			return dictFilter;
		}
		#endregion filter string to dictionary

		#region to list
		public static List<string> getListFromString(string aStr) {
			// Unlike getCollectionFromString, this keeps empty entries and any '\r' at line ends.
			return aStr.Split('\n').ToList();
		}
		#endregion

		/// <summary>
		/// The default is returned only when the key is missing, not when its value is empty.
		/// </summary>
		public static string getVal(Dictionary<string, string> aDict, string aKey, string aDefaultVal) {
			string sVal;
			if (aDict.TryGetValue(aKey, out sVal)) return sVal;
			return aDefaultVal;
		}

		/// <summary>
		/// The separator goes only between pairs, with no trailing one: a=1 and b=2 give "a=1;b=2".
		/// </summary>
		public static string getStringFromCollection(NameValueCollection aParams, string aSep = ";") {
			StringBuilder sb = new StringBuilder();
			string fSep = String.Empty;
			foreach (string key in aParams) {
				sb.Append(fSep + key + "=" + aParams[key]);
				fSep = aSep;
			}
			return sb.ToString();
		}

	}

}
