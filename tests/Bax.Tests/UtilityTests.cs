/*
 * Covers the foundation helpers: string tokens and splitting, name and case conversions, and
 * free-text date parsing. It also covers directory copy, move and delete, key=value files, a
 * background thread, an external shell, URL parts, sequential GUIDs and MIME lookup. Tests that
 * read app defaults call BaxApp.ensureStarted first, and file tests work in a fresh temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brivivio.foundation;
using Xunit;

namespace Bax.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void S17_Strings_TokensSplitSQLNamesAndCase()
        {
            string s = "a<b>c<d>e";
            // getToken returns the text between the first '<' and the next '>' and cuts that token
            // with its delimiters out of s, leaving "ac<d>e".
            Assert.Equal("b", sydanoString.getToken(ref s, "<", ">"));
            Assert.Equal("ac<d>e", s);
            string u = "a) (b)";
            // The ')' before the '(' is skipped, because the closing delimiter is searched for
            // after the opening one.
            Assert.Equal("b", sydanoString.getToken(ref u, "(", ")"));
            Assert.Equal(new[] { "x", "yy", "z" }, sydanoString.split("x::yy::z", "::"));
            // A leading separator yields an empty first element.
            Assert.Equal(new[] { "", "a", "b" }, sydanoString.split(",a,b", ","));
            // Surrounding spaces are trimmed and the single quote is doubled.
            Assert.Equal("O''Brien", sydanoString.getStringSafeForSQL(" O'Brien "));
            // Accents are dropped, and both the spaces and the dot become underscores.
            Assert.Equal("Nino_del_ano_2", sydanoString.getStrAsValidVarName("Niño del año.2"));
            Assert.Equal("FacturaDeCompra", sydanoString.getStrAsValidVarNamePascalCase("factura de compra"));
            Assert.Equal("idCliente", sydanoString.toCamelCase("IdCliente"));
            Assert.Equal("IdCliente", sydanoString.toPascalCase("idCliente"));
            // Returns the text after the first '=' up to the next ';'.
            Assert.Equal("b", sydanoString.getStrBetween("[a]=b;", "=", ";"));
        }

        [Fact]
        public void S17_Dates_FreeText()
        {
            BaxApp.ensureStarted();
            // 12/25 can only be month/day and 31/01 only day/month, so both orders are recognised
            // inside surrounding words.
            Assert.Equal(new DateTime(2024, 12, 25, 15, 30, 0), sydanoDate.stringToDateTime("Meeting on 12/25/2024 at 3:30 pm, room 4"));
            Assert.Equal(new DateTime(2024, 1, 31), sydanoDate.stringToDate("31/01/2024"));
            Assert.Equal(new DateTime(2024, 3, 5), sydanoDate.stringToDate("due 2024-03-05 noon"));
            Assert.Equal(new DateTime(2024, 12, 25), sydanoDate.stringToDate("paid 25.12.2024 cash"));
            // stringToTime puts the time on today's date, so 7:05 pm gives today plus 19 hours and
            // 5 minutes.
            Assert.Equal(DateTime.Today.AddHours(19).AddMinutes(5), sydanoDate.stringToTime("call at 7:05 pm"));
            // When no time is found it returns DateTime.MinValue instead of throwing.
            Assert.Equal(DateTime.MinValue, sydanoDate.stringToTime("no time here"));
            Assert.False(sydanoDate.isDate("nothing"));
        }

        [Fact]
        public void S17_Files_CopyMoveDeleteAndLists()
        {
            string d = BaxApp.newTempDir("files");
            string src = Path.Combine(d, "src");
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            Directory.CreateDirectory(Path.Combine(src, ".svn"));
            File.WriteAllText(Path.Combine(src, "a.txt"), "A");
            File.WriteAllText(Path.Combine(src, "sub", "b.txt"), "B");

            // The last argument names a folder to leave out, so .svn is not copied while sub is.
            sydanoOSFiles.copyDir(src, Path.Combine(d, "copy"), true, ".svn");
            // Paths are made relative to d, given forward slashes and sorted, so the comparison
            // depends on neither the separator nor the listing order.
            var copied = sydanoOSFiles.getFilesInFullDir(Path.Combine(d, "copy")).Select(f => f.Replace('\\', '/').Substring(d.Length)).OrderBy(f => f).ToArray();
            Assert.Equal(new[] { "/copy/a.txt", "/copy/sub/b.txt" }, copied);
            Assert.False(Directory.Exists(Path.Combine(d, "copy", ".svn")));

            // Moving *.txt keeps the sub folder layout under the target and leaves no files at the
            // top of the source.
            sydanoOSFiles.moveAllFilesInDir(Path.Combine(d, "copy"), "*.txt", Path.Combine(d, "moved"));
            Assert.Equal("B", File.ReadAllText(Path.Combine(d, "moved", "sub", "b.txt")));
            Assert.Empty(sydanoOSFiles.getFiles(Path.Combine(d, "copy")));

            sydanoOSFiles.deleteDir(src);
            Assert.False(Directory.Exists(src));
            Assert.Single(sydanoOSFiles.getDirsInFullDir(d, "sub"));
        }

        [Fact]
        public void S17_KeyValueFiles()
        {
            string f = Path.Combine(BaxApp.newTempDir("cm"), "kv.txt");
            // The value a=b keeps its '=' through saving and loading.
            sydanoCM.saveToFile(new Dictionary<string, string> { { "Host", "127.0.0.1" }, { "Url", "a=b" } }, f);
            var dic = new Dictionary<string, string> { { "host", "keep" } };
            // With both flags set, keys come back lowercase and the existing host entry is not
            // overwritten, while url is added.
            Assert.True(sydanoCM.loadFromFile(dic, f, true, true));
            Assert.Equal("keep", dic["host"]);
            Assert.Equal("a=b", dic["url"]);
            var lines = new List<string>();
            // The list overload returns the raw lines exactly as saved.
            Assert.True(sydanoCM.loadFromFile(lines, f));
            Assert.Equal(new[] { "Host=127.0.0.1", "Url=a=b" }, lines);
            // A missing file returns false rather than throwing.
            Assert.False(sydanoCM.loadFromFile(lines, f + ".missing"));
        }

        [Fact]
        public void S17_ThreadsAndExternalProcess()
        {
            string seen = null;
            // runAsync passes "ran" to the delegate on a thread it returns, so Join can wait for
            // it to finish.
            var t = sydanoThreads.runAsync(p => seen = (string)p, "ran", "S17");
            Assert.True(t.Join(5000));
            Assert.Equal("ran", seen);
            // Standard output and standard error end up in one string, and line endings are
            // normalised before comparing.
            string output = sydanoOSExternalProcess.execAndWaitAndCaptureOutput("/bin/sh", "-c \"echo out; echo err 1>&2\"");
            Assert.Equal("out\nerr\n", output.Replace("\r\n", "\n"));
        }

        [Fact]
        public void S17_UriGuidAndMime()
        {
            // The virtual root is the URL up to and including the application folder.
            Assert.Equal("http://localhost/shop/", sydanoURIInfo.getVRoot("http://localhost/shop/default.aspx"));
            Assert.Equal("localhost", sydanoURIInfo.getDomain("http://localhost/shop/default.aspx"));
            Assert.Equal("shop", sydanoURIInfo.getAppName("http://localhost/shop/default.aspx"));

            // Each next GUID sorts after the previous one the way SQL Server orders them.
            var g = new TbaxSequentialGUID();
            for (int i = 0; i < 300; i++)
            {
                // SqlGuid compares in SQL Server's byte order, so each of the 300 increments by
                // g++ must give a larger value.
                var prev = new System.Data.SqlTypes.SqlGuid(g.CurrentGuid);
                g++;
                Assert.True(new System.Data.SqlTypes.SqlGuid(g.CurrentGuid).CompareTo(prev) > 0);
            }

            BaxApp.ensureStarted();
            Assert.Equal("image/png", sydanoDefaults.getMIMETypeOfExt(".PNG"));
            // An unknown extension throws TbaxException instead of returning a default type.
            Assert.Throws<TbaxException>(() => sydanoDefaults.getMIMETypeOfExt("nosuchext"));
        }
    }
}
