/*
 * Loads an INI-style settings file into a line list, indexes its sections and `section_variable`
 * values, and writes edits back into those same lines so saving keeps the file's layout. Before
 * loading, it restores the file from its `.bak` copy if needed, ciphers `_CF` values, normalises
 * `_PATH` values and expands placeholders on disk. Values can be ciphered and can call
 * `LoadFile(...)` to pull content from another file. Any call that inserts or removes lines
 * re-runs indexing, because section positions are stored as line numbers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.IO;
using System.Collections.Specialized;

namespace Brivivio.foundation
{
	/// <summary>
	/// This class provides acces to variables mantained on IniFiles
	/// defined on file ssl.cfg (yip Ha!)
	/// </summary>
	public sealed class TbaxSettings
	{
		/// <summary>
		/// Any `=` line containing this text, in any case, has its value ciphered on load and on
		/// `setString`.
		/// </summary>
		const string cCipherPrefix	= "_CF";
		const string cPathPrefix	= "_PATH";
		/// <summary>
		/// Placeholders replaced on load by the application data path (trailing backslash trimmed)
		/// and the application name.
		/// </summary>
		const string cPathAppData	= "$$Path_App_Data$$";
		const string cPathAppEXEName= "$$App_EXE_Name$$";

		/// <summary>
		/// Raw file lines, kept in order; this is what `saveFileNow` writes.
		/// </summary>
		readonly StringCollection data = new StringCollection();
		/// <summary>
		/// Lower-cased section name mapped to the line index of its header; stale after any line
		/// insert or removal until `indexData` runs.
		/// </summary>
		readonly Dictionary<string, int> secIdxs = new Dictionary<string, int>();
		/// <summary>
		/// Values keyed by `getKey`, holding deciphered and function-evaluated text rather than
		/// what is stored in `data`.
		/// </summary>
		readonly Dictionary<string, string> vars = new Dictionary<string, string>();

		public readonly List<string> sections = new List<string>();
		string loadedDirName;
		string loadedFileName;

		public TbaxSettings()
		{
		}


		/// <summary>
		/// Resets all state, so a missing file with no backup leaves an empty, still usable object.
		/// </summary>
		public void loadFromFile(string aFileName)
		{
			data.Clear(); secIdxs.Clear(); vars.Clear();
			sections.Clear();
			loadedFileName = aFileName;
			loadedDirName = Brivivio.foundation.sydanoDQA.assurePath(System.IO.Path.GetDirectoryName(aFileName));

			string fName = loadedFileName;

			// If the file is gone but `fName + ".bak"` exists, the backup is copied into place
			// first.
			verifyIfBackupExists(fName);

			if (File.Exists(fName))
			{
				// Rewrites the file on disk before reading, so `data` holds the ciphered and
				// expanded form.
				procesSpecialValuesWithSufixes(fName);
				sydanoIO.loadFromFile(fName, (IList)data);
				try
				{
					// The backup is taken after preprocessing, so it holds the processed file;
					// copy failures are ignored.
					File.Copy(fName, fName + ".bak", true);
				}
				catch (Exception) {}
				indexData(false);
			}
		}

		private static void verifyIfBackupExists(string fname)
		{
			if (!File.Exists(fname))
			{
				if (File.Exists(fname + ".bak"))
					try
					{
						File.Copy(fname + ".bak",
							fname,
							true);
					}
					catch (Exception) { }
			}
		}

		/// <summary>
		/// Returns nothing and works on its own copy of the lines, saving them back only when a
		/// line changed.
		/// </summary>
		private void procesSpecialValuesWithSufixes(string aFileName)
		{
			List<string> fileLines = new List<string>();
			sydanoCM.loadFromFile(fileLines, aFileName);
			bool hubocambios = false;

			for (int i = 0; i < fileLines.Count; i++)
			{
				// The match is anywhere in a line that holds "=", in any case, not only in the key.
				if (fileLines[i].IndexOf('=') > -1 && fileLines[i].IndexOf(cCipherPrefix, StringComparison.InvariantCultureIgnoreCase) > -1)
				{
					string[] vals = fileLines[i].Split('=');
					if (!sydanoCipher.isStrChipered(vals[1]))
					{
						// The value is everything after the first `=`, so for `k_cf=a=b` the text
						// `a=b` is ciphered whole.
						int posIgual = fileLines[i].IndexOf("=");
						string val = fileLines[i].Substring(posIgual + 1);

						fileLines[i] = vals[0] + "=" + sydanoCipher.cipherStr(val);
						hubocambios = true;
					}
				}
				else if (fileLines[i].IndexOf('=') > -1 && fileLines[i].IndexOf(cPathPrefix, StringComparison.InvariantCultureIgnoreCase) > -1)
				{
					string[] vals = fileLines[i].Split('=');
					// This branch always flags a change, so a file with any `_PATH` line is
					// rewritten on every load.
					fileLines[i] = vals[0] + "=" + sydanoDQA.assurePath(vals[1]);
					hubocambios = true;
				}
				if (fileLines[i].IndexOf(cPathAppData, StringComparison.InvariantCultureIgnoreCase) > -1)
				{
					fileLines[i] = fileLines[i].Replace(cPathAppData, sydanoAppCfg.pathAppData.TrimEnd('\\'));
					hubocambios = true;
				}
				if (fileLines[i].IndexOf(cPathAppEXEName, StringComparison.InvariantCultureIgnoreCase) > -1)
				{
					fileLines[i] = fileLines[i].Replace(cPathAppEXEName, sydanoAppCfg.appName);
					hubocambios = true;
				}
			}

			if (hubocambios)
				sydanoCM.saveToFile(fileLines, aFileName);
		}

		public void reload()
		{
			loadFromFile(loadedFileName);
		}

		/// <summary>
		/// Este método explora todos los renglones del Settings para
		/// indexar las secciones y, si se pide, las variables con sus valores.
		/// </summary>
		/// <param name="aJustSections"></param>
		private void indexData(bool aJustSections)
		{
			// Lines that appear before any header get keys like `_name`, since the section part is
			// empty.
			string seccionActual = string.Empty;
			sections.Clear();
			for (int i = 0; i < data.Count; i++)
			{
				// Matching runs on a trimmed, lower-cased copy, so section names and keys become
				// case-insensitive.
				string s = data[i].Trim().ToLower();
				if (s.StartsWith(";"))
					continue;

				// A `[` anywhere in the line makes it a header; for `[Db]` the section becomes
				// `db`.
				int idx = s.IndexOf('[');
				if (idx > -1)
				{
					seccionActual = s.Substring(idx + 1, s.IndexOf("]") - idx - 1);
					sections.Add(seccionActual);
					secIdxs[seccionActual] = i;
					continue;
				}
				else
				{
					if (aJustSections)
						continue;
				}

				idx = s.IndexOf('=');
				if (idx > -1)
				{
					// The value is cut from the original trimmed line, so it keeps its case, then
					// goes through cipher and function parsing.
					string key = getKey(seccionActual, s.Substring(0, idx).Trim());
					string val = data[i].Trim().Substring(idx + 1);
					vars[key] = parseValue(val);
				}
			}
		}

		/// <summary>
		/// Returns trimmed non-empty, non-comment lines up to the next line containing `[`, or an
		/// empty list for an unknown section.
		/// </summary>
		public List<string> getSection(string aSectionName)
		{
			List<string> l = new List<string>();
			string s = aSectionName.Trim().ToLower();
			if (!secIdxs.ContainsKey(s))
				return l;

			int startIdx = sydanoConvert.toInt32(secIdxs[s], -1);
			if (startIdx == -1)
				return null;

			for (int i = startIdx + 1; i < data.Count; i++)
			{
				string renglon = data[i];
				if (renglon.Length > 0 && !renglon.StartsWith(";") && renglon.IndexOf('[') == -1)
					l.Add(renglon.Trim());

				if (renglon.IndexOf('[') > -1)
					break;
			}

			return l;
		}

		/// <summary>
		/// Fills the table with raw keys as written and parsed values; the section name must
		/// already be indexed.
		/// </summary>
		public void getSection(string aSectionName, Hashtable aHTable)
		{
			int startIdx = sydanoConvert.toInt32(secIdxs[aSectionName.Trim().ToLower()], -1);
			if (startIdx == -1)
				return;

			for (int i = startIdx + 1; i < data.Count; i++)
			{
				string renglon = data[i];
				if (renglon.Length > 0 && !renglon.StartsWith(";") && renglon.IndexOf('[') == -1)
				{
					// Splitting at most in two keeps any further `=` inside the value.
					string[] vals = renglon.Split(new[] { '=' }, 2);
					aHTable[vals[0]] = parseValue(vals[1]);
				}

				if (renglon.IndexOf('[') > -1)
					break;
			}
		}

		/// <summary>
		/// Replaces a section's body with `aContent` split on newlines, or appends a new section
		/// after a blank line.
		/// </summary>
		public void setSection(string aSectionName, string aContent)
		{
			string s = aSectionName.Trim().ToLower();
			int pos = -1;
			if (secIdxs.ContainsKey(s))
				pos = secIdxs[s];

			if (pos == -1)
			{
				data.Add(string.Empty);
				data.Add("[" + aSectionName + "]");
				string[] coll = aContent.Split('\n');
				data.AddRange(coll);
			}
			else
			{
				//Borrar el contenido de la sección
				int i = pos + 1;
				// Deletes every line after the header, including blanks and comments, until the
				// next line containing `[`.
				while (i < data.Count)
				{
					if (data[i].IndexOf('[') > -1)
						break;

					data.RemoveAt(i);
				}

				//Agregar el contenido de la sección
				string[] coll = aContent.Split('\n');
				i = 0;
				for (; i < coll.Length; i++)
				{
					data.Insert(pos + 1 + i, coll[i]);
				}
			}

			// Full re-indexing refreshes both the shifted section positions and the values read
			// from the new lines.
			indexData(false);
		}

		/// <summary>
		/// Deciphers first, then treats any `(` as a function call.
		/// </summary>
		private string parseValue(string aVal)
		{
			if (sydanoCipher.isStrChipered(aVal))
			{
				aVal = sydanoCipher.decypherStr(aVal);
			}

			int idx = aVal.IndexOf('(');
			if (idx > -1)
			{
				string[] parts = aVal.Split('(');
				return executeFunction(parts[0], parts[1]);
			}

			return aVal;
		}

		private string executeFunction(string aFunc, string aParams)
		{
			// For `LoadFile(cfg.txt)` the split gives `LoadFile` and `cfg.txt)`; stripping `)`
			// leaves `cfg.txt`.
			string p = aParams.Replace(")", string.Empty);
			string func = aFunc.Trim().ToLower();

			if (func == "loadfile")
				return doFuncLoadFile(p);

			// Unknown functions rebuild the text, so `Foo(bar)` comes back as `Foo(bar)`.
			return aFunc + "(" + aParams;
		}

		private string doFuncLoadFile(string aFileName)
		{
			// A name without `:` is taken as relative and prefixed with the loaded file's
			// directory.
			if (aFileName.IndexOf(':') == -1)
				aFileName = loadedDirName + aFileName;

			if (!File.Exists(aFileName))
				throw new TbaxException("File not found executing Setting function LoadFile: \"" + aFileName + "\".");

			return sydanoIO.readContentFromFile(aFileName, this);
		}

		public string getSectionAsString(string aSectionName)
		{
			string s = aSectionName.Trim().ToLower();
			if (!secIdxs.ContainsKey(s))
				return string.Empty;

			int startIdx = sydanoConvert.toInt32(secIdxs[s], -1);
			if (startIdx == -1)
				return string.Empty;

			StringBuilder sb = new StringBuilder();
			for (int i = startIdx + 1; i < data.Count; i++)
			{
				string renglon = data[i];
				if (renglon.Length > 0 && !renglon.StartsWith(";") && renglon.IndexOf('[') == -1)
					sb.Append(renglon.Trim() + "\n");

				if (renglon.IndexOf('[') > -1)
					break;
			}
			return sb.ToString();
		}

		public void addVar(string aSectionName, string aVariableName, string aValue)
		{
			setString(aSectionName, aVariableName, aValue);
		}

		/// <summary>
		/// Expects `section,variable,value`; fewer than three comma parts throws
		/// `IndexOutOfRangeException`, and text after a third comma is dropped.
		/// </summary>
		public void setString(string aCompositeVarDef, bool aSaveFileNow = false)
		{
			string[] vals = aCompositeVarDef.Split(',');
			setString(vals[0].Trim(), vals[1].Trim(), vals[2].Trim(), aSaveFileNow);
		}


		public void setString(string aSectionName, string aVariableName,
							  string aValue, bool aSaveFileNow = false)
		{
			// ATENTOS: Mientras no se aplique alguna lógica para reemplazar "=" el valor
			//			no podrá incluir el carácter "=", y afuera de aquí habrá que bindarlo.

			string key = getKey(aSectionName, aVariableName);
			// `vars` receives the plain value while `data` may receive the ciphered one.
			vars[key] = aValue;
			string varVal = string.Empty;

			// The check runs on the joined key, so section `db` with variable `cfPass` gives
			// `db_cfpass` and is ciphered too.
			if (key.IndexOf(cCipherPrefix, StringComparison.InvariantCultureIgnoreCase) > -1)
			{
				try
				{
					varVal = aVariableName + "=" + sydanoCipher.cipherStr(aValue);
				}
				catch (Exception e)
				{
					if (e != null)
						throw e;
				}
			}
			else
			{
				varVal = aVariableName + "=" + aValue;
			}

			aVariableName = aVariableName.ToLower();

			string s = aSectionName.Trim().ToLower();
			int startIdx = -1;
			if (secIdxs.ContainsKey(s))
				startIdx = secIdxs[s];

			// A new section is appended after a blank line, and its index is stored directly
			// because `data.Add` returns it.
			if (startIdx == -1)
			{
				//Agregar la sección
				data.Add(string.Empty);
				startIdx = data.Add("[" + aSectionName.Trim() + "]");
				secIdxs[s] = startIdx;
			}

			bool actualizado = false;
			int i = startIdx + 1;
			for (; i < data.Count; i++)
			{
				// Only lines whose `=` is past position 0 are compared; the name match is
				// case-insensitive.
				if (data[i].IndexOf('=') > 0)
				{
					if (data[i].Split('=')[0].Trim().ToLower() != aVariableName)
						continue;

					data[i] = varVal;
					actualizado = true;
					break;
				}
				else if (data[i].IndexOf('[') > -1)
				{
					// On reaching the next header, it walks back over blank and comment lines.
					// With `x=1`, a blank line, then `[b]`, the new line lands after `x=1`. This
					// keeps those lines attached to the following section.
					i--;
					while (i > 0)
					{
						if (data[i].Length > 0 && !data[i].StartsWith(";"))
						{
							i++;
							break;
						}
						i--;
					}
					break;
				}
			}

			// If no line matched, `i` is the slot found above, or `data.Count` when the section is
			// last.
			if (!actualizado)
			{
				data.Insert(i, varVal);
				// Only sections are re-indexed, because `vars` was already updated above.
				indexData(true);
			}

			if (aSaveFileNow)
				saveFileNow(null);
		}

		/// <summary>
		/// Places a `;` comment on the line just above the section header, replacing an existing
		/// comment there.
		/// </summary>
		public void setSectionComment(string aSectName, string aCmmt)
		{
			aCmmt = aCmmt.Trim();
			string s = aSectName.Trim().ToLower();
			int pos = secIdxs.ContainsKey(s) ? secIdxs[s] : -1;

			if (pos > -1)
			{
				if (pos > 0 && data[pos - 1].StartsWith(";"))
				{
					data[pos - 1] = ";" + aCmmt;
				}
				else
				{
					data.Insert(pos, ";" + aCmmt);
					indexData(true);
				}
			}
			else
			{
				data.Add(";" + aCmmt);
				data.Add("[" + aSectName.Trim() + "]");
				indexData(true);
			}
		}

		/// <summary>
		/// Writes `data` as it stands. It defaults to the loaded file's path and creates missing
		/// directories.
		/// </summary>
		public void saveFileNow(string aFileName = null)
		{
			if (aFileName == null)
				aFileName = loadedFileName;

			sydanoOSFiles.assureDirExists(Path.GetDirectoryName(aFileName));

			// The lock covers only the write of the line list.
			lock (this)
				sydanoIO.saveToFile(aFileName, (IList)data);
		}

		public string getString(string aSectionName, string aVariableName, string aDefault = null)
		{
			if (aDefault == null)
				aDefault = string.Empty;

			string v = string.Empty;
			string key = getKey(aSectionName, aVariableName);
			if (vars.ContainsKey(key))
				v = sydanoConvert.toString(vars[key]);

			// An empty stored value counts as missing and is replaced by the default.
			if (v.Length > 0)
				return v;

			// Writing the default back makes it appear in `data`; it reaches disk only on a later
			// save.
			setString(aSectionName, aVariableName, aDefault);
			return aDefault;
		}

		public string s(string aCompositeVarDef)
		{
			string[] vals = aCompositeVarDef.Split(',');
			return s(vals[0].Trim(), vals[1].Trim(), vals[2].Trim());
		}
		public string s(string aSectionName, string aVariableName, string aDefault)
		{
			return getString(aSectionName, aVariableName, aDefault);
		}

		/// <summary>
		/// Expects `section,variable,default`; unlike `getString`, no bool getter writes a default
		/// back.
		/// </summary>
		public bool getBool(string aVarDef)
		{
			string[] vals = aVarDef.Split(',');
			return getBool(vals[0], vals[1], sydanoString.isTrue(vals[2]));
		}

		public bool getBool(string aSectionName, string aVariableName)
		{
			return getBool(aSectionName, aVariableName, false);
		}
		public bool getBool(string aSectionName, string aVariableName, bool aDefault)
		{
			string v = string.Empty;
			string key = getKey(aSectionName, aVariableName);
			if (vars.ContainsKey(key))
				v = sydanoConvert.toString(vars[key]);

			// A missing or blank value yields `aDefault`; anything else is judged by
			// `sydanoString.isTrue`.
			v = v.Trim().ToLower();
			if (v.Length == 0)
				return aDefault;

			return sydanoString.isTrue(v);
		}

		public int i(string aSectionName, string aVariableName, int aDefault)
		{
			return getInt(aSectionName, aVariableName, aDefault);
		}

		public int getInt(string aSectionName, string aVariableName, int aDefault)
		{
			string v = string.Empty;
			string key = getKey(aSectionName, aVariableName);
			if (vars.ContainsKey(key))
				v = sydanoConvert.toString(vars[key]);

			return sydanoConvert.toInt32(v, aDefault);
		}

		/// <summary>
		/// For (" Db ", "User") this gives `db_user`.
		/// </summary>
		static string getKey(string aSectionName, string aVariableName)
		{
			return aSectionName.Trim().ToLower() + "_" + aVariableName.Trim().ToLower();
		}
	}
}
