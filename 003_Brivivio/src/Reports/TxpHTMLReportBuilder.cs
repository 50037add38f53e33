/*
 * Builds an HTML report in a per-user web folder by filling HTML template files with macro values
 * and data. CreateReport reads the Base, Ini, optional End and optional Details templates, whose
 * names start with a common prefix. Ini and End text is scanned for declared dataset blocks, which
 * go into a table shared with the macro parser. The Ini text, the details, the End text and
 * finally the Base text then go through the parser, which calls back into
 * GetAStringToReplaceAMacro. Base is written out with the template's style, script and image
 * files. Separate private helpers render grouped summary tables with totals into the same details
 * buffer.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using System.IO;
using System.Security;

using Brivivio.BusinessMetaObjects;
using Brivivio.Foundation;
using Brivivio.DAL;

namespace Brivivio.Reports
{
	/// <summary>
	/// Each instance builds one report, and CreateReport must run before ReportContent, SaveAsXLS
	/// or CommandResponseToViewReport, because those read the paths that CreateReport sets.
	/// </summary>
	public class TxpHTMLReportBuilder
	{
        #region Public Properties
    
        private string _TemplateDir;
        public string TemplateDir
        {
            get { return _TemplateDir; }
            set { _TemplateDir = value; }
        }

        private string _MasterPKValue;
        public string MasterPKValue
        {
            get { return _MasterPKValue; }
            set { _MasterPKValue = value; }
        }

        private TxpClass _TheClass;
        public TxpClass TheClass
        {
            get { return _TheClass; }
            set { _TheClass = value; }
        }

        private string[] _DetailsNames;
        public string[] DetailsNames
        {
            get { return _DetailsNames; }
            set { _DetailsNames = value; }
        }        

        #endregion


	
        #region Private or Protected Members
        /// <summary>
        /// Template texts held between loading and writing; TextBase becomes the written page once
        /// its macros pull in the other three.
        /// </summary>
        protected string TextBase = string.Empty;
        protected string TextIni = string.Empty;
        protected StringBuilder TextDetails = new StringBuilder();
        protected string TextEnd = string.Empty;

        private TxpReportBase RepDef;
        protected DataSet TheDataSet;
        /// <summary>
        /// Declared datasets keyed by lower-cased name; LoadTemplateText fills it and the macro
        /// parser reads the same instance.
        /// </summary>
        protected Hashtable DeclaredDataSets = new Hashtable();

        public string ReportPathOut = string.Empty;
        public string ReportPathToBeViewed = string.Empty;
        public string ReportPathToLoadContent = string.Empty;
        public string ReportXLSPathToBeDownloaded = string.Empty;
        public string ReportXLSFileName = string.Empty;
        public string ReportPathCommonDesign = string.Empty;
        public string FileName = string.Empty;
        
        /// <summary>
        /// Path prefix of the template files, e.g. "&lt;templates&gt;\report", to which "Base.htm",
        /// "Ini.htm", "End.htm" and "Details.htm" are appended.
        /// </summary>
        private string _fnBase;
        private string _VirtualPath;

        private TxpDBConnection DBCx;

        public TxpUser TheUser;
        protected TxpMacroParser MacroParser;
        protected string ReportTitle;
        private MethodToGetAStringToReplaceAMacro _CustomReplaceMethod;

        /// <summary>
        /// State of the grouped summary output: dimension, data and Medib field names read from the
        /// template, and the dimension values of the group being drawn.
        /// </summary>
        private StringCollection SumRepDims = null;
        private StringCollection SumRepData = null;
        private StringCollection SumRepMedib = null;
        private StringCollection SumRepDimsActualValues = null;
        private int SumRepNumOfFields = 0;

        #endregion
    

        #region Constructors
        /// <summary>
        /// Class-bound report: the user, connection and master key value all come from the given
        /// class, and the template folder lies under PathExtras.
        /// </summary>
        public TxpHTMLReportBuilder(string aReportTitle, string aTemplateDir, TxpClass aClass, params string[] aDetailsNames)
        {
            ReportTitle = aReportTitle;
            TheUser = aClass.TheUser;
            // The template folder gets a trailing separator, as PathReportsFiles has, so file and
            // folder names are joined to it directly.
            _TemplateDir = xpApp.PathExtras + aTemplateDir + @"\";
            _fnBase = _TemplateDir + "report";
            _VirtualPath = xpApp.PathExtrasVirtual + aTemplateDir + "/";
            _TheClass = aClass;
            _MasterPKValue = aClass.PK.GetPKValueSepBy();
            _DetailsNames = aDetailsNames;
            DBCx = aClass.DBCx;
            MacroParser = new TxpMacroParser(this);
        }

        /// <summary>
        /// Report with no bound class or report definition; macros then come only from this builder
        /// and any registered custom method.
        /// </summary>
        public TxpHTMLReportBuilder(string aReportTitle
            , string aTemplateDir
            , TxpUser aUser
            , TxpDBConnection aDBCx
            )
        {
            ReportTitle = aReportTitle;
            TheUser = aUser;
            DBCx = aDBCx;
            _TemplateDir = xpApp.PathExtras + aTemplateDir + @"\";
            _fnBase = _TemplateDir + "report";
            _VirtualPath = xpApp.PathExtrasVirtual + aTemplateDir + "/";
            MacroParser = new TxpMacroParser(this);
        }


        /// <summary>
        /// Report driven by a definition: templates live in PathReportsFiles, and CreateReport
        /// first runs the definition's SQL file into TheDataSet.
        /// </summary>
        public TxpHTMLReportBuilder(TxpUser aUser, TxpReportBase aRepDef)
        {
            RepDef = aRepDef;
            TheUser = aUser;
            _TemplateDir = xpApp.PathReportsFiles;
            _fnBase = _TemplateDir + RepDef.Prefix;
            DBCx = RepDef.DBCx;
            MacroParser = new TxpMacroParser(this);
            ReportTitle = RepDef.NameUI;
        }
        
        #endregion

		
        /// <summary>
        /// The method set here only answers macros that GetAStringToReplaceAMacro does not handle
        /// itself.
        /// </summary>
        public void RegisterMacroReplacementMethod(MethodToGetAStringToReplaceAMacro aDefaultMethodToReplaceAMacro)
        {
            _CustomReplaceMethod = aDefaultMethodToReplaceAMacro;
        }

        #region CreateReport
        /// <summary>
        /// Returns false, after logging, when the SQL step fails or the Base or Ini template is
        /// missing; the outer finally ends the log block and commits the log transaction on every
        /// exit, including these early returns.
        /// </summary>
        public virtual bool CreateReport()
        {
            TheUser.AppLogger.BeginTran();
            TheUser.AppLogger.LogCodeBlockStart("Begin: ReportBuilderBase.CreateReport");

            try
            {
              string fn;

              if (TheClass != null)
              {
                  TheClass.LoadTextValues();
              }

              if (RepDef != null)
              {
                  if (!PreparaDatosPorRepDef())
                      return false;
              }
              TheUser.AppLogger.DebugMarker = "1";
              ReportPathCommonDesign = _TemplateDir + "CommonDesignFiles";
              // The report title, made into a valid file name, names both the output folder and
              // the files in it, e.g. a title "Sales" yields "<temp>\Sales\Sales.htm" and the URL
              // "<temp virtual>/Sales/Sales.htm".
              FileName = ReportTitle;
              xpString.GetStrAsValidFileName(ref FileName);
              ReportPathOut = TheUser.PathTempForWebAccess + FileName + @"\";
              ReportPathToLoadContent = ReportPathOut + FileName + ".htm";
              ReportPathToBeViewed = TheUser.PathTempForWebAccessVirtual + FileName + "/" + FileName + ".htm";
              ReportXLSFileName = ReportPathOut + FileName + ".xls";
              ReportXLSPathToBeDownloaded = TheUser.PathTempForWebAccessVirtual + FileName + "/" + FileName + ".xls";
              
              fn = _fnBase + "Base.htm";
              if (!File.Exists(fn))
              {
                TheUser.AppLogger.LogError("Can't find file: " + fn);
                return false;
              }
              // Base is read as plain text, so any dataset block in it is not extracted the way
              // Ini and End blocks are.
              TextBase = xpString.ReadStringFromFile(fn);
              TheUser.AppLogger.DebugMarker = "2";
              fn = _fnBase + "Ini.htm";
              if (!File.Exists(fn))
              {
                TheUser.AppLogger.LogError("Can't find file: " + fn);
                return false;
              }
              TextIni = LoadTemplateText(fn);
              TheUser.AppLogger.DebugMarker = "3";
              // End is optional; without it TextEnd stays empty and the LastFormat macro yields
              // only a line break.
              fn = _fnBase + "End.htm";
              if (File.Exists(fn))
              {
                TheUser.AppLogger.LogInfo("File found: " + fn);
                TextEnd = LoadTemplateText(fn); 
              }
              TheUser.AppLogger.DebugMarker = "4";

            //Procesado de macros
              MacroParser.SetAClass(TheClass);
              MacroParser.SetAUser(TheUser);
              MacroParser.SetDeclaredDataSets(DeclaredDataSets);
              MacroParser.RegisterDefaultReplacementMethod(new MethodToGetAStringToReplaceAMacro(GetAStringToReplaceAMacro));
              TheUser.AppLogger.DebugMarker = "ReplaceMacrosTextIni";
              // Order matters: Ini, details and End are replaced before Base, so that Base's
              // BeginningFormat, DetailFormat and LastFormat macros insert text whose own macros
              // are already replaced.
              MacroParser.ReplaceMacros(ref TextIni);
              TheUser.AppLogger.DebugMarker = "ProcessDetails";
              ProcessDetails();
              TheUser.AppLogger.DebugMarker = "ReplaceMacrosTextEnd";
              MacroParser.ReplaceMacros(ref TextEnd);
              TheUser.AppLogger.DebugMarker = "ReplaceMacrosTextBase";
              MacroParser.ReplaceMacros(ref TextBase);
              
              // File writes and copies run under the impersonated login, and Undo in the finally
              // restores the caller's identity even if a copy throws.
              TheUser.FullPermissionLogin.ImpersonateNow();
              try
              {
                //No olvidar copiar los archivos de plantillas comunes
                  if (!Directory.Exists(ReportPathOut))
                      Directory.CreateDirectory(ReportPathOut);
                  
                  // Only the replaced Base text is written; the other templates reach the page
                  // solely through Base's macros.
                  xpString.WriteStringToUTF8File(TextBase,ReportPathToLoadContent);
                  Brivivio.foundation.sydanoOSFiles.copyDir(_TemplateDir + "CommonHTMLFiles"
                      , ReportPathOut + @"\CommonHTMLFiles",true);
                  
                  Brivivio.foundation.sydanoOSFiles.copyFiles(_TemplateDir,"*.css",ReportPathOut,true);
                  Brivivio.foundation.sydanoOSFiles.copyFiles(_TemplateDir,"*.js",ReportPathOut,true);
                  Brivivio.foundation.sydanoOSFiles.copyFiles(_TemplateDir,"*.jpg",ReportPathOut,true);
                  Brivivio.foundation.sydanoOSFiles.copyFiles(_TemplateDir,"*.gif",ReportPathOut,true);
                  Brivivio.foundation.sydanoOSFiles.copyFiles(_TemplateDir,"*.png",ReportPathOut,true);
                  if (TheClass != null)
                        Brivivio.foundation.sydanoOSFiles.copyDir(xpApp.PathExtras + "reportsFiles"
                                , xpApp.PathTemporalForWebAccess + "reportsFiles\\", 
                                false);
              }
              finally
              {
                TheUser.FullPermissionLogin.Undo();
              }
              return true;
            }
            finally
            {
                TheUser.AppLogger.LogCodeBlockEnd("End: ReportBuilderBase.CreateReport");
                TheUser.AppLogger.CommitTran();
                TheUser.AppLogger.DebugMarker = string.Empty;
            }
        }

        /// <summary>
        /// Reads the written file again on each access; it needs the path set by CreateReport.
        /// </summary>
        public string ReportContent
        {
            get
            {
                return xpString.ReadStringFromFile(ReportPathToLoadContent);
            }
        }
        
        /// <summary>
        /// Copies the HTML file under the .xls name, overwriting an earlier copy; the content stays
        /// HTML.
        /// </summary>
        public void SaveAsXLS()
        {
            TheUser.FullPermissionLogin.ImpersonateNow();
            try
            {
                File.Copy(ReportPathToLoadContent, ReportXLSFileName,true);
            }
            finally
            {
                TheUser.FullPermissionLogin.Undo();
            }
        }
        #endregion

        /// <summary>
        /// Looks for "&lt;Prefix&gt;.sql.config" in the template folder, applies the definition's
        /// SQL macros and loads the result into TheDataSet. A missing file or any exception is
        /// logged, with the SQL text in the exception case, and gives false, which stops
        /// CreateReport.
        /// </summary>
        private bool PreparaDatosPorRepDef()
        {
            string sql = string.Empty;
            try
            {
                string fname = _TemplateDir + RepDef.Prefix + ".sql.config";
                if(!System.IO.File.Exists(fname))
                {
                    TheUser.LogInfo("SQL File NOT found: " + fname);
                    return false;
                }

                sql = xpString.ReadStringFromFile(fname);

                if(RepDef != null)
                {
                    RepDef.ReplaceMacrosInSQL(ref sql);
                }
                TheUser.SetLogDebugMarker("SQLErr");
                TheDataSet = RepDef.DBCx.LoadDataSet(sql);
				TheUser.SetLogDebugMarker(string.Empty);
                return true;
            }
            catch(Exception e)
            {
                TheUser.LogError("Error al ejecutar SQL: " + e.Message + "\n\n" + sql );
                return false;
            }
        }

        /// <summary>
        /// When the line at aIdx is "%%datasets%%" (any case), each "DataSet" line up to
        /// "%%enddatasets%%" starts a declared dataset that registers itself in aDataSetInv and
        /// moves aIdx to its own EndDataSet line. It returns true with aIdx left on the closing
        /// line, so the caller's loop steps past it and no line of the block reaches the output.
        /// </summary>
        private bool ExtractDataSets(StringCollection aLines, Hashtable aDataSetInv, ref int aIdx)
        {
            if (string.Compare(aLines[aIdx], "%%datasets%%", true) == 0)
                {
                    aIdx = aIdx + 1;
                    while (string.Compare(aLines[aIdx], "%%enddatasets%%", true) != 0)
                    {

                        if (aLines[aIdx].StartsWith("DataSet"))
                        {
                            new TxpDeclaredDataSet(aDataSetInv, MacroParser, DBCx, aLines, ref aIdx);
                        }
                        aIdx = aIdx + 1;
                    }
                    return true;
                }
            else
                return false;
        }


        #region LoadTemplateText
        /// <summary>
        /// Joins the file's lines into one string, leaving out every dataset declaration block that
        /// ExtractDataSets consumes; i is passed by reference so the loop resumes after each block.
        /// </summary>
        private string LoadTemplateText(string aFileName)
        {
            StringBuilder Output = new StringBuilder();
            StringCollection sc =  new StringCollection();
            xpCollectionManager.LoadFromFile(sc, aFileName);
            for (int i = 0; i < sc.Count; i++)
            {
             if (!ExtractDataSets(sc, DeclaredDataSets, ref i))
             {
                    Output.Append(sc[i]);
             }
            }
            return Output.ToString();
        }
        #endregion

        #region ProcessDetails
        /// <summary>
        /// Details.htm is run through the lines processor, which expands ForEach blocks and macros
        /// and appends to TextDetails, the text later returned for DetailFormat.
        /// </summary>
        private void ProcessDetails()
        {
          string fname = _fnBase + "Details.htm";
          if (!File.Exists(fname))
          {
            //The report can have no details at all!
            return;
          }
          StringCollection sc =  new StringCollection();
          xpCollectionManager.LoadFromFile(sc, fname);
          TxpHTMLReportLinesProcessor hrp = new TxpHTMLReportLinesProcessor(sc, TextDetails, MacroParser);
          hrp.ProcessLines();
        }

        /// <summary>
        /// Reads the lines after aIdx as "%%Kind:Name%%" pairs, e.g. "%%Dim:Region%%" splits on ':'
        /// into "%%Dim" and "Region%%", and "Region" is added to the dimension list. The three
        /// lists are recreated on each call, so field names from an earlier call do not carry over.
        /// </summary>
        private void PrepareSummaryReport(StringCollection aLines, int aIdx)
        {
          SumRepDims = new StringCollection();
          SumRepData = new StringCollection();
          SumRepMedib = new StringCollection();
          SumRepDimsActualValues = new StringCollection();

            string[] chunks;
          for (int i = aIdx + 1;i < aLines.Count; i++)
          {
            chunks = aLines[i].Split(':');
            if (chunks[0].IndexOf("%%Dim") >-1)
            {
              SumRepDims.Add(chunks[1].Replace("%%","").Trim());
            }
            else if(chunks[0].IndexOf("%%Data") >-1)
            {
              SumRepData.Add(chunks[1].Replace("%%","").Trim());
            }
            else if(chunks[0].IndexOf("%%Medib") >-1)
            {
              SumRepMedib.Add(chunks[1].Replace("%%","").Trim());
            }
          }
          // The field count sums all three lists, e.g. 2 dims, 3 data and 1 Medib give 6.
          SumRepNumOfFields = SumRepDims.Count + SumRepData.Count + SumRepMedib.Count;
          GetDetailsFromDataSet();
        }

        private void GetDetailsFromDataSet()
        {
          TextDetails.Append("<table border=0 cellpadding=0 cellspacing=0 width=100%>\n");

          TraeDatos();
          
          TextDetails.Append("</table>\n");
        }

        /// <summary>
        /// A table that has the first dimension column, or any table when there are no dimensions,
        /// is drawn as data. Any other table is a totals table whose level counts consecutive
        /// totals tables. For example, with tables data, total, total: the first total has cont 2
        /// and indTable 0, so the distance 2 sets level 0, and the next has distance 1, so the
        /// level rises to 1.
        /// </summary>
        private void TraeDatos()
        {
          int level = -1;
          int cont = 0;
          int indTable = 0;
          foreach (DataTable tbl in TheDataSet.Tables)
          {
            cont++;
            //Crear la tabla de grupos
            if (SumRepDims.Count == 0 || tbl.Columns[SumRepDims[0]] != null)
            {
                DrawDataTable(tbl);
            }
            else
            {
              int a = Math.Abs(indTable - cont);

              if (a > 1)
              {
                level = 0;
              }
              else
              {
                level ++;
              }
              DrawTotal(tbl, level);
              indTable = cont;
            }            
          }
        }
        StringBuilder ActualGroupHeaderTable = null;
        /// <summary>
        /// Builds the header row once from the dimension and data names, and records the first
        /// row's dimension values, with "----" for nulls. The table needs at least one row, since
        /// Rows[0] is read.
        /// </summary>
        private void WriteGroupHeaderTable(DataTable aTbl)
        {
            ActualGroupHeaderTable = new StringBuilder();
            ActualGroupHeaderTable.Append("<tr>\n");
                        
            for (int i = 0; i < SumRepDims.Count; i++)
            {
                string val = xpString.ToString(aTbl.Rows[0][i],"----");
                ActualGroupHeaderTable.Append("  <td class='Dim" + SumRepDims[i] + "' style='text-align:center;'>\n");
                ActualGroupHeaderTable.Append("      <b>" + SumRepDims[i] + "</b>\n");
                ActualGroupHeaderTable.Append("  </td>\n");
                SumRepDimsActualValues.Add(val);
                }
            for (int i = 0; i < SumRepData.Count; i++)
            {
                ActualGroupHeaderTable.Append("  <td class='InfoData' align=center>\n");
                ActualGroupHeaderTable.Append("      <b>" + SumRepData[i] + "</b>\n");
                ActualGroupHeaderTable.Append("  </td>\n");
            }
            
            ActualGroupHeaderTable.Append("</tr>\n");
        }
        /// <summary>
        /// The header is built from the first table drawn and reused for later tables; the current
        /// dimension values are then cleared and refilled from the first row, so DrawTotal can name
        /// the group just drawn.
        /// </summary>
        private void DrawDataTable(DataTable aTbl)
        {
            //Draw Separator
            TextDetails.Append("<tr>\n");
            TextDetails.Append("    <td class='GroupSeparator' colspan=" + aTbl.Columns.Count.ToString() + ">\n");
            TextDetails.Append("    <hr>\n");
            TextDetails.Append("	</td>\n");
            TextDetails.Append("</tr>\n");

            if (ActualGroupHeaderTable == null)
                WriteGroupHeaderTable(aTbl);

            SumRepDimsActualValues.Clear();
            
            TextDetails.Append(ActualGroupHeaderTable.ToString());


            foreach (DataRow row in aTbl.Rows)
            {
                if (SumRepDimsActualValues.Count == 0)
                    for (int i = 0; i < SumRepDims.Count; i++)
                        SumRepDimsActualValues.Add(xpString.ToString(row[i],"----"));
                TextDetails.Append("    <tr>\n");
                GetStringOfRow(row);
                TextDetails.Append("    </tr>\n");
            }
        }

        /// <summary>
        /// One cell per column. Float and decimal values use the "N" number format and are
        /// right-aligned, and DateTime values use "dd/MMM/yyyy". Any other type, such as int or
        /// double, is escaped as XML text and left-aligned. Null values show "----", centred.
        /// </summary>
        private void GetStringOfRow(DataRow aRow)
        {
            for (int i = 0; i < aRow.ItemArray.Length; i++)
            {
                string value;
                string align;

                if (aRow[i] != DBNull.Value)
                {
                    Type tp = aRow.Table.Columns[i].DataType;
                    if (tp == typeof(float) || tp == typeof(decimal))
                    {
                        value = Convert.ToDouble(aRow[i]).ToString("N");
                        align = "right";

                    }
                    else if (tp == typeof(DateTime))
                    {
                        value = Convert.ToDateTime(aRow[i]).ToString("dd/MMM/yyyy");
                        align = "left";
                    }
                    else
                    {
                        value = SecurityElement.Escape(xpString.ToString(aRow[i]));
                        align = "left";
                    }
                }
                else
                {
                    value = "----";
                    align = "center";
                }

                TextDetails.Append("  <td class='InfoData' align='" + align + "'>\n");
                TextDetails.Append("      " + value + "\n");
                TextDetails.Append("  </td>\n");

            }
        }

        /// <summary>
        /// Level 0 totals the last dimension, and each higher level moves one dimension to the
        /// left. With 3 dimensions, level 0 gives lIdx 2 and a label spanning 3 columns, and level
        /// 1 gives lIdx 1 with span 2.
        /// </summary>
        private void DrawTotal(DataTable aTbl, int aLevel)
        {
                //Draw Totals
                TextDetails.Append("<tr>\n");

                int lIdx = SumRepDims.Count - aLevel - 1;

                TextDetails.Append
                    ("  <td class='Dim" + SumRepDims[lIdx] + "'"
                    + "      colspan='"+ (lIdx+1).ToString() +"' align=right>\n");
                TextDetails.Append
                    ("<b>Total of " 
                    + SumRepDims[lIdx] 
                    + " "
                    + SecurityElement.Escape(SumRepDimsActualValues[lIdx]) + ": "
                    );
                TextDetails.Append("</td>\n");


                // Empty cells pad the row up to the data columns, from lIdx up to the dimension
                // count plus the position of the first Medib name among the data names, less one.
                // For example, 3 dims, tope 2 and lIdx 2 give 2 empty cells.
                int tope = SumRepData.IndexOf(SumRepMedib[0]);
                for (int i = lIdx; i < SumRepDims.Count + tope - 1 ; i++)
                {
                    TextDetails.Append("<td>\n");
                    TextDetails.Append("&nbsp;\n");
                    TextDetails.Append("</td>\n");
                }

                // Totals come only from the first row of the totals table, with every column read
                // as a number and "-----" for nulls.
                DataRow tvalues = aTbl.Rows[0];
                string valor;
                for (int i = 0; i < aTbl.Columns.Count; i++)
                {//for each column
                    if (tvalues[i] == DBNull.Value)            
                        valor = "-----";
                    else
                        valor = Convert.ToDouble(tvalues[i]).ToString("N");
                    TextDetails.Append("  <td class='Dim" + SumRepDims[lIdx] + "' align=right>\n");
                    TextDetails.Append("    " + valor + "\n");                            
                    TextDetails.Append("  </td>\n");                            
                }
                TextDetails.Append("</tr>\n");
        }

        #endregion//ProcessDetails
        //Funcion que define con que remplazar los macros del HTML
        protected virtual string GetAStringToReplaceAMacro(object aSender, string aMacro)
        {
            // Macros are matched by exact, case-sensitive name; unknown names go to the registered
            // custom method, or else produce a visible "not found" marker in the page.
            switch (aMacro)
            {
                case "ReportTitle":
                    return ReportTitle;
                case "BeginningFormat":
                    return TextIni;
                case "DetailFormat":
                    return "\n<br>\n" + TextDetails.ToString();
                case "LastFormat":
                    return "\n<br>\n" + TextEnd;
				case "reportScreen.css":
                    return _VirtualPath + "reportScreen.css";
				case "reportPrint.css":
                    return _VirtualPath + "reportPrint.css";
                case "VirtualPathToXLSFile":
                    return ReportXLSPathToBeDownloaded;
                case "InsertReportCSS":
                    // Inlines report.css from the template folder, else from CommonDesignFiles,
                    // else inserts nothing.
                    string fname = _TemplateDir + @"\report.css";
                    if (!File.Exists(fname))
                    {
                        fname = ReportPathCommonDesign + @"\report.css";
                        if (!File.Exists(fname))
                        {
                            fname = string.Empty;
                        }
                    }
                    if(fname.Length > 0)
                    {
                        return "<style type=\"text/css\">\n" + xpString.ReadStringFromFile(fname) + "</style>\n\n";
                    }
                    else
                    {
                        return string.Empty;
                    }
                default:
                    if (_CustomReplaceMethod != null)
                    {
                        return _CustomReplaceMethod(aSender, aMacro);
                    }
                    else
                    {
                        return "** Macro: '" + aMacro + "' not found**";
                    }
            }
        }


        /// <summary>
        /// Appends a random "d" query value, seeded from the current millisecond, so each response
        /// carries a different URL and a cached copy of an earlier report is not reused.
        /// </summary>
        public string CommandResponseToViewReport
        {
            get
            {                
                Random gen = new Random(DateTime.Now.Millisecond);
                return TxpClass.FormatCommandResponse("opnpge~",ReportPathToBeViewed + "?d=" + gen.Next().ToString());
            }
        }
	}
}
