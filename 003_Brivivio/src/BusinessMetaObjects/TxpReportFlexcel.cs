using System.IO;
using System.Web;
using System.Web.UI;
//
using FlexCel.Pdf;
using FlexCel.Core;
using FlexCel.XlsAdapter;
//
using Brivivio.Foundation;
using Brivivio.DAL;
using Brivivio.Reports;


namespace Brivivio.BusinessMetaObjects
{
	/// <summary>
	/// Overriden class for Flexcel Reports
	/// </summary>
	public class TxpReportFlexcel : TxpReportBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="aUser">User that owns this action </param>
		public TxpReportFlexcel(TxpUser aUser) : base(aUser)
		{
		}
		/// <summary>
		/// Overriden execution of report 
		/// </summary>
		/// <returns></returns>
		override protected bool BuildReport()
		{
			bool lResult;
			TxpFlexcelReportBuilder ReportBuilder = new TxpFlexcelReportBuilder(TheUser);
			// This uses the pool's main connection, not the DBCx field.
			lResult = ReportBuilder.CreateReport(this, xpApp.DBConnPool.MainDBCx);
			if (lResult)
			{
				// On failure, the URL and file name keep their previous values.
				_URLToDownloadFile = ReportBuilder.URLToReport;
				_FileName = ReportBuilder.FileName;
			}
			return lResult;
		}
		/// <summary>
		/// Get the content of file as a stream
		/// </summary>
		/// <param name="aResponse"></param>
		public override void GetFileAsStream(HttpResponse aResponse)
		{
			MemoryStream MS = new MemoryStream();
			ExcelFile WB = new XlsFile();
			// This depends on _FileName from a successful BuildReport.
			WB.Open(this._FileName);
			WB.Save(MS);

			MS.Position = 0;

			aResponse.AddHeader("Content-Disposition", "attachment; filename=Test.xls");
			// The length is that of the whole buffer, which ToArray writes in full.
			aResponse.AddHeader("Content-Length", MS.Length.ToString());
			aResponse.ContentType = "application/octet-stream";
			aResponse.BinaryWrite(MS.ToArray());
		}
	}
}
