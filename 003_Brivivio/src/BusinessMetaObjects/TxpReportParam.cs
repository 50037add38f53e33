namespace Brivivio.BusinessMetaObjects
{
	using System;
	using System.Collections.Specialized;
	using System.Data;
	using System.Data.SqlClient;
	using System.Web;
	using System.Web.UI;
	using System.Web.Mail;
	using System.Globalization;
	using Brivivio.DAL;
	using Brivivio.Foundation;
	using ICSharpCode.SharpZipLib.Zip;
    using FlexCel.Core;
    using FlexCel.Report;

	//********************************************
	// аКЛЯЯ : TxpReportParam
	//********************************************
	public class TxpReportParam
	{
		public TxpReportBase Report;
		public string Name;
		public string Prompt;
		public string ControlType;
		public bool Visible;
		public int PosIdx;
		/// <summary>
		/// Reset at the start of every render, and handed by ref to the report's
		/// OnGetOptionsForParam so it can switch to its own value lists.
		/// </summary>
		private bool DoDefaultAction = true;
		private bool ShowParamToUser = true;
		private StringCollection ValuesToShow = new StringCollection();
		private StringCollection ValuesToUseAsMacros = new StringCollection();
		private string[] Options;
		public string Value;

		/// <summary>
		/// aOptions is a ':'-separated list whose meaning depends on the control type. Neither
		/// aType nor aOptions may be null.
		/// </summary>
		public TxpReportParam(TxpReportBase aReport
			, string aName
			, string aType
			, string aPrompt
			, string aOptions)
		{
			Report = aReport;
			Name = aName;
			Prompt = aPrompt;
			ControlType = aType.ToLower();
			// Because the options are split on ':', no option (a list query included) may itself
			// contain ':'.
			Options = aOptions.Split(':');
			Visible = false;
		}

		public void CreateHTMLOfControlToCapture(System.Text.StringBuilder aSB)
		{
			// Flags and lists are rebuilt each call so a previous render's callback results never
			// carry over.
			DoDefaultAction = true;
			ShowParamToUser = true;
			ValuesToShow = new StringCollection();
			ValuesToUseAsMacros = new StringCollection();
			Report.OnGetOptionsForParam(this, Name, ValuesToShow, ValuesToUseAsMacros, ref DoDefaultAction, ref ShowParamToUser);
			if (ShowParamToUser)
			{
				aSB.Append("<tr>\n");
				aSB.Append("  <td class='promptCell'>\n");
				aSB.Append("      " + Prompt + " \n");
				aSB.Append("  </td>\n");
				aSB.Append("  <td class='controlCell'>\n");
				CreateControl(aSB);
				aSB.Append("  </td>\n");
				aSB.Append("</tr>\n");
			}
		}

		private void CreateControl(System.Text.StringBuilder aSB)
		{
			int i, intMonth, intYear;
			switch (ControlType)
			{
				case "2":		//Month
					aSB.Append("<select id='" + Name + "'>\n");
					DateTime now = DateTime.Now;
					intMonth = now.Month;
					// Counts from 1 so option values match DateTime.Month and the current month
					// gets preselected.
					i = 1;
					foreach (string monthValue in DateTimeFormatInfo.InvariantInfo.MonthNames)
					{
						if (i == intMonth)
							aSB.Append("  <option value=" + i.ToString() + " selected>");
						else
							aSB.Append("  <option value=" + i.ToString() + ">");
						aSB.Append(monthValue);
						aSB.Append("</option>\n");
						i++;
					}
					aSB.Append("</select>\n");
					aSB.Append("<script>\n");
					aSB.Append("controls.push(document.getElementById('" + Name + "'));\n");
					aSB.Append("</script>\n");
					break;
				case "3":		//Year
					aSB.Append("<select id='" + Name + "'>\n");
					now = DateTime.Now;
					intYear = now.Year;
					int intYearPast = 0;
					int intYearFuture = 0;
					// Options are years back and years ahead. An option that is missing or not a
					// number stays 0, so with no options only the current year is offered. "2:1"
					// in year Y gives Y-2 through Y+1.
					try
					{
						intYearPast = Convert.ToInt32(Options[0]);
						intYearFuture = Convert.ToInt32(Options[1]);
					}
					catch {}

					for (i = intYear - intYearPast; i <= intYear + intYearFuture; i++)
					{
						if (i == intYear)
							aSB.Append("  <option selected value='" + i.ToString() + "'>");
						else
							aSB.Append("  <option value='" + i.ToString() + "'>");
						aSB.Append(i.ToString());
						aSB.Append("</option>\n");
					}
					aSB.Append("</select>\n");
					aSB.Append("<script>\n");
					aSB.Append("controls.push(document.getElementById('" + Name + "'));\n");
					aSB.Append("</script>\n");
					break;
				case "4":		//CheckList
					CreateCheckList(aSB);
					break;
				case "5":		//CheckBox
					// Needs at least two options; posting only shows checked versus unchecked, see
					// GetParamValue.
					aSB.Append("    <input id='" + Name + "' type='checkbox' value='" + Options[1] + "'>\n");
					aSB.Append("<script>\n");
					aSB.Append("  controls.push(document.getElementById('" + Name + "'));\n");
					aSB.Append("</script>\n");
					break;
				case "6":		//List of values
					CreateListOfValues(aSB);
					break;
			}
		}

		/// <summary>
		/// Options are query, value field(s), display field. The script pushing the select runs
		/// when this HTML is loaded, and the options are appended after it.
		/// </summary>
		private void CreateListOfValues(System.Text.StringBuilder aSB)
		{
			aSB.Append("<select id='" + Name + "'>\n");
			aSB.Append("<script>\n");
			aSB.Append("  var ctrl = getMultiOptionParamWithName('" + Name + "');\n");
			aSB.Append("  ctrl.controls.push(document.getElementById('" + Name + "'));\n");
			aSB.Append("</script>\n");

			if (DoDefaultAction)
			{
				string strSQL = Options[0];
				TxpDBConnection dbConnection = xpApp.DBConnPool.MainDBCx;
				DataSet ds = dbConnection.LoadDataSet(strSQL);
				string strFieldNameForValue = Options[1];
				string strFieldNameForDisplay = Options[2];

				foreach (DataRow dataRow in ds.Tables[0].Rows)
				{
					aSB.Append("<option value='"
						+ HtmlText(GetValueAttribute(dataRow, strFieldNameForValue))
						+ "'>"
						+ HtmlText(xpString.ToString(dataRow[strFieldNameForDisplay]))
						+ "</option>\n");
				}
			}
			else
			{
				// Both lists are read by the same index, one for the value and one for the label.
				if (ValuesToUseAsMacros.Count != ValuesToShow.Count)
					throw new Exception("Collections ValuesToUseAsMacros and ValuesToShow must have the same number of elements.");
				for (int intCounter = 0; intCounter < ValuesToShow.Count; intCounter++)
				{
					aSB.Append("<option value='"
						+ ValuesToUseAsMacros[intCounter]
						+ "'>"
						+ ValuesToShow[intCounter]
						+ "</option>\n");
				}
			}

			aSB.Append("</select>\n");

		}

		/// <summary>
		/// Several value columns can be named with ';' between them. Their values are joined with
		/// ';' in the same order, so GetValueFromMacro can pick one back out by index.
		/// </summary>
		private string GetValueAttribute(DataRow aRow, string aFieldName)
		{
			string[] fields = aFieldName.Split(';');
			string strValue = string.Empty;
			for(int j = 0; j < fields.Length; j++)
			{
				strValue += xpString.ToString(aRow[fields[j]]);
				if (j < fields.Length - 1)
					strValue += ";";
			}
			return strValue;
		}

		/// <summary>
		/// Attributes here are quoted with apostrophes, so apostrophes must be encoded as well as
		/// &lt;, &gt; and &amp;.
		/// </summary>
		private static string HtmlText(string aText)
		{
			return HttpUtility.HtmlEncode(aText).Replace("'", "&#39;");
		}

		private void CreateCheckList(System.Text.StringBuilder aSB)
		{
			if (DoDefaultAction)
			{
				string strSQL = Options[0];
				TxpDBConnection dbConnection = xpApp.DBConnPool.MainDBCx;
				DataSet ds = dbConnection.LoadDataSet(strSQL);
				string strFieldNameForValue = Options[1];
				string strFieldNameForDisplay = Options[2];
				aSB.Append("<table cellspacing=0 cellpadding=0>\n");

				int i = 0;
				foreach (DataRow dataRow in ds.Tables[0].Rows)
				{
					aSB.Append("<tr>\n");
					aSB.Append("  <td>\n");
					// Each box gets its own id, Name_index, so its label can point to it and the
					// script can register it.
					aSB.Append("    <input id='"
						+ Name
						+ "_" + i.ToString()
						+ "' type='checkbox' value='"
						+ HtmlText(GetValueAttribute(dataRow, strFieldNameForValue))
						+ "'>\n");
					aSB.Append("  </td>\n");
					aSB.Append("  <td>\n");
					aSB.Append("    <label for='"
						+ Name
						+ "_" + i.ToString()
						+ "'>"
						+ HtmlText(xpString.ToString(dataRow[strFieldNameForDisplay]))
						+ "</label>\n");
					aSB.Append("  </td>\n");
					aSB.Append("</tr>\n");
					aSB.Append("<script>\n");
					aSB.Append("  var ctrl = getMultiOptionParamWithName('" + Name + "');\n");
					aSB.Append("  ctrl.controls.push(document.getElementById('" + Name + "_" + i.ToString() + "'));\n");
					aSB.Append("</script>\n");
					i++;
				}
				aSB.Append("</table>\n");
			}
			else
			{
				if (ValuesToUseAsMacros.Count != ValuesToShow.Count)
					throw new Exception("Collections ValuesToUseAsMacros and ValuesToShow must have the same number of elements.");

				aSB.Append("<table cellspacing=0 cellpadding=0>\n");
				for (int intCounter = 0; intCounter < ValuesToShow.Count; intCounter++)
				{
					aSB.Append("<tr>\n");
					aSB.Append("  <td>\n");
					aSB.Append("    <input id='"
						+ Name
						+ "_" + intCounter.ToString()
						+ "' type='checkbox' value='"
						+ ValuesToUseAsMacros[intCounter]
						+ "'>\n");
					aSB.Append("  </td>\n");
					aSB.Append("  <td>\n");
					aSB.Append("    <label for='"
						+ Name
						+ "_" + intCounter.ToString()
						+ "'>"
						+ ValuesToShow[intCounter]
						+ "</label>\n");
					aSB.Append("  </td>\n");
					aSB.Append("</tr>\n");
					aSB.Append("<script>\n");
					aSB.Append("  var ctrl = getMultiOptionParamWithName('" + Name + "');\n");
					aSB.Append("  ctrl.controls.push(document.getElementById('" + Name + "_" + intCounter.ToString() + "'));\n");
					aSB.Append("</script>\n");
				}
				aSB.Append("</table>\n");
			}
		}

		public void GetParamValue(System.Web.UI.Page aPage)
		{
			
			switch (ControlType)
			{
				case "1":		//String
				case "2":		//Month
				case "3":		//Year
				case "6":		//List of values
				case "4":		//CheckList
					// Request[Name] looks in the query string, form, cookies and server variables,
					// and gives an empty string when Name is in none of them.
					Value = xpString.ToString(aPage.Request[Name]);
					break;
				case "5":		//CheckBox
					string strValue = xpString.ToString(aPage.Request[Name]);
					// A checked box posts a non-empty value, which maps to Options[0]. Unchecked
					// maps to Options[1].
					if (strValue.Length > 0)
						Value = Options[0];
					else
						Value = Options[1];
					break;
			}
		}

		/// <summary>
		/// Value must already be set, as by GetParamValue. A '^' in Value means a '^'-terminated
		/// list, so the last character is dropped before splitting. With "a;b^c;d^", index 1 and
		/// delimiter "'", the result is "'b', 'd'". Index -1 keeps each whole piece. An index
		/// beyond a piece's fields throws.
		/// </summary>
		public string GetValueFromMacro(int aMacroIdx, string aDelim)
		{
			string[] piecesOfValue;
			if (Value.IndexOf('^') > -1)
				piecesOfValue = Value.Remove(Value.Length-1,1).Split('^');
			else
			{
				piecesOfValue = new string[1];
				piecesOfValue[0] = Value;
			}
			
			string strValue = string.Empty;
			for (int intIdx = 0; intIdx < piecesOfValue.Length; intIdx++)
			{
				string strCurValue = piecesOfValue[intIdx];
				// Empty pieces add nothing.
				if (strCurValue.Length > 0)
				{
					if (aMacroIdx > -1)
					{
						string[] items = strCurValue.Split(';');
						strCurValue = items[aMacroIdx];
					}

					if (aDelim != null && aDelim.Length > 0)
						strCurValue = strCurValue.Replace(aDelim, aDelim + aDelim);
					strValue += aDelim + strCurValue + aDelim;
					if (intIdx < piecesOfValue.Length - 1)
						strValue += ", ";
				}
			}
			return strValue;
		}
		
	}
}
