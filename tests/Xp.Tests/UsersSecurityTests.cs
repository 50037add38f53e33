using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using Brivivio.Foundation;
using Xunit;

namespace Xp.Tests
{
    public class UsersSecurityTests
    {
        public UsersSecurityTests() { XpSite.Init(); }

        [Fact]
        public void X7_FileUsers_PasswordChallengeChangeAndWrongPassword()
        {
            TxpUser user = new TxpUser("jdoe", "default");
            // GetPwdHashed hashes for this user; "a" is the default password.
            string pwd = user.GetPwdHashed("a");                       // the default password
            Assert.True(user.CheckUser(pwd, ""));
            Assert.Equal("1", user.IdUser);
            Assert.Equal("Doe", user.LastName);
            Assert.Equal("1", user.IdRol);
            Assert.True(user.CheckUser("xyz" + pwd + "abc", "xyzabc"));   // challenge form: pad + pwd + rest
            Assert.False(user.IsPwdExpired);

            Assert.True(user.ChangePassword("s3cret"));
            // Fresh instances reread the files, so this proves the new password was saved.
            TxpUser again = new TxpUser("jdoe", "default");
            Assert.True(again.CheckUser(again.GetPwdHashed("s3cret"), ""));
            TxpUser wrong = new TxpUser("jdoe", "default");
            // Once changed, the old default password no longer passes.
            Assert.False(wrong.CheckUser(wrong.GetPwdHashed("a"), ""));
            Assert.Equal("Invalid password.", wrong.LastLogMessage);
            Assert.DoesNotContain("~", File.ReadAllText(xpApp.PathAppConfigLocal + "UsersPwd.config"));
        }

        [Fact]
        public void X7_UnknownAndDisabledUser_AreRefused()
        {
            TxpUser nobody = new TxpUser("nobody", "default");
            Assert.False(nobody.CheckUser(nobody.GetPwdHashed("a"), ""));
            // Refusing an unknown user also puts its logger into the error state.
            Assert.True(nobody.AppLogger.InErrorState);
            Assert.Equal("Invalid user.", nobody.LastLogMessage);
            TxpUser off = new TxpUser("off", "default");
            Assert.False(off.CheckUser(off.GetPwdHashed("a"), ""));
            Assert.Equal("Invalid user.", off.LastLogMessage);
            // A new e-mail leaves the account disabled.
            Assert.True(off.ChangeEMail("old@example.com"));
            // User attributes are tab separated; enabled stays '0' after the e-mail change.
            Assert.Contains("email='old@example.com'\tidrol='2' enabled='0'", File.ReadAllText(xpApp.PathSecurityUsersFile));
            Assert.False(new TxpUser("off", "default").CheckUser(off.GetPwdHashed("a"), ""));
        }

        [Fact]
        public void X7_RoleDirectives_EncryptedInPlace_ChangeEMail_PasswordExpiry()
        {
            TxpUser ana = XpSite.SignIn("ana");
            Assert.True(ana.GetBoolDirectiveVal("CanEdit_10"));
            // Text after the value, such as "; comment", does not stop it reading as true.
            Assert.True(ana.GetBoolDirectiveVal("CanDelete_10"));       // "1 ; comment"
            Assert.False(ana.GetBoolDirectiveVal("Unknown"));
            // The first sign-in rewrites the role file in ciphered form, so it no longer starts
            // with its plain header.
            Assert.False(File.ReadAllText(xpApp.PathSecurity + "1.config").StartsWith(";Directives"));
            TxpUser ana2 = XpSite.SignIn("ana");                         // read back from the ciphered file
            Assert.True(ana2.GetBoolDirectiveVal("CanInsert_10"));

            Assert.True(ana.ChangeEMail("ana.gil@example.com"));
            Assert.Contains("uid='ana'\tfirstname='Ana'\tlastname='Gil'\temail='ana.gil@example.com'\tidrol='1'",
                File.ReadAllText(xpApp.PathSecurityUsersFile));
            // A new sign-in reads the saved address from the users file.
            Assert.Equal("ana.gil@example.com", XpSite.SignIn("ana").email);

            Assert.False(ana.IsPwdExpired);
            // One day past the validity period makes the password expired.
            ana.PWDCreationDate = DateTime.Now.AddDays(-(xpApp.NoOfDaysPwdIsValid + 1));
            Assert.True(ana.IsPwdExpired);
        }

