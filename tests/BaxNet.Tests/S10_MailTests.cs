using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Brivivio.foundation;
using Brivivio.internet;
using Xunit;

namespace BaxNet.Tests
{
    /// <summary>S10: TbaxMailer/TbaxMailSender against Debian's aiosmtpd on 127.0.0.1 (a Maildir of what it received).</summary>
    public class S10_MailTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each fact, so each test gets its own port, Maildir and
        /// SMTP server.
        /// </summary>
        private readonly int port = Loopback.freePort();
        private readonly string maildir = Loopback.newDir("smtp") + "maildir/";   // aiosmtpd's Mailbox makes it
        private readonly Process smtp;

        public S10_MailTests()
        {
            // The Mailbox handler stores each received message as a file in maildir's "new"
            // folder.
            smtp = Loopback.startPython("-m aiosmtpd -n -l 127.0.0.1:" + port + " -c aiosmtpd.handlers.Mailbox " + maildir, port);
        }

        public void Dispose() { Loopback.stop(smtp); }

        private string[] received(int aCount)
        {
            // The folder exists only after the first delivery, so its existence is checked before
            // counting files.
            Loopback.waitFor(() => Directory.Exists(maildir + "new") && Directory.GetFiles(maildir + "new").Length >= aCount, aCount + " message(s) at the SMTP server");
            // Sorted by write time, so index i is the i-th message sent. Callers index by send
            // order.
            return Directory.GetFiles(maildir + "new").OrderBy(f => File.GetLastWriteTimeUtc(f)).Select(File.ReadAllText).ToArray();
        }

        [Fact]
        public void S10_Mail_SmtpServerReceivesRecipientsHtmlBodyAndAttachment()
        {
            // UseExternalService=0 makes the mailer talk to the SMTP server itself.
            Loopback.setMailSettings("SmtpServer=127.0.0.1\r\nPort=" + port + "\r\nFrom=app@baxnet.test\r\nUseExternalService=0\r\n");
            string attach = Loopback.newDir("attach") + "report.txt";
            File.WriteAllText(attach, "attached S10 text");
            TbaxMailer mailer = new TbaxMailer();

            // The recipients are separated by semicolons and end with a trailing one. The server
            // must see exactly the two addresses.
            Assert.True(mailer.sendMail("ana@baxnet.test; luis@baxnet.test;", "S10 html", "<p>Hola <b>S10</b></p>", attach));
            string m1 = received(1)[0];
            // X-MailFrom and X-RcptTo are added by aiosmtpd from the SMTP envelope, not from the
            // message headers.
            Assert.Contains("X-MailFrom: app@baxnet.test", m1);
            Assert.Contains("X-RcptTo: ana@baxnet.test, luis@baxnet.test", m1);
            Assert.Contains("Subject: S10 html", m1);
            Assert.Contains("text/html", m1);
            Assert.Contains("<p>Hola <b>S10</b></p>", m1);
            Assert.Contains("report.txt", m1);
            // The attachment travels base64-encoded, so the test looks for the encoded UTF-8
            // bytes.
            Assert.Contains(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("attached S10 text")), m1);
            // After sending, the mailer deletes the attachment and its copy in the temp folder.
            Loopback.waitFor(() => !File.Exists(attach) && !File.Exists(sydanoAppCfg.pathTemp + "report.txt"), "the mailer's clean-up");

            mailer.addTo("to@baxnet.test");
            mailer.addCC("cc@baxnet.test");
            mailer.addBCC("bcc@baxnet.test");
            // This overload takes no recipient, so it uses the To/CC/BCC lists added just above.
            Assert.True(mailer.sendMail("S10 lists", "<i>lists</i>"));
            string m2 = received(2)[1];
            Assert.Contains("X-RcptTo: to@baxnet.test, cc@baxnet.test, bcc@baxnet.test", m2);
            Assert.Contains("Cc: cc@baxnet.test", m2);
            // The BCC address must reach the envelope only, never a header.
            Assert.DoesNotContain("Bcc:", m2);

            Assert.True(mailer.sendMailAsText("plain@baxnet.test", "S10 text", "just text"));
            string m3 = received(3)[2];
            Assert.Contains("X-RcptTo: plain@baxnet.test", m3);
            Assert.Contains("text/plain", m3);
            Assert.Contains("just text", m3);
        }

        [Fact]
        public void S10_Mail_QueueFolderThenMailSenderSendsTheSpecFile()
        {
            string queue = Loopback.newDir("mailqueue");
            // UseExternalService=1 makes sendMail write a spec file into ServiceQueuePath instead
            // of connecting.
            Loopback.setMailSettings("SmtpServer=127.0.0.1\r\nPort=" + port + "\r\nFrom=app@baxnet.test\r\nUseExternalService=1\r\nServiceQueuePath=" + queue + "\r\n");

            Assert.True(new TbaxMailer().sendMail("queued@baxnet.test", "S10 queued", "<p>queued</p>"));
            string spec = Directory.GetFiles(queue, "*.txt").Single();
            string text = File.ReadAllText(spec);
            Assert.Contains("[TO]\r\nqueued@baxnet.test", text);
            Assert.Contains("[PORT]\r\n" + port, text);
            // Queuing alone must not deliver anything.
            Assert.Empty(Directory.Exists(maildir + "new") ? Directory.GetFiles(maildir + "new") : new string[0]);

            new TbaxMailSender().processFileWithMessage(spec, "10");
            string m = received(1)[0];
            Assert.Contains("X-RcptTo: queued@baxnet.test", m);
            Assert.Contains("Subject: S10 queued", m);
            Assert.Contains("<p>queued</p>", m);
        }

        [Fact]
        public void S10_MailSender_UnreachableServerThrows()
        {
            string spec = Loopback.newDir("spec") + "m.emailspc";
            // A fresh free port has no listener, so the connection is refused.
            File.WriteAllText(spec, "[TO]\r\nx@baxnet.test\r\n[FROM]\r\napp@baxnet.test\r\n[SUBJECT]\r\ns\r\n[BODY]\r\nb\r\n[FORMAT]\r\nText\r\n[SMTP]\r\n127.0.0.1\r\n[PORT]\r\n" + Loopback.freePort() + "\r\n[USESSL]\r\n0\r\n");
            Assert.ThrowsAny<Exception>(() => new TbaxMailSender().processFileWithMessage(spec, "10"));
        }
    }
}
