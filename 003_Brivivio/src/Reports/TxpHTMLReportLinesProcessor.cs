/*
 * Expands detail templates line by line into a shared output buffer. The lines processor copies
 * lines, replaces macros on lines containing "%%", and passes each "%%ForEach:Name%%" block to a
 * looper. The looper collects the block up to its matching "%%EndForEach%%", then replays it
 * through a new lines processor once per row of a class's data or of a declared dataset. Nested
 * blocks expand recursively this way. Declared datasets are parsed from "DataSet Name" …
 * "EndDataSet" lines and keep an SQL text and a row cursor.
 */
using Brivivio.Foundation;
using Brivivio.BusinessMetaObjects;
using Brivivio.DAL;
using System;
using System.Data;
using System.Collections;
using System.Collections.Specialized;
using System.Text;

namespace Brivivio.Reports
{
    public  class TxpHTMLReportLinesProcessor
    {
        private StringCollection lines;
        private StringBuilder output;
        private TxpMacroParser MacroParser;
        
        public TxpHTMLReportLinesProcessor(StringCollection aLines, StringBuilder aOutput, TxpMacroParser aMacroParser)
        {
            lines = aLines;
            output = aOutput;
            MacroParser = aMacroParser;
        }

        /// <summary>
        /// Lines containing "&lt;link " are dropped entirely. A ForEach line hands i to the looper,
        /// which leaves it on the block's closing line, so the loop resumes after the block.
        /// </summary>
        public void ProcessLines()
        {
            for(int i = 0; i < lines.Count; i++)
            {
                if (lines[i].IndexOf("<link ") <= -1)
                {
                 //Searching for a detail to repeat (loop)
                     if (lines[i].IndexOf("%%ForEach:") >-1)
                     {
                         TxpDetailLooper loop = new TxpDetailLooper(output, MacroParser);
                         loop.GetForEachContent(lines, ref i);
                         loop.ProcessLinesToGenerateOutput();
                     }
                 //Searching for a Macro to replace
                     else if (lines[i].IndexOf("%%")> -1)
                     {
                         string str = lines[i];
                        MacroParser.ReplaceMacros(ref str);
                         output.Append(str);
                     }
                    else
                     {
                       output.Append(lines[i]);
                     }
                }
            }
        }
    }

    
    /// <summary>
    /// Created by ExtractDataSets; it holds the SQL with its macros still in place, and a cursor
    /// over the first table that the macros read through FieldByName.
    /// </summary>
    public class TxpDeclaredDataSet
    {
         public TxpDBConnection DBCx;
         public DataSet TheDataSet;

         public string Name = string.Empty;
         public string SQL = string.Empty;
         public string SQLOri = string.Empty;
         public TxpMacroParser MacroParser = null;
         Hashtable Attrs = new Hashtable();
         int ActualRowIdx;

        private bool _Active = false;
        public bool Active
        {
            get
            {
                return _Active;
            }
        }
        /// <summary>
        /// aIdx points at a line like "DataSet Items", and the second space-separated word becomes
        /// the name. Registration uses Hashtable.Add, so a second dataset with the same lower-cased
        /// name throws. The SQL lines up to "EndDataSet" (any case) are kept, and aIdx is left on
        /// that closing line.
        /// </summary>
        public TxpDeclaredDataSet(Hashtable aInvList, TxpMacroParser aMacroParser, TxpDBConnection aDBCx, StringCollection aLines, ref int aIdx)
         {
            DBCx = aDBCx;
            MacroParser = aMacroParser;
            string[] lst;
            lst = aLines[aIdx].Split(' ');
            Name = lst[1];
            aInvList.Add(Name.ToLower(), this);
            aIdx = aIdx + 1;
            StringBuilder lSQL = new StringBuilder();
            while (string.Compare(aLines[aIdx], "EndDataSet"
             , true) != 0)
            {
               lSQL.Append(aLines[aIdx] + "\n");
               aIdx = aIdx + 1;
            }
            SQL = lSQL.ToString();
            SQLOri = SQL;
         }

         /// <summary>
         /// Runs the current SQL and rebuilds the column attributes from the first table, keyed by
         /// lower-cased column name, then rewinds the cursor.
         /// </summary>
         public void Open()
         {
            TheDataSet = DBCx.LoadDataSet(SQL);
            TxpAttribute lAttr;
            foreach (DataColumn lCol in TheDataSet.Tables[0].Columns)
            {
               lAttr = new TxpAttribute(null, lCol.ColumnName);
               lAttr.SetSmartTypeWith(lCol.DataType);
               Attrs[lAttr.FieldName.ToLower()] = lAttr;
            }
            ActualRowIdx = 0;
            _Active = true;
         }

