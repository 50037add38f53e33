/*
 * Tests the Xp utility layer: an exam with scoring and error areas, and the string, file, date,
 * process, image, random and crypto helpers. It also covers string splitting and mail sent to a
 * local SMTP server. The mail test starts a Python aiosmtpd Mailbox server on a free port and
 * kills it in finally.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Brivivio.Foundation;
using Brivivio.Internet;
using Brivivio.Patterns.QuestionAnswer;
using Xunit;

namespace Xp.Tests
{
    public class UtilitiesTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so XpSite.Init runs before every one.
        /// </summary>
        public UtilitiesTests() { XpSite.Init(); }

        [Fact]
        public void X22_QuestionAnswer_ScoreApprovalAndAreasWithErrors()
        {
            DataTable q = new DataTable();
            foreach (string c in new[] { "IdQuestion", "Question", "Value", "TypeOfQuestion", "AreaOfKnowledge" }) q.Columns.Add(c);
            DataTable a = new DataTable();
            foreach (string c in new[] { "IdAnswer", "Answer", "Correct" }) a.Columns.Add(c);
            // The exam passes at a score of 60.
            pqaFormat exam = new pqaFormat(new TxpPatternQuestionAnswer(XpSite.SignIn("ana"))) { MinimumScoreToPass = 60 };
            exam.AddQuestion(q.Rows.Add("1", "Capital of France?", "2", "1", "Geography"));
            exam.Question.AddAnswer(a.Rows.Add("11", "Paris", "true"));
            exam.Question.AddAnswer(a.Rows.Add("12", "Rome", "false"));
            exam.AddQuestion(q.Rows.Add("2", "Primes?", "1", "3", "Maths"));
            exam.Question.AddAnswer(a.Rows.Add("21", "2", "true"));
            exam.Question.AddAnswer(a.Rows.Add("22", "4", "false"));
            exam.AddQuestion(q.Rows.Add("3", "Longest river?", "1", "1", "Geography"));
            exam.Question.AddAnswer(a.Rows.Add("31", "Nile", "true"));
            // Fields are joined by ~, and the answers follow as id|text pairs separated by /^/.
            Assert.Equal("2~1~3~Primes?~3~21|2/^/22|4", ((pqaQuestion)exam.Questions[1]).GetQuestionFormattedForJavaScript("1"));

            // Answers are given as "answer_" plus the answer id. With only the first question
            // answered, and answered correctly, the score is 100.
            exam.SetAnswerToQuestion(0, "answer_11");
            Assert.Equal(100, exam.Score);
            // Several chosen options are joined by ~.
            exam.SetAnswerToQuestion(1, "answer_21~answer_22");   // one wrong option spoils it
            exam.SetAnswerToQuestion(2, "answer_99");                                    // unknown answer
            // Question values are 2, 1 and 1. Only the 2-point question is right, so 2 of 4 points
            // gives 50.
            Assert.Equal(50, exam.Score);
            // 50 is below the MinimumScoreToPass of 60.
            Assert.False(exam.Approved);
            // Each area is listed once, in the order its first wrong question appears.
            Assert.Equal(new[] { "Maths", "Geography" }, exam.AreasWithErrors.Cast<string>().ToArray());
            Assert.Equal("Maths (errors: 1)", exam.GetAreaWithErrorText(0));
        }

        [Fact]
        public void X23_Utilities_TextFilesDatesProgramsImagesRandomCrypt()
        {
            string s = "Hello big world!";
            // With an empty opening delimiter, the token runs from the start to the first space,
            // and both are removed from s.
            Assert.Equal("Hello", xpString.GetToken(ref s, "", " "));
            Assert.Equal("big world!", s);
            string t = "a <b>x</B> c";
            // The closing delimiter matches </B> regardless of case.
            Assert.Equal("x", xpString.GetToken(ref t, "<b>", "</b>"));
            string u = "a) (b)";
            Assert.Equal("b", xpString.GetToken(ref u, "(", ")"));   // the closing delimiter after the opening one
            Assert.Equal(new[] { "one two", "three" }, xpString.BreakInLines("one two three", 6).Cast<string>());
            // Pairs are split on the first '=' only, and a part with no '=' is dropped, so two
            // entries remain.
            Hashtable h = xpString.ToHashtable("a=1;b=x=y;novalue", ";");
            Assert.Equal(2, h.Count);
            Assert.Equal("x=y", h["b"]);
            // A leading empty part is skipped.
            Assert.Equal("1", xpString.ToHashtable(";a=1", ";")["a"]);
            Assert.Equal("O''Brien", xpString.StringSafeForSQL(" O'Brien "));
            string v = "Año fiscal-2.0";
            xpString.GetStrAsValidVarName(ref v);
            // Accents are removed, the space becomes '_', and '-' and '.' are dropped.
            Assert.Equal("Ano_fiscal20", v);
            string f = "Mi archivo: v1.txt";
            xpString.GetStrAsValidFileName(ref f);
            // The space and the ':' each become '_', while the extension dot is kept.
            Assert.Equal("Mi_archivo__v1.txt", f);
            Assert.True(xpString.IsNumber("-12.5"));
            Assert.False(xpString.IsNumber("12a"));

            string dir = XpSite.Root + "x23/";
            Directory.CreateDirectory(dir);
            xpString.WriteStringToANSIFile("año", dir + "ansi.txt");
            // One byte is written per character, ñ being the single byte 0xF1, with no byte-order
            // mark.
            Assert.Equal(new byte[] { 0x61, 0xF1, 0x6F }, File.ReadAllBytes(dir + "ansi.txt"));
            xpString.WriteStringToFile("uno\ndos", dir + "t.txt");
            Assert.Equal("uno\ndos", xpString.ReadStringFromFile(dir + "t.txt"));
            // A missing file reads as an empty string, whereas ReadFromFileBinary returns null for
            // one.
            Assert.Equal("", xpString.ReadStringFromFile(dir + "none.txt"));
            xpIOManager.SaveToFile(dir + "b.bin", new byte[] { 1, 2, 3 });
            Assert.Equal(new byte[] { 1, 2, 3 }, xpIOManager.ReadFromFileBinary(dir + "b.bin"));
            Assert.Null(xpIOManager.ReadFromFileBinary(dir + "none.bin"));
            Hashtable cfg = new Hashtable { { "k1", "v=1" } };
            // The sub folder does not exist yet, and the load below still finds the file, with the
            // '=' inside the value kept.
            xpCollectionManager.SaveToFile(null, cfg, dir + "sub/c.config");
            Hashtable back = new Hashtable();
            xpCollectionManager.LoadFromFile(back, dir + "sub/c.config");
            Assert.Equal("v=1", back["k1"]);

            // Spanish and English month names are both accepted, with '-' or '.' between the
            // parts.
            Assert.Equal(new DateTime(2010, 8, 5), xpDate.StringToDate("5-agosto-2010"));
            Assert.Equal(new DateTime(2011, 3, 7), xpDate.StringToDate("7.march.2011"));
            Assert.Equal(12, xpDate.MonthToNumber("Diciembre"));

            TxpUser ana = XpSite.SignIn("ana");
            // dir is the working directory, so out.txt is created there.
            xpOSExternalProgs.ExecAndWait(ana, "/bin/sh", dir, "-c \"echo ran > out.txt\"");
            Assert.Equal("ran\n", File.ReadAllText(dir + "out.txt"));

            using (Bitmap bmp = new Bitmap(40, 20)) bmp.Save(dir + "img.png", System.Drawing.Imaging.ImageFormat.Png);
            // A 40x20 image fitted into 20x20 keeps its 2:1 ratio, giving width 20 and height 10.
            // A missing file gives empty text.
            Assert.Equal("width=20 height=10", xpGraphics.GetIMGDimsWithSameAspectRatio(dir + "img.png", 20, 20));
            Assert.Equal("", xpGraphics.GetIMGDimsWithSameAspectRatio(dir + "none.png", 20, 20));

            for (int i = 0; i < 50; i++)
                Assert.InRange(RandomNumber.Next(3), 0, 2);
            Assert.Throws<ArgumentOutOfRangeException>(() => RandomNumber.Next(0));

            string cipher = xpCrypt.EncryptString("secret text");
            Assert.NotEqual("secret text", cipher);
            Assert.Equal("secret text", xpCrypt.DecryptString(cipher));
            // Text that was never ciphered throws instead of coming back unchanged.
            Assert.Throws<CryptographicException>(() => xpCrypt.DecryptString("not ciphered"));
            // The hash depends only on the final string, so building it by concatenation gives the
            // same result.
            Assert.Equal(xpCrypt.ComputeHash("a" + "jdoe"), xpCrypt.ComputeHash("ajdoe"));
            Assert.NotEqual(xpCrypt.ComputeHash("a"), xpCrypt.ComputeHash("b"));
        }

        [Fact]
        public void X23_Mend_SplitGivesNoExtraNullElement()
        {
            // A trailing separator yields a final empty element and a missing separator yields the
            // whole string, with no extra null entry in these arrays.
            Assert.Equal(new[] { "a", "b" }, xpString.Split("a,b", ","));
            Assert.Equal(new[] { "a", "b", "c" }, xpString.Split("a::b::c", "::"));
            Assert.Equal(new[] { "a", "b", "" }, xpString.Split("a,b,", ","));
            Assert.Equal(new[] { "abc" }, xpString.Split("abc", ","));
            Assert.Equal(new[] { "", "a", "b" }, xpString.Split(",a,b", ","));
        }

        [Fact]
        public void X24_SendMail_ToLoopbackSmtpServer()
        {
            string maildir = XpSite.Root + "maildir";
            int port = XpSite.FreePort();
            // The Mailbox handler stores each received message as a file under maildir/new, and
            // the test reads those files.
            Process smtp = XpSite.StartServer("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:" + port
                + " -c aiosmtpd.handlers.Mailbox " + maildir, port);
            try
            {
                xpApp.MailServer = "127.0.0.1";
                xpApp.MailServerPort = port;
                xpApp.MailFrom = "app@example.com";
                TxpUser ana = XpSite.SignIn("ana");
                // The recipient list lives on xpMailer itself, so it is cleared before adding.
                xpMailer.ClearTo();
                xpMailer.AddTo("a@example.com");
                xpMailer.AddTo("b@example.com");
                xpMailer.SendMail(ana, "X24 subject", "X24 body");
                ana.SendEMail("To you", "Personal body");
                // Ordering by whether the text contains "Personal" puts the shared mail first,
                // since false sorts before true.
                string[] mails = Directory.GetFiles(maildir + "/new").Select(File.ReadAllText).OrderBy(m => m.Contains("Personal")).ToArray();
                Assert.Equal(2, mails.Length);
                Assert.Contains("From: app@example.com", mails[0]);
                // Both recipients go into one message.
                Assert.Contains("To: a@example.com, b@example.com", mails[0]);
                Assert.Contains("Subject: X24 subject", mails[0]);
                Assert.Contains("X24 body", mails[0]);
                Assert.Contains("To: " + ana.email, mails[1]);
                Assert.Contains("Subject: To you", mails[1]);
                // Mail sent to the user's own address is logged on that user.
                Assert.Contains("Mail sent to: " + ana.email, ana.LastLogMessage);

                // A new free port has no listener, so the send throws and the user's logger goes
                // into error state.
                xpApp.MailServerPort = XpSite.FreePort();                   // nobody listens there
                Assert.ThrowsAny<Exception>(() => xpMailer.SendMail(ana, "x@example.com", "lost", "lost"));
                Assert.True(ana.AppLogger.InErrorState);
            }
            finally
            {
                smtp.Kill();
            }
        }
    }
}
