using System;
using System.Collections;
using System.Text;
using System.Data;
using System.Web;
using Brivivio.Foundation;

namespace Brivivio.BusinessMetaObjects
{
	//---------------------------------------------------
	#region TxpDWMatrix
	public class TxpDWMatrix
	{
        public bool         DebugView = false;
		public TxpClass		TheClass;
		public ArrayList	Rows;
		public ArrayList	Cols;
		public Hashtable	ColsHT;

		public TxpDWMatrix(TxpClass aClass)
		{
			TheClass = aClass;
			Rows = new ArrayList();
			Cols = new ArrayList();
			ColsHT = new Hashtable();
		}

		public void CreateMatrix()
		{
			int i;
			DataRow theRow;
			TxpDWMatrixRow curMatrixRow = null;
			int RowId = 0, LastRowId = 0;
			TxpDWMatrixCol curMatrixCol = null;
			string curRowData = String.Empty;
			// A new matrix row starts only when the row key differs from the previous record's, so
			// records must arrive grouped by the row fields. Otherwise one key yields several
			// matrix rows. Rows and Cols are not cleared, so repeated calls add to earlier
			// results.
			for (i=0; i < TheClass.TheDataSet.Tables[0].Rows.Count; i++)
			{
                theRow = TheClass.TheDataSet.Tables[0].Rows[i];

                RowId = GetIdRow(theRow, ref curRowData);
                if (RowId != LastRowId)
                {
                    curMatrixRow = new TxpDWMatrixRow(this, RowId, curRowData);
                    this.Rows.Add(curMatrixRow);
                }
                curMatrixCol = GetMatrixCol(theRow);
                curMatrixRow.AddCell(curMatrixCol, theRow);

                LastRowId = RowId;
            }
        }
        /// <summary>
        /// Row key text is the first dwRows.Count values, with null written as "---" and each value
        /// followed by "|". For example, "A" and null give "A|---|". Its hash identifies the row.
        /// </summary>
        private int GetIdRow(DataRow aRow, ref string aRowData)
        {
            StringBuilder RowData = new StringBuilder();
            for (int i=0; i < TheClass.dwRows.Count; i++)
            {
                RowData.Append(xpString.ToString(aRow.ItemArray[i],"---")+"|"); 
            }
            aRowData = RowData.ToString();
            return aRowData.GetHashCode();
        }
        /// <summary>
        /// Column key values follow the row key values in ItemArray. Columns are shared through
        /// ColsHT by hash and numbered in order of first appearance.
        /// </summary>
        private TxpDWMatrixCol GetMatrixCol(DataRow aRow)
        {
            StringBuilder ColData   = new StringBuilder();
            int offset              = TheClass.dwRows.Count;
            for (int i = 0; i < TheClass.dwCols.Count; i++)
            {
                ColData.Append(xpString.ToString(aRow.ItemArray[offset + i], "---") + "|");
            }

            string ColDataStr       = ColData.ToString();
            int ColDataHash         = ColDataStr.GetHashCode();

            TxpDWMatrixCol result   = this.ColsHT[ColDataHash] as TxpDWMatrixCol;
            if (result == null)
            {
                result              = new TxpDWMatrixCol(this, ColDataHash, ColDataStr);
                this.ColsHT[ColDataHash] = result;
                result.PosIdx = this.Cols.Add(result);
            }
            return result;
        }

		/// <summary>
		/// Header and data rows share one table here, whereas GetHTMLTable puts the header in a
		/// separate table outside the DataTable div.
		/// </summary>
		public string GetFullHTMLTable()
		{
            StringBuilder SB = new StringBuilder(8*1024);

			SB.Append("<table id='MatrixTable' class='MatrixTable' border=1 cellspacing=0 cellpadding=0>");

			CreateTableHeaderContent(SB);

            for (int i=0; i<this.Rows.Count; i++)
            {
                ((TxpDWMatrixRow)this.Rows[i]).CreateHTMLRow(SB, i);
            }

			SB.Append("</table>");
			return SB.ToString();
		}
		public string GetHTMLTable()
		{
            StringBuilder SB = new StringBuilder(8*1024);

			SB.Append("<table id='MatrixHeaderTable' class='MatrixTable' border=1 cellspacing=0 cellpadding=0>");
			CreateTableHeaderContent(SB);
			SB.Append("</table>\n");

			SB.Append("<div class='DataTable'>\n");
			SB.Append("  <table id='MatrixTable' class='MatrixTable' border=0 cellspacing=0 cellpadding=0>\n");
            SB.Append("  <tbody>\n");
            for (int i = 0; i < this.Rows.Count; i++)
            {
                ((TxpDWMatrixRow)this.Rows[i]).CreateHTMLRow(SB, i);
            }
            SB.Append("  </tbody>\n");
            SB.Append("  </table>\n");
			SB.Append("</div>");
            return SB.ToString();
        }