         /// <summary>
         /// Starts again from the original SQL each time, so macros in it get current values, such
         /// as fields of an enclosing loop's row, before the query reruns.
         /// </summary>
         public void Refresh()
         {
            SQL = SQLOri;
            if (MacroParser != null)
               MacroParser.ReplaceMacrosForSql(ref SQL);
            Open();
         }

         /// <summary>
         /// True once the cursor has passed the last row; with zero rows it is true right after
         /// Open.
         /// </summary>
         public bool EOF
         {
            get
            {
               return ActualRowIdx == TheDataSet.Tables[0].Rows.Count;
            }
         }

         public void Next()
         {
            ActualRowIdx++;
         }

        /// <summary>
        /// Case-insensitive lookup that loads the current row's value into the column's single
        /// shared attribute, or DBNull past the last row. It returns null for an unknown name or
        /// before Open.
        /// </summary>
        public TxpAttribute FieldByName(string aFieldName)
        {

			if (Attrs[aFieldName.ToLower()] is TxpAttribute)
			{
				TxpAttribute lAttr = Attrs[aFieldName.ToLower()] as TxpAttribute;
				if (ActualRowIdx < TheDataSet.Tables[0].Rows.Count)
				{
					lAttr.Value = TheDataSet.Tables[0].Rows[ActualRowIdx][aFieldName];
				}
				else
				{
					lAttr.Value = DBNull.Value;
				}
				return lAttr;
			}
			return null;
        }
             
         public void First()
         {
            ActualRowIdx = 0;
         }
    }

    public class TxpDetailLooper
    {
        private string ClassName;
        StringCollection ForEachContent = new StringCollection();
        StringBuilder Output = null;
        TxpMacroParser MacroParser;

        public TxpDetailLooper(StringBuilder aOutput, TxpMacroParser aMP)
        {
            Output = aOutput;
            MacroParser = aMP;
        }

        /// <summary>
        /// Starts with aIdx on the ForEach line and counts nested openings so that only the
        /// matching close ends the block. For example, "%%ForEach:Items%%", "&lt;tr&gt;",
        /// "%%EndForEach%%" collect just "&lt;tr&gt;" and leave aIdx on the close. Inner ForEach
        /// and EndForEach lines stay in the body for the inner processor. If the lines run out
        /// first, collection stops with aIdx equal to the line count.
        /// </summary>
        public void GetForEachContent(StringCollection aData, ref int aIdx)
        {
            int NoOfOpens = 1;
            ExtractClassName(aData[aIdx++]);
            
            while (NoOfOpens > 0)
            {
                if (aData[aIdx].IndexOf("%%ForEach") > -1)
                {
                    NoOfOpens++;
                }
                if (aData[aIdx].IndexOf("%%EndForEach%%") > -1)
                {
                    NoOfOpens--;
                }
                if (NoOfOpens == 0)
                {
                    return;
                }
                else  
                {
                    ForEachContent.Add(aData[aIdx++]);
                    if (aData.Count == aIdx)
                    {
                        return; //The Plant dont have a close whit End%%
                    }
                }
            }
        }

        /// <summary>
        /// "%%ForEach: Items%%" splits on ':' into " Items%%", which is trimmed and stripped of
        /// "%%" to give "Items".
        /// </summary>
        private void ExtractClassName(string aLine)
        {
            string[] lst =xpString.Split(aLine,":");
            ClassName = lst[1].Trim().Replace("%%", string.Empty);
        }

        /// <summary>
        /// The same body is replayed once per row, from the class data or the declared dataset. Each
        /// class row is loaded into the class's attributes first, and a dataset's macros read its
        /// current row. A name matching both sources is output twice.
        /// </summary>
        public void ProcessLinesToGenerateOutput()
        {
            TxpHTMLReportLinesProcessor hrp = new TxpHTMLReportLinesProcessor(ForEachContent, Output, MacroParser);
            TxpClass lDataClass = MacroParser.GetClassInstance(ClassName);
            string w = string.Empty;
            if (lDataClass != null)
            {
                if (lDataClass.Master != null)
                {
                    // A class with a master loads only the rows for the master's key values;
                    // otherwise an empty string is passed.
                    w = lDataClass.Master.PK.GetPKValueSepBy();
                }
                lDataClass.LoadDataSet(w);
                foreach (DataRow r in lDataClass.TheDataSet.Tables[0].Rows)
                {
                    lDataClass.FillAttrsWithDataRow(lDataClass.TheDataSet, r);
                    hrp.ProcessLines();
                }
            }
            TxpDeclaredDataSet lDataSet = MacroParser.GetDeclaredDataSets(ClassName);
            if (lDataSet != null)
            {
                // Each pass re-runs the query from its original SQL, so an inner loop sees values
                // from the outer row currently being output.
                lDataSet.Refresh();
                while (! lDataSet.EOF)
                {
                    hrp.ProcessLines();
                    lDataSet.Next();
                }
            }
        }
    }
}
