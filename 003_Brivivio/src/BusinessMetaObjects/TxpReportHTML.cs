using System.Web;
using System.Web.UI;
//
using Brivivio.Foundation;
using Brivivio.DAL;
using Brivivio.Reports;


namespace Brivivio.BusinessMetaObjects
{
	/// <summary>
	/// Overridden class of base to render HTML output
	/// </summary>
	public class TxpReportHTML : TxpReportBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="aUser"></param>
		public TxpReportHTML(TxpUser aUser) : base(aUser)
		{
		}
		/// <summary>
		/// Overriden execution of report
		/// </summary>
		/// <returns></returns>
		override protected bool BuildReport()
		{
			bool lResult;
			// The builder receives this report, so it reads the params filled in by CreateReport.
			TxpHTMLReportBuilder ReportBuilder = new TxpHTMLReportBuilder(TheUser, this);
			lResult = ReportBuilder.CreateReport();
			if (lResult)
			{
				// On failure, the URL and file name keep their previous values.
				_URLToDownloadFile = ReportBuilder.ReportPathToBeViewed;
				_FileName = ReportBuilder.FileName;
			}
			return lResult;
		}
		/// <summary>
		/// Get the content of file as a stream
		/// </summary>
		/// <param name="aResponse">Response object where write</param>
		public override void GetFileAsStream(HttpResponse aResponse)
		{
		}
	}
}