		/// <summary>
		/// Emits dwCols.Count + 1 header rows. Example with dwRows 2 and dwCols 3: HeaderRow0 holds
		/// the column field names after two empty cells. HeaderRow1 and HeaderRow2 hold the values
		/// of column levels 0 and 1. HeaderRow3 holds the row field names followed by the level 2
		/// values.
		/// </summary>
		private void CreateTableHeaderContent(StringBuilder aSB)
		{
			int RowCount = 0;

			aSB.Append("    <tr id='HeaderRow" + RowCount.ToString() + "'>\n");
			RowCount++;

			for (int i=0; i < TheClass.dwRows.Count; i++)
			{
				aSB.Append("       <td style='border:solid 1px red;'>\n");
				aSB.Append("      </td>\n");
			}
			for (int i=0; i < TheClass.dwCols.Count; i++)
			{
				aSB.Append("      <td class='ColFieldNames' id='ColFieldNames"+i.ToString()+"'>\n");
				aSB.Append("         " + ((TxpAttribute)TheClass.dwCols[i]).NameUI+"\n");
				aSB.Append("      </td>\n");
			}
			aSB.Append("    </tr>\n");


			for (int i=0; i < TheClass.dwCols.Count-1; i++)
			{
				aSB.Append("    <tr id='HeaderRow" + RowCount.ToString() + "'>\n");
				RowCount++;
				CreateHTMLColHeaderRow(i,aSB);
				aSB.Append("    </tr>\n");
			}

			aSB.Append("    <tr id='HeaderRow" + RowCount.ToString() + "'>\n");
			RowCount++;
			for (int i=0; i < TheClass.dwRows.Count; i++)
			{
				aSB.Append("      <td class='RowFieldNames' align=center>\n");
				aSB.Append("         " + ((TxpAttribute)TheClass.dwRows[i]).NameUI+"\n");
				aSB.Append("      </td>\n");
			}
			CreateHTMLColHeaderRow(TheClass.dwCols.Count-1, aSB);
			aSB.Append("    </tr>\n");
		}
		private void CreateHTMLColHeaderRow(int aIdx, StringBuilder aSB)
		{
			string HdrId = "Headers";
			if (aIdx == 0)
			{
				HdrId = "HeadersFR";
			}
			int j = 0;
			// Only the intermediate rows need blank cells over the row key columns; on the last
			// row the row field names fill those positions.
			if (aIdx < TheClass.dwCols.Count-1)
			{
				for (int i=0; i < TheClass.dwRows.Count; i++)
				{
					aSB.Append("    <td id='"+HdrId+j.ToString()+"'></td>\n");
					j++;
				}
			}
			for (int i=0; i < Cols.Count; i++)
			{
				TxpDWMatrixCol curCol = (TxpDWMatrixCol)Cols[i];
				aSB.Append("    <td class='ColHeader' align=center id='"+HdrId+j.ToString()+"'>\n");
				j++;
                // Debug view shows the column's hash Id in place of the header text.
                if (DebugView)
                {
                    aSB.Append(curCol.Id.ToString());
                }
                else
                {
				    aSB.Append(HttpUtility.HtmlEncode(curCol.Headers[aIdx]));
                }
				aSB.Append("    </td>\n");
            }
        }
    }
	#endregion TxpDWMatrix
	//---------------------------------------------------
	#region TxpDWMatrixCell
	public class TxpDWMatrixCell
	{
		public TxpDWMatrixRow	Row;
		public TxpDWMatrixCol	Col;
		public ArrayList		Values;
		public TxpDWMatrixCell(TxpDWMatrixRow aMatrixRow, TxpDWMatrixCol aCol, DataRow aRow)
		{
			Row = aMatrixRow;
			Col = aCol;
			Values = new ArrayList();

			GetValues(aRow);
		}
		private void GetValues(DataRow aRow)
		{
			TxpClass TheClass = Row.Matrix.TheClass;
			// Record layout is row keys, then column keys, then measures. For example, dwRows 2
			// and dwCols 1 put the measures from index 3.
			int FirstMediIdx = TheClass.dwRows.Count + TheClass.dwCols.Count;
			for (int i=0; i < TheClass.dwMedi.Count; i++)
			{
				Values.Add(aRow.ItemArray[FirstMediIdx + i]);
			}
		}
	}
	#endregion TxpDWMatrixCell
	//---------------------------------------------------
	#region TxpDWMatrixCol
	public class TxpDWMatrixCol
	{
		private TxpDWMatrix Matrix;
		public	int			Id;
		public	string[]	Headers;
        public int PosIdx;

