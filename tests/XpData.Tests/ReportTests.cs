/*
 * Runs the reporting layer end to end against the database: an HTML report built from report
 * definition files, an HTML report of a class, a PDF produced through an external htmldoc program,
 * and an Excel report. StartWithStaff seeds a three-row employee table and writes the SQL config
 * and HTML templates that the Staff reports load from the reports path, so each Staff test calls
 * it before building a report. The two report subclasses only set the prefix, the UI name and, for
 * HTML, the connection. The two helpers find the repository root and run external programs,
 * failing the test on a nonzero exit code.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Web;
using Brivivio.BusinessMetaObjects;
using Brivivio.DAL;
using Brivivio.Foundation;
using Brivivio.Reports;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace XpData.Tests
{
    /// <summary>
    /// Prefix "Staff" selects the Staff*.htm and Staff.sql.config files. NameUI gives both the
    /// output folder and file (StaffList/StaffList.htm) and the title, as the first test's asserts
    /// show.
    /// </summary>
    public class TStaffReport : TxpReportHTML
    {
        public TStaffReport(TxpUser aUser) : base(aUser)
        {
            Prefix = "Staff"; NameUI = "StaffList"; DBCx = XpEnv.MainCx();
        }
    }

    /// <summary>
    /// No connection is set here, and the output file StaffXls.xls is written directly under the
    /// web temp path, with no subfolder.
    /// </summary>
    public class TStaffXls : TxpReportFlexcel
    {
        public TStaffXls(TxpUser aUser) : base(aUser)
        {
            Prefix = "Staff"; NameUI = "StaffXls";
        }
    }

    public class ReportTests
    {
        /// <summary>
        /// The Ini template declares four datasets between %%datasets%% and %%enddatasets%%.
        /// Dataset e substitutes d.Dept into its WHERE clause, and top sorts by Salary descending.
        /// </summary>
        static TxpUser StartWithStaff()
        {
            XpEnv.StartWithTable("xpdata_emp", "Name VARCHAR(40), Dept VARCHAR(20), Salary INT, Hired DATE",
                "('Ana', 'Sales', 300, '2018-05-06'), ('Bea', 'IT', 500, '2017-02-03'), ('Carl', 'IT', 100, '2019-01-02')");
            string r = xpApp.PathReportsFiles;
            // ORDER BY Name fixes the row order as Ana, Bea, Carl, which the table and spreadsheet
            // asserts rely on.
            File.WriteAllText(r + "Staff.sql.config", "SELECT Name, Dept, Salary, Hired FROM xpdata_emp ORDER BY Name");
            File.WriteAllText(r + "StaffBase.htm", "<html><body>\n%%BeginningFormat%%\n%%DetailFormat%%\n%%LastFormat%%\n</body></html>");
            File.WriteAllText(r + "StaffIni.htm", "<h1>%%ReportTitle%%</h1>\n%%datasets%%\nDataSet emps\nSELECT Name, Dept FROM xpdata_emp ORDER BY Name\nEndDataSet\n"
                + "DataSet top\nSELECT Name FROM xpdata_emp ORDER BY Salary DESC\nEndDataSet\n"
                + "DataSet d\nSELECT DISTINCT Dept FROM xpdata_emp ORDER BY Dept\nEndDataSet\n"
                + "DataSet e\nSELECT Name FROM xpdata_emp WHERE Dept = '%%d.Dept%%' ORDER BY Name\nEndDataSet\n%%enddatasets%%\n<p>Top: %%top.Name%%</p>");
            File.WriteAllText(r + "StaffDetails.htm", "<table>\n%%ForEach:emps%%\n<tr><td>%%emps.Name%%</td><td>%%emps.Dept%%</td></tr>\n%%EndForEach%%\n</table>"
                + "\n%%ForEach:d%%\n<h2>%%d.Dept%%</h2>\n%%ForEach:e%%\n<i>%%e.Name%%</i>\n%%EndForEach%%\n%%EndForEach%%");
            return XpEnv.NewUser();
        }

        [Fact]
        public void X13_HTMLReport_FromReportDefinition_OnMariaDB()
        {
            TxpUser user = StartWithStaff();
            TStaffReport rep = new TStaffReport(user);
            Assert.True(rep.CreateReport(null));
            Assert.Equal(user.PathTempForWebAccessVirtual + "StaffList/StaffList.htm", rep.URLToDownloadFile);
            string page = File.ReadAllText(user.PathTempForWebAccess + "StaffList/StaffList.htm");
            Assert.Contains("<h1>StaffList</h1>", page);
            // The expected string has no line breaks between tags, so the newlines beside the
            // ForEach and EndForEach markers in StaffDetails.htm must not reach the output.
            Assert.Contains("<table><tr><td>Ana</td><td>Sales</td></tr><tr><td>Bea</td><td>IT</td></tr><tr><td>Carl</td><td>IT</td></tr></table>", page);
            // e's SQL reads d's current row: each department lists its own staff.
            Assert.Contains("<h2>IT</h2><i>Bea</i><i>Carl</i><h2>Sales</h2><i>Ana</i>", page);
        }

        [Fact]
        public void X13_HTMLReport_OfAClass_InATemplateSubfolder()
        {
            TxpDBConnection cx = XpEnv.StartWithTable("xpdata_person", "s_RowNo INT, Id INT, Name VARCHAR(40), Region VARCHAR(20), Year INT, Amount DOUBLE, CountryId INT",
                "(1, 1, 'Ana', 'North', 2020, 1.5, 3), (2, 2, 'Bea', 'South', 2021, 2, 3)");
            TPerson p = new TPerson(XpEnv.NewUser(), cx);
            p.TheDataSet = cx.LoadDataSet("SELECT Name FROM xpdata_person ORDER BY Name");
            p.DontLoadDataSetInNextCall = true;   // its rows are read here: the class's own SELECT is T-SQL
            string t = XpEnv.Dir(xpApp.PathExtras, "people");
            XpEnv.Dir(t, "CommonDesignFiles");
            File.WriteAllText(t + "CommonDesignFiles/report.css", "i { color: red }");
            File.WriteAllText(t + "reportBase.htm", "%%InsertReportCSS%%%%DetailFormat%%");
            File.WriteAllText(t + "reportIni.htm", "");
            File.WriteAllText(t + "reportDetails.htm", "%%ForEach:Person%%\n<i>%%Person.Name%%</i>\n%%EndForEach%%");
            // The builder reads reportBase.htm, reportIni.htm and reportDetails.htm from the
            // "people" folder under PathExtras. ForEach:Person walks p's preloaded data set,
            // giving Ana then Bea.
            TxpHTMLReportBuilder builder = new TxpHTMLReportBuilder("People", "people", p);
            Assert.True(builder.CreateReport());
            Assert.Contains("i { color: red }", builder.ReportContent);   // the common design file
            Assert.Contains("<i>Ana</i><i>Bea</i>", builder.ReportContent);
        }

        [Fact]
        public void X13_DataSetSQL_QuotedFieldValueWithApostrophe()
        {
            TxpUser user = StartWithStaff();
            // 'Men''s' is the SQL escape for an apostrophe. The report must quote it again when
            // %%d.Dept%% is placed inside e's string literal, or Dan would not be listed. "Men's"
            // sorts before "Sales".
            XpEnv.MainCx().ExecSQL("INSERT INTO xpdata_emp VALUES ('Dan', 'Men''s', 200, '2020-01-02')");
            Assert.True(new TStaffReport(user).CreateReport(null));
            Assert.Contains("<h2>Men's</h2><i>Dan</i><h2>Sales</h2>", File.ReadAllText(user.PathTempForWebAccess + "StaffList/StaffList.htm"));
        }

        [Fact]
        public void X13_DeclaredDataSetField_OutsideForEach_ShowsFirstRow()
        {
            TxpUser user = StartWithStaff();
            Assert.True(new TStaffReport(user).CreateReport(null));
            // Outside any ForEach, the field shows the first row of top. The highest salary is
            // 500, so that row is Bea.
            Assert.Contains("<p>Top: Bea</p>", File.ReadAllText(user.PathTempForWebAccess + "StaffList/StaffList.htm"));
        }

        [Fact]
        public void X14_PDFReport_ThroughHtmldocAtItsWindowsPath()
        {
            TxpUser user = StartWithStaff();
            string pdfGen = XpEnv.Dir(xpApp.PathExtras, "PDFGen");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "extras/PDFGen/templateGenPDF.book"), pdfGen + "templateGenPDF.book");
            File.WriteAllText(pdfGen + "staff.htm", "<html><body><h1>Staff</h1>\n%%ItemsPage1%%\n%%NextItemPages%%\n%%LastPageBreak%%\n</body></html>");
            TxpPDFReportBuilder pdf = new TxpPDFReportBuilder(user);
            pdf.SetClass(new TPerson(user, XpEnv.MainCx()));
            pdf.SetTemplateFileName("staff.htm");
            pdf.SetOutputFileName("Staff7");
            // Three rows, with one on the first page and up to five on each later page, give two
            // pages. The asserts expect the second page to begin with the page header and grid
            // header, followed by Carl.
            pdf.MaxRowsIn1stPage = 1; pdf.MaxRowsInNextPages = 5; pdf.MaxRowsIn1stPageToEndReport = 1;
            pdf.SetMethodToGetGridHeader(sb => sb.Append("<table><tr><th>Name</th><th>Salary</th></tr>"));
            pdf.SetMethodToGetRowData((sb, row) => sb.Append("<tr><td>" + row["Name"] + "</td><td>" + row["Salary"] + "</td></tr>"));
            pdf.SetMethodToGetGridFooter(sb => sb.Append("</table>"));
            // %%TotalNumOfPages%% is left in each page header. The assert on "Page 2 of 2" shows
            // it is filled in with the final count.
            pdf.SetMethodToGetPageHeader((sb, n) => sb.Append("<!-- PAGE BREAK --><h2>Page " + n + " of %%TotalNumOfPages%%</h2>"));
            pdf.OpenRowsDataSet(XpEnv.MainCx(), "SELECT Name, Salary FROM xpdata_emp ORDER BY Name");

            // The program's working directory holds the htmldoc stand-in at the Windows path: Mono
            // runs C:/Program Files/HTMLDOC/htmldoc.exe once it finds the unmapped name there too.
            string wrapper = Path.Combine(RepoRoot(), "stubs/htmldoc/htmldoc.exe");
            Run("mkdir", "-p \"C:/Program Files/HTMLDOC\"");
            Run("ln", "-sf \"" + wrapper + "\" \"C:/Program Files/HTMLDOC/htmldoc.exe\"");
            // On a Unix file system the backslash spelling is one file name in the working
            // directory, so it needs its own link, separate from the nested forward-slash
            // directories.
            Run("ln", "-sf \"" + wrapper + "\" \"C:\\Program Files\\HTMLDOC\\htmldoc.exe\"");
            string memo = XpEnv.Dir(xpApp.PathTemporal, "memos") + "Memo.html";
            File.WriteAllText(memo, "<html><body><p>Converted memo</p></body></html>");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "extras/ConvertToPDFSettings.book"), xpApp.PathExtras + "ConvertToPDFSettings.book");
            // The finally block removes the links and directories even when generation or
            // conversion throws.
            try
            {
                pdf.GenerateFile();
                pdf.ConvertHTMLToPDF(memo);
            }
            finally
            {
                Run("rm", "-f \"C:/Program Files/HTMLDOC/htmldoc.exe\" \"C:\\Program Files\\HTMLDOC\\htmldoc.exe\"");
                // rmdir -p removes HTMLDOC, then Program Files, then C:, as each becomes empty. A
                // leftover entry makes rmdir exit nonzero, and Run's assert then fails the test.
                Run("rmdir", "-p \"C:/Program Files/HTMLDOC\"");
            }
            string file = pdfGen + "Staff7.pdf";
            // The first four bytes must be the PDF file signature.
            Assert.Equal("%PDF", Encoding.ASCII.GetString(File.ReadAllBytes(file), 0, 4));
            Assert.Matches("Pages:\\s+2\\n", Run("pdfinfo", "\"" + file + "\""));
            Assert.Matches("Page 2 of 2\\s+Name\\s+Salary\\s+Carl", Run("pdftotext", "\"" + file + "\" -"));
            // The finished PDF is expected only in the PDFGen folder, not in the temporary path.
            Assert.False(File.Exists(xpApp.PathTemporal + "Staff7.pdf"));
            Assert.Contains("Converted memo", Run("pdftotext", "\"" + Path.ChangeExtension(memo, "pdf") + "\" -"));
            // Conversion writes Memo.pdf next to the memo, and the source HTML is expected to be
            // deleted afterwards.
            Assert.False(File.Exists(memo));
            // The expected command is built with the same FormatCommandResponse call on the
            // virtual extras path rather than written out literally.
            Assert.Equal(TxpClass.FormatCommandResponse("opnpge~", xpApp.PathExtrasVirtual + "PDFGen/Staff7.pdf"),
                pdf.GetCmdForClientSideToShowReport());
        }

        [Fact]
        public void X15_ExcelReport_OnMariaDB()
        {
            TxpUser user = StartWithStaff();
            TStaffXls rep = new TStaffXls(user);
            Assert.True(rep.CreateReport(null));
            Assert.Equal(user.PathTempForWebAccessVirtual + "StaffXls.xls", rep.URLToDownloadFile);
            HSSFWorkbook wb;
            using (FileStream fs = File.OpenRead(user.PathTempForWebAccess + "StaffXls.xls"))
                wb = new HSSFWorkbook(fs);
            // Row 0 holds the column headings, so Carl, third by name, is in row 3. Salary is in
            // column 2 and Hired in column 3, which must carry a date format.
            Assert.Equal("Name", wb.GetSheetAt(0).GetRow(0).GetCell(0).StringCellValue);
            Assert.Equal("Carl", wb.GetSheetAt(0).GetRow(3).GetCell(0).StringCellValue);
            Assert.Equal(100, wb.GetSheetAt(0).GetRow(3).GetCell(2).NumericCellValue);
            ICell hired = wb.GetSheetAt(0).GetRow(3).GetCell(3);
            Assert.True(DateUtil.IsCellDateFormatted(hired));
            Assert.Equal(new DateTime(2019, 1, 2), (DateTime)hired.DateCellValue);

            StringWriter sw = new StringWriter();
            HttpResponse resp = new HttpResponse(sw);
            rep.GetFileAsStream(resp);
            Assert.Equal("application/octet-stream", resp.ContentType);
            // The attachment name is expected to be Test.xls, not the report's own file name.
            Assert.Equal("attachment; filename=Test.xls", resp.Headers["Content-Disposition"]);
        }

        /// <summary>
        /// Walks up from the build output directory until a folder contains Enterprise.sln. If none
        /// does, Parent becomes null past the root and the next FullName access throws.
        /// </summary>
        static string RepoRoot()
        {
            DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(d.FullName, "Enterprise.sln")))
                d = d.Parent;
            return d.FullName;
        }

        /// <summary>
        /// UseShellExecute false is needed to redirect output, and it means no shell parses aArgs.
        /// Reading all of stdout before WaitForExit keeps a full pipe from blocking the child
        /// process.
        /// </summary>
        static string Run(string aProg, string aArgs)
        {
            ProcessStartInfo psi = new ProcessStartInfo(aProg, aArgs);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            using (Process p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
                return output;
            }
        }
    }
}
