/*
 * Builds a PDF report by writing an HTML file and a batch "book" file into the temporary folder,
 * running HTMLDOC on the book, then copying the resulting PDF into the PDFGen extras folder that
 * the client's virtual path points at. File work before and after the external run happens between
 * ImpersonateNow and Undo on the user's FullPermissionLogin, with Undo in a finally block.
 * ConvertHTMLToPDF uses the same tool on an existing HTML file beside it, then deletes the book
 * and the source HTML.
 */
using System;
using System.IO;
using System.Web;
using Brivivio;
using Brivivio.BusinessMetaObjects;
using Brivivio.Foundation;
using Brivivio.DAL;

namespace Brivivio.Reports
{
	public class TxpPDFReportBuilder: TxpReportBuilder
	{
		/// <summary>
		/// User whose FullPermissionLogin is impersonated for file work, and who is passed to
		/// ExecAndWait for the external run.
		/// </summary>
		private TxpUser TheUser;

		public TxpPDFReportBuilder(TxpUser aUser)
		{
			this.TheUser = aUser;
		}

		public override void GenerateFile()
		{
			string fullOut;
			// Despite its name, this local holds the PDFGen extras folder, not xpApp.PathTemporal;
			// the templates are read from it and the finished PDF is copied into it.
			string PathTemporal = xpApp.PathExtras + @"PDFGen\";
			string StrTemplate;

			fullOut = xpApp.PathTemporal + OutFileName;
			StrTemplate = xpString.ReadStringFromFile(PathTemporal + TemplateFileName);
			ReplaceMacros(ref StrTemplate);

			TheUser.FullPermissionLogin.ImpersonateNow();
			try
			{
				
				//Delete file if already exists
				Brivivio.foundation.sydanoOSFiles.deleteFile(fullOut + ".pdf");
				Brivivio.foundation.sydanoOSFiles.deleteFile(fullOut + ".html");
				Brivivio.foundation.sydanoOSFiles.deleteFile(fullOut + ".book");

				//I need to first generates the HTML File (template).
				xpString.WriteStringToFile(StrTemplate, fullOut + ".html");

				//generates the book file
				StrTemplate = xpString.ReadStringFromFile(PathTemporal + "templateGenPDF.book");
				// The bare OutFileName, with no extension (for example "Rep1"), replaces each
				// %%FileName%% placeholder in the book text.
				StrTemplate = StrTemplate.Replace("%%FileName%%", OutFileName);
				xpString.WriteStringToFile(StrTemplate, fullOut + ".book");
			}
			finally
			{
				TheUser.FullPermissionLogin.Undo();
			}
			
			//Create it.
			xpOSExternalProgs.ExecAndWait(TheUser, @"C:\Program Files\HTMLDOC\htmldoc.exe",
												 xpApp.PathTemporal,
												 "--batch \"" + OutFileName + ".book\"");

			// HTMLDOC runs between the two impersonation blocks with xpApp.PathTemporal as its
			// working directory, so the relative book name resolves to the file written above.
			TheUser.FullPermissionLogin.ImpersonateNow();
			try
			{
				//Delete previous temporal files
				Brivivio.foundation.sydanoOSFiles.deleteFile(fullOut + ".book");
				Brivivio.foundation.sydanoOSFiles.deleteFile(fullOut + ".html");


				//Copy the resulting file.
				File.Copy(fullOut + ".pdf", PathTemporal + OutFileName + ".pdf", true);

				//Delete temporary file from temporary folder.
				Brivivio.foundation.sydanoOSFiles.deleteFile(fullOut + ".pdf");
			}
			finally
			{
				TheUser.FullPermissionLogin.Undo();
			}

		}

		public void ConvertHTMLToPDF(string aHTMLFileName)
		{
			string PathForHTML = Path.GetDirectoryName(aHTMLFileName) + Path.DirectorySeparatorChar;
			string PureFileName = Path.GetFileNameWithoutExtension(aHTMLFileName);
			string fullOut = PathForHTML + PureFileName;

			// Without the settings book the method throws before it writes anything.
			if (! File.Exists(xpApp.PathExtras + "ConvertToPDFSettings.book"))
			{
				throw new Exception("I need the file ConvertToPDFSettings.book in Extras.");
			}

			string Book = xpString.ReadStringFromFile(xpApp.PathExtras + "ConvertToPDFSettings.book");
			Book = Book.Replace("%%FileName%%", PureFileName);
			// The book is written beside the HTML file and outside impersonation, unlike in
			// GenerateFile.
			xpString.WriteStringToFile(Book, fullOut + ".book");

			//Create it.
			xpOSExternalProgs.ExecAndWait(TheUser, @"C:\Program Files\HTMLDOC\htmldoc.exe", PathForHTML,
				"--batch \"" + fullOut + ".book\"");

			TheUser.FullPermissionLogin.ImpersonateNow();
			try
			{
				Brivivio.foundation.sydanoOSFiles.deleteFile(fullOut + ".book");
				// The source HTML is removed after conversion, as is the book.
				Brivivio.foundation.sydanoOSFiles.deleteFile(aHTMLFileName);
			}
			finally
			{
				TheUser.FullPermissionLogin.Undo();
			}
		}

		protected override string GetFileNameForClientToShow()
		{
			// Forward slashes give a URL path that matches the PDFGen folder GenerateFile copies
			// the PDF into.
			return  xpApp.PathExtrasVirtual + @"PDFGen/" + this.OutFileName + ".pdf";
		}


	}
}
