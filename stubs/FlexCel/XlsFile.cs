// Stand-in for FlexCel (TMS Software's commercial .xls library, not served here). It holds the
// members 003 calls: ExcelFile / XlsFile (new, SetCellValue, Open, Save) for
// TxpReportFlexcel and TxpFlexcelReportBuilder. The work is handed on to NPOI's HSSF (.xls).
using System;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace FlexCel.Core
{
	/// <summary>A workbook: rows and columns are 1-based, the active sheet is the first one.</summary>
	public abstract class ExcelFile
	{
		public abstract void Open(string aFileName);
		public abstract void Save(Stream aStream);
		public abstract void Save(string aFileName);
		public abstract void SetCellValue(int aRow, int aCol, object aValue);
	}
}

namespace FlexCel.XlsAdapter
{
	using FlexCel.Core;

	public class XlsFile : ExcelFile
	{
		private HSSFWorkbook book;
		private ICellStyle dateStyle;

		/// <summary>A new workbook with one empty sheet.</summary>
		public XlsFile()
		{
			book = new HSSFWorkbook();
			book.CreateSheet("Sheet1");
		}

		private ISheet ActiveSheet
		{
			get { return book.GetSheetAt(0); }
		}

		public override void Open(string aFileName)
		{
			using (FileStream fs = new FileStream(aFileName, FileMode.Open, FileAccess.Read))
				book = new HSSFWorkbook(fs);
			dateStyle = null;
		}

		public override void Save(Stream aStream)
		{
			book.Write(aStream, true);
		}

		public override void Save(string aFileName)
		{
			using (FileStream fs = new FileStream(aFileName, FileMode.Create, FileAccess.Write))
				book.Write(fs);
		}

		/// <summary>Numbers and dates keep their type (dates with a date format); null clears the cell; anything else is text.</summary>
		public override void SetCellValue(int aRow, int aCol, object aValue)
		{
			IRow row = ActiveSheet.GetRow(aRow - 1) ?? ActiveSheet.CreateRow(aRow - 1);
			ICell cell = row.GetCell(aCol - 1) ?? row.CreateCell(aCol - 1);
			if (aValue == null || aValue is DBNull)
				cell.SetBlank();
			else if (aValue is DateTime)
			{
				cell.SetCellValue((DateTime)aValue);
				if (dateStyle == null)
				{
					dateStyle = book.CreateCellStyle();
					dateStyle.DataFormat = HSSFDataFormat.GetBuiltinFormat("m/d/yy");
				}
				cell.CellStyle = dateStyle;
			}
			else if (aValue is bool)
				cell.SetCellValue((bool)aValue);
			else if (aValue is byte || aValue is short || aValue is int || aValue is long
				|| aValue is float || aValue is double || aValue is decimal)
				cell.SetCellValue(Convert.ToDouble(aValue));
			else
				cell.SetCellValue(Convert.ToString(aValue));
		}
	}
}

// TxpReportFlexcel.cs and TxpReportParam.cs name these two namespaces in usings without using
// anything from them.
namespace FlexCel.Pdf
{
	internal static class NamespaceMarker { }
}

namespace FlexCel.Report
{
	internal static class NamespaceMarker { }
}
