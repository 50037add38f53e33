/*
 * Holds one culture's number, date and time formats and routes text lookups to an attached strings
 * manager. The constructor builds the formats from built-in defaults, then overrides them with the
 * shared "Formats" settings and then with a culture-specific section. It also registers the object
 * so that a settings file change reruns the same load. Display formats live in one dictionary and
 * server-side date and time formats in another. Every string method forwards to the manager passed
 * to setStrManager, so that call must come first, and hasAStrManager lets callers check whether it
 * has been made.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Globalization;
using Brivivio.resourceFinders;
using System.IO;

namespace Brivivio.foundation
{
	/// <summary>
	/// Represents a set of resources for a certain culture.
	/// </summary>
	public class TbaxResourceSet : IObjThatNeedToMonitorCfgFileChanges
	{
		public readonly CultureInfo theCultureInfo;
		public readonly string cultureName = string.Empty;
		public readonly string lang = string.Empty;
		public readonly string subCult = string.Empty;

		private TbaxStringsManager strManager;
		
		/// <summary>
		/// Display formats per smart type; after loadFormats it holds nine entries, the Date format
		/// copied also into DateTime.
		/// </summary>
		private readonly Dictionary<TiSmartType, string> formats = new Dictionary<TiSmartType, string>(8);
		/// <summary>
		/// Server-side formats; only Date, Time and DateTime are ever set here.
		/// </summary>
		private readonly Dictionary<TiSmartType, string> formatsSS = new Dictionary<TiSmartType, string>(8);

		public TbaxResourceSet(CultureInfo aCInfo, string aCultureName, string aLang, string aSubCult)
		{
			cultureName = aCultureName;
			lang		= aLang;
			subCult		= aSubCult;
			theCultureInfo = aCInfo;
			// Formats are loaded before registering, so they exist before any change notification
			// can reload them.
			loadFormats();
			sydanoAppCfg.registerObjThatMonitorCfgFiles(this);
		}

		/// <summary>
		/// Carga los formatos correspondientes al cultureName de acuerdo
		/// a la configuración que encuentre en la sección "Formats".
		/// </summary>
		private void loadFormats()
		{
			// ATENTOS -> Definiciones por Default

			formats[TiSmartType.Integer]		= "0,000,000,000,000,000";
			formats[TiSmartType.Int64]			= "0,000,000,000,000,000";
			formats[TiSmartType.Autoinc]		= "0,000,000,000,000,000";
			formats[TiSmartType.Float]			= "0,000,000,000,000,000.00";
			formats[TiSmartType.Currency]		= "$ 0,000,000,000,000,000.00";
			formats[TiSmartType.Percentage]		= "0,000,000,000,000,000.00 %";
			formats[TiSmartType.Date]			= "d/M/Y";
			formats[TiSmartType.Time]			= "H:i";

			formatsSS[TiSmartType.Date] = "dd/MMM/yyyy";
			formatsSS[TiSmartType.Time] = "HH:mm:ss";


			//=== Formatos compartidos por toda la aplicación ===

			formats[TiSmartType.Integer]		= sydanoAppCfg.s.s("Formats", "Integer", formats[TiSmartType.Integer]);
			formats[TiSmartType.Int64]			= sydanoAppCfg.s.s("Formats", "Int64", formats[TiSmartType.Int64]);
			formats[TiSmartType.Autoinc]		= sydanoAppCfg.s.s("Formats", "AutoInc", formats[TiSmartType.Autoinc]);
			formats[TiSmartType.Float]			= sydanoAppCfg.s.s("Formats", "Float", formats[TiSmartType.Float]);
			formats[TiSmartType.Currency]		= sydanoAppCfg.s.s("Formats", "Currency", formats[TiSmartType.Currency]);
			formats[TiSmartType.Percentage]		= sydanoAppCfg.s.s("Formats", "Percentage", formats[TiSmartType.Percentage]);
			formats[TiSmartType.Date]			= sydanoAppCfg.s.s("Formats", "Date", formats[TiSmartType.Date]);
			formats[TiSmartType.Time]			= sydanoAppCfg.s.s("Formats", "Time", formats[TiSmartType.Time]);
			
			formatsSS[TiSmartType.Date] = sydanoAppCfg.s.s("Formats", "DateServer", formatsSS[TiSmartType.Date]);
			formatsSS[TiSmartType.Time] = sydanoAppCfg.s.s("Formats", "TimeServer", formatsSS[TiSmartType.Time]);


			//=== Según Culture en uso se suman o sustituyen elementos/formatos ===

			formats[TiSmartType.Integer]		= sydanoAppCfg.s.s("Formats_" + cultureName, "Integer", formats[TiSmartType.Integer]);
			formats[TiSmartType.Int64]			= sydanoAppCfg.s.s("Formats_" + cultureName, "Int64", formats[TiSmartType.Int64]);
			formats[TiSmartType.Autoinc]		= sydanoAppCfg.s.s("Formats_" + cultureName, "AutoInc", formats[TiSmartType.Autoinc]);
			formats[TiSmartType.Float]			= sydanoAppCfg.s.s("Formats_" + cultureName, "Float", formats[TiSmartType.Float]);
			formats[TiSmartType.Currency]		= sydanoAppCfg.s.s("Formats_" + cultureName, "Currency", formats[TiSmartType.Currency]);
			formats[TiSmartType.Percentage]		= sydanoAppCfg.s.s("Formats_" + cultureName, "Percentage", formats[TiSmartType.Percentage]);
			formats[TiSmartType.Date]			= sydanoAppCfg.s.s("Formats_" + cultureName, "Date", formats[TiSmartType.Date]);
			formats[TiSmartType.Time]			= sydanoAppCfg.s.s("Formats_" + cultureName, "Time", formats[TiSmartType.Time]);
			
			formatsSS[TiSmartType.Date] = sydanoAppCfg.s.s("Formats_" + cultureName, "DateServer", formatsSS[TiSmartType.Date]);
			formatsSS[TiSmartType.Time] = sydanoAppCfg.s.s("Formats_" + cultureName, "TimeServer", formatsSS[TiSmartType.Time]);

			//Formats Derivados

			formats[TiSmartType.DateTime] = formats[TiSmartType.Date];
			formatsSS[TiSmartType.DateTime] = formatsSS[TiSmartType.Date];
		}

		public string getGlobalDateFormat()
		{
			// Returns the server-side Date format from formatsSS, not the display one.
			return formatsSS[TiSmartType.Date];
		}

		public string getFormatForSmartType(TiSmartType aSmartType)
		{
			// A type with no entry gives an empty string rather than throwing.
			if (formats.ContainsKey(aSmartType))
				return formats[aSmartType];
			else
				return string.Empty;
		}

		public string getCulturalSpecSetCodeInJS()
		{
			// Output is a complete script element: one setCulturalSpec call with the culture name,
			// then one setFormat call per entry in formats, DateTime included.
			StringBuilder sb = new StringBuilder("<script type=\"text/javascript\">\n");
			sb.AppendLine(string.Format("sydanoCulture.setCulturalSpec('{0}')", cultureName));

			foreach (KeyValuePair<TiSmartType, string> item in formats)
			{
				// Every key in formats must have an entry in sydanoDefaults.smartTypeNames4CS, or the
				// lookup throws.
				sb.AppendLine(string.Format("sydanoCulture.setFormat(sydanoConst.{0}, '{1}')", sydanoDefaults.smartTypeNames4CS[item.Key], formats[item.Key]));
			}
			sb.AppendLine("</script>");

			return sb.ToString();
		}

		public bool hasAStrManager()
		{
			return strManager != null;
		}

		public void setStrManager(TbaxStringsManager aStrManager)
		{
			strManager = aStrManager;
			// The manager is told which resource set owns it; a null argument throws on this call.
			strManager.setResSet(this);
		}

		public string getStringFast(string aIdCat,
									string aIdString,
									string aIdOpW,
									string aIdRole,
									string aIdClassOwner,
									int aCtxLevel,
									string aStrDefault)
		{
			//El acceso más rápido posible!
			return strManager.doFindStr(aIdCat, aIdString, aIdOpW, aIdRole, aIdClassOwner, aCtxLevel, aStrDefault);
		}

		public string getString(string aIdCat, string aIdString, string aStrDefa)
		{
			// Plain lookup with no operation, role or owner context and level -1.
			return strManager.doFindStr(aIdCat, aIdString, string.Empty, string.Empty, string.Empty, -1, aStrDefa);
		}

		public string getStringSystemConst(string aIdString,
										   string aIdRole,
										   int aCtxLevel,
										   string aDefault,
										   params object[] aData)
		{
			// Looks up in the constant-strings category with only role and level as context.
			string s = strManager.doFindStr(sydanoDefaults.strCategoryOfConstantStrings,
											  aIdString, string.Empty, aIdRole, string.Empty, aCtxLevel, aDefault);
			// string.Format runs only when arguments are given, so a text with braces and no
			// arguments comes back unchanged; with "Total: {0}" and 5 the result is "Total: 5".
			if (aData.Length == 0)
				return s;

			return string.Format(s, aData);
		}

		public string getClientSideStrings()
		{
			// Column 0 of each row is the category, column 1 the string id and column 2 the value;
			// no table or no rows gives "{}".
			DataSet ds = strManager.getCSStrings();
			if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
				return "{}";

			StringBuilder sb = new StringBuilder();
			string idCatPrev = string.Empty;
			string pref = string.Empty;
			string prefIdStr = string.Empty;

			sb.Append("{\n");
			foreach (DataRow item in ds.Tables[0].Rows)
			{
				// Rows must come grouped by category: each change in column 0 closes the open
				// block and starts a new key, with a comma before every block after the first.
				if (!(Object.Equals(idCatPrev, item[0])))
				{
					if(idCatPrev.Length>0)
						sb.Append("\n\t\t}");

					idCatPrev = sydanoString.toString(item[0]);
					sb.AppendFormat("\n\t{0}\"{1}\": {{", pref, idCatPrev);
					pref = ",";
					// Reset so the first string of each category gets no leading comma.
					prefIdStr = string.Empty;
				}

				string s = item[2].ToString();
				// A value stored as 'null' is written as the text null; double quotes in values
				// are backslash-escaped.
				if (	s == "\'null\'")
				{
					s = "null";
				}
				sb.AppendFormat("\n\t\t{0}\"{1}\": \"{2}\"", prefIdStr, item[1], s.Replace("\"","\\\""));
				prefIdStr = ",";
			}

			string r = sb.ToString();
			// r holds at least "{\n" here, so the last category block is closed. Trace: rows
			// (A,x,1),(A,y,2),(B,z,3) give {"A": {"x": "1","y": "2"},"B": {"z": "3"}} spread over
			// lines with tabs.
			if(r.Length>0)
				r+="\n\t\t}";
			r+="\n}";
			return r;
		}

		public void saveClientSideString(string aCat, string aIdStr, string aVal)
		{
			// The client value is converted by getHTMLCodeFromClientSide before the manager stores
			// it.
			aVal = sydanoString.getHTMLCodeFromClientSide(aVal);
			strManager.saveClientSideString(aCat, aIdStr, aVal);
		}

		public void saveServerSideString(string aCat, string aIdStr, 
										 object aIdOpW, object aIdRole,
										 string aIdClassOwner, int aLvl,
										 string aVal)
		{
			strManager.saveServerSideString(aCat, aIdStr, aIdOpW,
												aIdRole, aIdClassOwner, aLvl, aVal);
		}

		public void onSettingsChange(FileSystemEventArgs aE)
		{
			// Called on settings file changes; rebuilds all formats from the defaults and both
			// sections.
			loadFormats();
		}

		public void loadStrsInCache()
		{
			strManager.loadStrsInCache();
		}
	}
}
