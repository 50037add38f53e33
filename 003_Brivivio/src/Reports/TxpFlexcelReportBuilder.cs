using System;
using System.Data;
using System.IO;
using FlexCel.Core;
using FlexCel.XlsAdapter;

using Brivivio.BusinessMetaObjects;
using Brivivio.Foundation;
using Brivivio.DAL;

namespace Brivivio.Reports
{
	/// <summary>
	/// Builds an Excel (.xls) report from a report definition: the SQL of
	/// &lt;PathReportsFiles&gt;&lt;Prefix&gt;.sql.config, with the report's macros expanded, is run and
	/// its rows (a header row with the column names, then one row per record) are written to
	/// &lt;user temp folder for web access&gt;&lt;title&gt;.xls.
	/// </summary>
	public class TxpFlexcelReportBuilder
	{
		public TxpUser TheUser;
		/// <summary>
		/// Physical path of the .xls written.
		/// </summary>
		public string FileName = string.Empty;
		/// <summary>
		/// Virtual path of the .xls written.
		/// </summary>
		public string URLToReport = string.Empty;

		public TxpFlexcelReportBuilder(TxpUser aUser)
		{
			TheUser = aUser;
		}

		/// <summary>
		/// Returns false when the SQL file is missing or the SQL or the write fails (logged).
		/// </summary>
		public bool CreateReport(TxpReportBase aRepDef, TxpDBConnection aDBCx)
		{
			string sql = string.Empty;
			TheUser.AppLogger.BeginTran();
			TheUser.AppLogger.LogCodeBlockStart("Begin: TxpFlexcelReportBuilder.CreateReport");
			try
			{
				string fname = xpApp.PathReportsFiles + aRepDef.Prefix + ".sql.config";
				if (!File.Exists(fname))
				{
					TheUser.LogInfo("SQL File NOT found: " + fname);
					return false;
				}
				sql = xpString.ReadStringFromFile(fname);
				aRepDef.ReplaceMacrosInSQL(ref sql);
				TheUser.SetLogDebugMarker("SQLErr");
				DataTable table = aDBCx.LoadDataSet(sql).Tables[0];
				TheUser.SetLogDebugMarker(string.Empty);

				ExcelFile xls = new XlsFile();
				for (int c = 0; c < table.Columns.Count; c++)
					xls.SetCellValue(1, c + 1, table.Columns[c].ColumnName);
				for (int r = 0; r < table.Rows.Count; r++)
					for (int c = 0; c < table.Columns.Count; c++)
						xls.SetCellValue(r + 2, c + 1, table.Rows[r][c]);

				string title = aRepDef.NameUI;
				xpString.GetStrAsValidFileName(ref title);
				FileName = TheUser.PathTempForWebAccess + title + ".xls";
				URLToReport = TheUser.PathTempForWebAccessVirtual + title + ".xls";
				TheUser.FullPermissionLogin.ImpersonateNow();
				try
				{
					xls.Save(FileName);
				}
				finally
				{
					TheUser.FullPermissionLogin.Undo();
				}
				return true;
			}
			catch (Exception e)
			{
				TheUser.LogError("Error al generar el reporte Excel: {0}\n\n{1}", e.Message, sql);
				return false;
			}
			finally
			{
				TheUser.AppLogger.LogCodeBlockEnd("End: TxpFlexcelReportBuilder.CreateReport");
				TheUser.AppLogger.CommitTran();
			}
		}
	}
}