        [Fact]
        public void X8_GuestLink_CreatedReadBackAndInvalidated()
        {
            TxpUser ana = XpSite.SignIn("ana");
            TxpTemporalAccessManager tam = new TxpTemporalAccessManager(ana);
            // The last argument is the lifetime in hours; "2" is the role the guest receives.
            string url = tam.CreateTemporalAccess("fDoc.aspx", "2", "IdDoc=5", 2);
            string id = tam.TemporalAccessID;
            Assert.StartsWith("/app/fDoc.aspx?", url);
            // The access id travels in the link as the parmk query value.
            Assert.Contains("&parmk=" + id + "&", url);
            Assert.Contains(url, tam.GetLinkToURL());

            TxpUser guest = new TxpUser("Guest", "default");
            guest.PrepareForTemporalAccess(id);
            Assert.True(guest.ValidTempAccess);
            Assert.Equal("Guest", guest.FirstName);
            Assert.Equal("2", guest.IdRol);
            Assert.Equal("fDoc.aspx?IdDoc=5", guest.TmpDirectAccessURL);
            Assert.True(guest.TemporalUserExpiryOnLogout);
            Assert.True(guest.GetBoolDirectiveVal("10"));               // the role's directives

            TxpTemporalAccessManager.InvalidateAccess(ana, id);
            TxpUser late = new TxpUser("Guest", "default");
            // After invalidation, a new guest using the same id gets no valid access.
            late.PrepareForTemporalAccess(id);
            Assert.False(late.ValidTempAccess);
        }

        [Fact]
        public void X8_Mend_ExpiryIsStampedWithTheMonth()
        {
            TxpUser ana = XpSite.SignIn("ana");
            // hours chosen so that the expiry's minute differs from its month
            double hours = DateTime.Now.AddHours(1).Minute == DateTime.Now.AddHours(1).Month ? 1.5 : 1;
            DateTime expected = DateTime.Now.AddHours(hours);
            TxpTemporalAccessManager tam = new TxpTemporalAccessManager(ana);
            tam.CreateTemporalAccess("fDoc.aspx", "2", "IdDoc=6", hours);
            Hashtable reg = new Hashtable();
            xpCollectionManager.LoadFromFile(reg, xpApp.PathAppConfigLocal + "TemporalAccessReg/" + tam.TemporalAccessID + ".config");
            // Expiry is stored as year/month/day followed by the time.
            string[] parts = reg["Expiry"].ToString().Split('/');
            Assert.Equal(expected.ToString("yyyy"), parts[0]);
            Assert.Equal(expected.ToString("MM"), parts[1]);
            Assert.Equal(expected.ToString("dd"), parts[2]);
        }

        [Fact]
        public void X12_EventLog_NamesByIndexFromConfigFiles_AndOffWhenDisabled()
        {
            TxpUser ana = XpSite.SignIn("ana");
            Type t = typeof(xpEventLog);
            // These are private static fields; names are loaded from config files and indexed by
            // the cIdx constants.
            StringCollection cats = (StringCollection)t.GetField("CategoriesNames", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            StringCollection evs = (StringCollection)t.GetField("EventsNames", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            ArrayList pending = (ArrayList)t.GetField("Events", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.Equal(9, cats.Count);
            Assert.Equal(16, evs.Count);

            xpEventLog.LogChangeEMail(ana, xpEventLog.cIdxEvChangeEMailOK, "ana");   // disabled: nothing queued
            Assert.Empty(pending);
            xpEventLog.EnableEventLogger = true;
            try
            {
                xpEventLog.LogChangeEMail(ana, xpEventLog.cIdxEvChangeEMailErr, "bad address");
                TxpEvent ev = (TxpEvent)Assert.Single(pending);
                Assert.Equal("ChangeEMail", ev.Category);
                Assert.Equal("ChangeEMailErr", ev.Event);
                Assert.Equal("ana", ev.TheUser);
                Assert.Equal("Ana Gil", ev.TheUserName);
            }
            finally
            {
                // The logger switch and the pending queue are static, so both are restored for
                // other tests.
                xpEventLog.EnableEventLogger = false;
                pending.Clear();
            }
        }
    }
}