		public TxpDWMatrixCol(TxpDWMatrix aMatrix, int aId, string aColData)
		{
			this.Matrix     = aMatrix;
			this.Id		    = aId;
			// Drops the trailing "|" before splitting, so "A|B|" gives two headers, not three.
			this.Headers    = aColData.Remove(aColData.Length-1,1).Split('|');
        }
    }
	#endregion TxpDWMatrixCol
	//---------------------------------------------------
	#region TxpDWMatrixRow
	public sealed class TxpDWMatrixRow
	{
		public TxpDWMatrix Matrix;//Es public asi puede leerse desde la página donde ira este objeto
		private Hashtable Cells;
		private int Id;
		private string[] Headers;

		public TxpDWMatrixRow(TxpDWMatrix aMatrix, int aId, string aRowData)
		{
            this.Matrix     = aMatrix;
            this.Id = aId;
			this.Cells      = new Hashtable();
			this.Headers    = aRowData.Remove(aRowData.Length-1,1).Split('|');
        }

		public TxpDWMatrixCell AddCell(TxpDWMatrixCol aCol, DataRow aRow)
		{
			TxpDWMatrixCell theCell = new TxpDWMatrixCell(this, aCol, aRow);
			// Keyed by column hash, so a second record for the same row and column replaces the
			// earlier cell.
			this.Cells[aCol.Id] = theCell;
            return theCell;
        }

		public void CreateHTMLRow(StringBuilder aSB, int aRowIdx)
		{
			aSB.Append("  <tr id='DataRow"+aRowIdx.ToString()+"'>");
			string CellId = "DataCell";
			int j = 0;

			for (int i=0; i < this.Headers.Length; i++)
			{
                if (this.Matrix.DebugView)
                {
                    aSB.Append(this.Id.ToString());
                }
                else
                {
                    // A header starting with "-", such as the "---" null marker, is centred;
                    // others are left aligned.
                    if (this.Headers[i].StartsWith("-"))
                        aSB.Append("    <td class='RowHeader' align=center id='" + CellId + j.ToString() + aRowIdx.ToString() + "'>\n");
                    else
                        aSB.Append("    <td class='RowHeader' align=left id='" + CellId + j.ToString() + aRowIdx.ToString() + "'>\n");
				    aSB.Append(HttpUtility.HtmlEncode(this.Headers[i]));
				    j++;
                }
				aSB.Append("</td>");
			}
            for (int i = 0; i < this.Matrix.Cols.Count; i++)
            {
                TxpDWMatrixCol curCol   = (TxpDWMatrixCol)this.Matrix.Cols[i];
                // A missing row/column pair still emits dwMedi.Count cells holding "-". This keeps
                // the cell count equal to rows that have the pair.
                TxpDWMatrixCell curCell = this.Cells[curCol.Id] as TxpDWMatrixCell;
                if (curCell != null)
                {
                    for (int k = 0; k < curCell.Values.Count; k++)
                    {
                        string s;
                        if (this.Matrix.DebugView)
                        {
                            s = "(" + curCell.Col.Id.ToString() + "," + curCell.Row.Id.ToString() + ")";
                        }
                        else
                        {
                            s = xpString.ToString(curCell.Values[k], "-");
                        }
                        // Debug "(col,row)" text and values starting with "-" are centred;
                        // everything else is right aligned.
                        if (s.StartsWith("(") || s.StartsWith("-"))
                            aSB.Append("    <td class='Cell' align=center id='" + CellId + j.ToString() + aRowIdx.ToString() + "'>\n");
                        else
                            aSB.Append("    <td class='Cell' align=right  id='" + CellId + j.ToString() + aRowIdx.ToString() + "'>\n");
                        aSB.Append(HttpUtility.HtmlEncode(s));
                        aSB.Append("    </td>\n");
                        j++;
                    }
                }
                else
                {
                    for (int k = 0; k < this.Matrix.TheClass.dwMedi.Count; k++)
                    {
                        aSB.Append("    <td class='Cell' align=center id='" + CellId + j.ToString() + aRowIdx.ToString() + "'>\n");
                        aSB.Append("      -");
                        aSB.Append("    </td>\n");
                        j++;
                    }  
                }
            }
			aSB.Append("  </tr>");
		}
    }
	#endregion TxpDWMatrixRow
	//---------------------------------------------------
}
