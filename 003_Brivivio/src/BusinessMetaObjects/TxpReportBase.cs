using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using Brivivio.Foundation;
using Brivivio.DAL;
using Brivivio.Reports;

namespace Brivivio.BusinessMetaObjects
{
	/// <summary>
	/// Base class for all types of reports
	/// </summary>
	public class TxpReportBase
	{
		#region Vars
			public string ClassID;
			public int ClassIntID;
			public string NameUI;
			public string NameForCode;
			public string Prefix;
			public bool Visible;
			public string FixedURLToDownload;
			public TxpDBConnection DBCx;
			public TxpSQLBuilder SQLBuilder;
			public TxpUser TheUser;
			/// <summary>
			/// This is a list of params defined for the report
			/// </summary>
			public ArrayList Params;
			/// <summary>
			/// Hash index of previous list
			/// </summary>
			private Hashtable ParamsToSearch;
			/// <summary>
			/// This is the object used to parse Macros in SQL
			/// </summary>
			private TxpMacroParser MacroParser;
			/// <summary>
			/// This is the internal var that stores the filename
			/// </summary>
			public string _FileName;
			/// <summary>
			/// This is the url to download the file rendered
			/// </summary>
			public string URLToDownloadFile
			{
				get { return _URLToDownloadFile; }
			}
			/// <summary>
			/// URL to download
			/// </summary>
			protected string _URLToDownloadFile = "";
		#endregion
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="aUser"></param>
		public TxpReportBase(TxpUser aUser)
		{
			TheUser = aUser;
			Params = new ArrayList();
			ParamsToSearch = new Hashtable();
			// The parser is bound to this report, so macros resolve against its params.
			MacroParser = new TxpMacroParser(this);
			FixedURLToDownload = "";
		}
		/// <summary>
		/// Creates a param and register it in the list of params and index
		/// </summary>
		/// <param name="aName"></param>
		/// <param name="aType"></param>
		/// <param name="aPrompt">Prompt shown to user</param>
		/// <param name="aOptions">Type of control: 
		/// Constant To change UI | Begins with Value
		/// -----------------------------------------
		///	ctTEXTBOX	[TEXTBOX]
		///	ctLIST		[TEXTLIST]
		///	ctRANGE		[TEXTRANGE]
		///	ctOPTION	[OPTION]
		///	ctCHECK		[CHECK]
		///	ctCALENDAR	[CALENDAR]
		///	ctPAGE		[PAGE:PageDialog.aspx]
		/// </param>
		public void CreateParam(string aName, string aType, string aPrompt, string aOptions)
		{
			TxpReportParam lParam = new TxpReportParam(this, aName, aType, aPrompt, aOptions);
			Params.Add(lParam);
			// A repeated name replaces the entry in the index, but Params keeps both entries.
			ParamsToSearch[lParam.Name] = lParam;
			MacroParser.RegisterMacro(lParam.Name, new MethodToGetAStringToReplaceAMacro(ReplaceMacro));
			// Unregistered macros also reach ReplaceMacro, which returns "" for names with no
			// param.
			MacroParser.RegisterDefaultReplacementMethod(new MethodToGetAStringToReplaceAMacro(this.ReplaceMacro));
		}
		/// <summary>
		/// Set true or false visibility for a param
		/// </summary>
		/// <param name="aParamName">Param name</param>
		/// <param name="aVisibleSpec"></param>
		/// <param name="aPosIdx"></param>
		public virtual void SetParamVisibleAndPosIdx(string aParamName, bool aVisibleSpec, int aPosIdx)
		{
			(ParamsToSearch[aParamName] as TxpReportParam).Visible = aVisibleSpec;
			(ParamsToSearch[aParamName] as TxpReportParam).PosIdx = aPosIdx;
		}
		/// <summary>
		/// Hides all params in visual interface
		/// </summary>
		public virtual void HideAllParams()
		{
			foreach (TxpReportParam lParam in Params)
			{
				lParam.Visible = false;
			}
		}
		/// <summary>
		/// Virtual method fired on starting report
		/// </summary>
		public virtual void OnBeforeCreateReport()
		{
		}
		/// <summary>
		/// Virtual method fired on ending report
		/// </summary>
		public virtual void OnAfterCreateReport()
		{
		}
		/// <summary>
		/// This event occurs before getting a list of options for a specific param
		/// This event is invoked for:
		///		- "ctOPTION_REPORTPARAM" : use ValuesToShow and ValuesToUseAsMacros 
		/// </summary>
		/// <param name="aParam"></param>
		/// <param name="aParamName"></param>
		/// <param name="ValuesToShow">Values that must to be shown to user</param>
		/// <param name="ValuesToUseAsMacros">Values that must to be used to replace in SQL</param>
		/// <param name="aDoDefaultAction"></param>
		/// <param name="aShowParamToUser"></param>
		public virtual void OnGetOptionsForParam(TxpReportParam aParam, string aParamName, StringCollection ValuesToShow, StringCollection ValuesToUseAsMacros, ref bool aDoDefaultAction, ref bool aShowParamToUser)
		{
		}
		/// <summary>
		/// Virtual method to allow extends the meaning of a macro. 
		/// Typically this method is used to change the value of a Macro being replaced. 
		/// Usually use the aMacroName to find the ListBox component
		/// </summary>
		/// <param name="aParam"></param>
		/// <param name="aMacroName">Name of Macro</param>
		/// <param name="aMacroIdx">Is the index of the macro in a collection of macros in the Query. Initial value is 1.</param>
		/// <param name="aDelim"></param>
		public virtual void OnGetMacroValue(TxpReportParam aParam, string aMacroName, int aMacroIdx, string aDelim)
		{
		}
		/// <summary>
		/// Put the value of param in a thing
		/// </summary>
		/// <param name="aPage"></param>
		public void GetParamsValues(Page aPage)
		{
			foreach (TxpReportParam lParam in Params)
			{
				lParam.GetParamValue(aPage);
			}
		}
		/// <summary>
		/// Replace all macros in SQL
		/// </summary>
		/// <param name="aSQL"></param>
		public void ReplaceMacrosInSQL(ref string aSQL) 
		{ 
			MacroParser.ReplaceMacros(ref aSQL);
		}
		/// <summary>
		/// Replace an Macro with a String obtained from a List
		/// </summary>
		/// <param name="aSender"></param>
		/// <param name="aMacro"></param>
		/// <returns></returns>
		public string ReplaceMacro(object aSender, string aMacro)
		{
			string lMacro = aMacro;
			string lDelim = "";
			int lMacroIdx = -1;
			// A quote anywhere marks the macro as quoted. The quotes are stripped before lookup,
			// and "'" is passed on as the delimiter.
			if (lMacro.IndexOf('\'') > -1)
			{
				lDelim = "'";
			}
			lMacro = lMacro.Replace("'", "");
			if (lMacro.IndexOf('[') > -1)
			{
				try
				{
					// A bracketed index that is not a number falls back to -1, the same as having
					// no index.
					lMacroIdx = Convert.ToInt32(xpString.GetToken(ref lMacro, "[", "]"));
				}
				catch (Exception)
				{
					lMacroIdx = -1;
				}
			}
			TxpReportParam lParam = ParamsToSearch[lMacro] as TxpReportParam;
			if (lParam != null)
			{
				// The hook runs before the value is read, so an override can adjust the param
				// first.
				OnGetMacroValue(lParam, lMacro, lMacroIdx, lDelim);
				return lParam.GetValueFromMacro(lMacroIdx, lDelim);
			}
			return "";
		}
		/// <summary>
		/// Write a file and Download it
		/// </summary>
		/// <param name="aPage"></param>
		/// <returns></returns>
		public bool CreateReport(Page aPage)
		{
			// Param values are read before OnBeforeCreateReport, so the hook sees what the user
			// entered.
			GetParamsValues(aPage);
			bool lResult = true;
			//
			// On the itinit
			//
			OnBeforeCreateReport();
			//
			// Only execute this when URLToDownload is not fixed. 
			//
			if (FixedURLToDownload.Length == 0)
			{
				lResult = BuildReport();
			}
			else
			{
				_URLToDownloadFile = FixedURLToDownload;
			}
			//
			// On finalize
			//
			OnAfterCreateReport();
			return lResult;
		}
		/// <summary>
		/// Virtual method to be implemented in your extended code.
		/// Typically, when is returned the execution of CreateReport, the value in URLToDownloadFile is used in a response to download a file.
		/// This virtual method is invoked only when the  FixedURLToDownload is empty 
		/// </summary>
		/// <returns></returns>
		virtual protected bool BuildReport()
		{
			return true;
		}
		/// <summary>
		/// Gets the formatted response with to download the file created by this object
		/// </summary>
		/// <returns></returns>
		public string GetResponseToDownloadFile()
		{
			// The link is empty unless BuildReport or a fixed URL set _URLToDownloadFile.
			return "<a href='" + _URLToDownloadFile + "'>" + TheUser.GetResString("ClickHereToDownloadFile") + "</a>";
		}
		/// <summary>
		/// Gets an error messaje to be shown to user
		/// </summary>
		public string GetErrorMessage()
		{
			return TheUser.GetResString("ShowInternalSystemErrorMsg", 311);
		}
		/// <summary>
		/// This returns a the render content as a Stream
		/// </summary>
		public virtual void GetFileAsStream(HttpResponse aResponse)
		{
			//Do nothing
		}
	}
}
