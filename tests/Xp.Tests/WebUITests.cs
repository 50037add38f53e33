using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Brivivio.BusinessMetaObjects;
using Brivivio.DAL;
using Brivivio.Foundation;
using Brivivio.UI;
using XpExample;
using Xunit;

namespace Xp.Tests
{
    /// <summary>
    /// Tests that share the one application folder XpSite builds, since xpApp is static.
    /// </summary>
    public class WebUITests
    {
        /// <summary>
        /// Init is empty; calling it only makes XpSite's static constructor run before the test
        /// body.
        /// </summary>
        public WebUITests() { XpSite.Init(); }

        [Fact]
        public void X16_WebStartUp_ExampleSiteInTheAspNetHost()
        {
            string site = XpSite.Root + "site/";
            // The site lives under the run's temp root, so the host writes its logs there as well
            // (logs/jdoe.log.config is checked below).
            XpSite.CopyDir(XpSite.Repo + "/003_Brivivio/example/bin", site);
            // The OS hands out the port and releases it before the host binds it.
            int port = XpSite.FreePort();
            Process host = XpSite.StartServer("mono", "\"" + XpSite.Repo + "/stubs/AspNetHost/bin/AspNetHost.exe\" --root \"" + site
                + "\" --address 127.0.0.1 --port " + port + " --nonstop", port);
            try
            {
                WebClient web = new WebClient();
                string page = web.DownloadString("http://127.0.0.1:" + port + "/Default.aspx?uid=jdoe");
                // jdoe has role 1. Its directives grant menus 10, 20 and 30 and CanInsert_10, so
                // the Sales menu and the insert command appear.
                Assert.Contains("<div id=\"divUser\">John Doe (jdoe, role 1)</div>", page);
                Assert.Contains("var fxpApp = new TfxpApp('XpExample', '/', '/bin/'", page);      // DoPageLoad's client script
                Assert.Contains("<li id='menu10'><a href='fCustomer.aspx'>Customers</a></li>", page);
                Assert.Contains("<li id='menu30'>", page);
                Assert.Contains("<td id='cmdInsert'", page);
                Assert.True(File.Exists(site + "logs/jdoe.log.config"));

                // mroe has role 2, which grants only menu 10 and sets CanEdit_10=0. So menu 30 and
                // cmdInsert must be absent.
                page = new WebClient().DownloadString("http://127.0.0.1:" + port + "/Default.aspx?uid=mroe");
                Assert.Contains("Mary Roe (mroe, role 2)", page);
                Assert.Contains("<li id='menu10'>", page);
                Assert.DoesNotContain("<li id='menu30'>", page);
                Assert.DoesNotContain("<td id='cmdInsert'", page);

                page = new WebClient().DownloadString("http://127.0.0.1:" + port + "/Default.aspx?uid=jdoe&logout=1");
                Assert.Contains("Signed out: jdoe", page);
            }
            finally
            {
                // Killed in finally so a failed assertion does not leave the host listening for
                // the rest of the run.
                host.Kill();
            }
        }

        /// <summary>
        /// Gives the class a fresh Page whose only child is the div that receives the toolbar.
        /// xpApp.ThePage is set before the class and its UI manager are created.
        /// SetPermissions(true, ...) does not outweigh the directives: mroe still ends without
        /// insert, update or delete in X17.
        /// </summary>
        private static TCustomer ClassOnPage(TxpUser aUser, out Page aPage, out HtmlGenericControl aToolBarHost)
        {
            aPage = new Page();
            aToolBarHost = new HtmlGenericControl("div");
            aPage.Controls.Add(aToolBarHost);
            xpApp.ThePage = aPage;
            TCustomer cust = new TCustomer(aUser);
            cust.CreateUIManager(aPage);
            cust.UIManager.SetPermissions(true, true, true, true);
            return cust;
        }

        [Fact]
        public void X17_ClassFormUI_PermissionsClientRegistrationToolbar()
        {
            Page page;
            HtmlGenericControl host;
            TCustomer cust = ClassOnPage(XpSite.SignIn("ana"), out page, out host);
            Assert.True(cust.CanInsert && cust.CanUpdate && cust.CanDelRec);
            cust.UIManager.CreateToolBar("Std", host, new StringCollection());
            Assert.Contains("<td id='cmdInsert'", host.InnerHtml);
            Assert.Contains("<td id='cmdSave'", host.InnerHtml);
            Assert.Contains("<td id='cmdMasterFilter'", host.InnerHtml);
            Assert.True(page.IsStartupScriptRegistered("CreateCommandBar"));
            cust.UIManager.RegisterClassClientCreation();
            Assert.True(page.IsClientScriptBlockRegistered("SetClassIDScript"));
            xpApp.IsConsoleApp = false;                                         // attributes read AttrVisible_<ModelID> in a web app
            // IsConsoleApp is put back in finally because xpApp is static and the other tests run
            // in console mode.
            try { cust = ClassOnPage(cust.TheUser, out page, out host); } finally { xpApp.IsConsoleApp = true; }
            // Every printable ASCII char (32..126) is 7 wide and 14 high, so the computed
            // coordinates are fixed numbers.
            for (int c = 32; c < 127; c++) { cust.TheUser.TextWidths[c] = 7; cust.TheUser.TextHeights[c] = 14; }
            foreach (TxpAttribute attr in new[] { cust.Name, cust.City })
            {
                // CalcFormCoords writes LEFT, TOP and WIDTH into these styles, so each attribute
                // gets its own label and input style to read back.
                attr.TmpFormLabelStyle = new HtmlGenericControl("label").Style;
                attr.TmpFormVisualControlStyle = new HtmlGenericControl("input").Style;
            }
            cust.UIManager.CalcFormCoords(cust, new ArrayList());              // FormAutoLayout.config
            Assert.Equal("10", cust.Name.TmpFormLabelStyle["LEFT"]);
            Assert.Equal("26", cust.Name.TmpFormVisualControlStyle["TOP"]);   // cStartY + char height + cSepLabelAndCtrlVert
            // City's label starts 10 after Name's control ends. With a WIDTH of 140, City's LEFT
            // is 10 + 140 + 10 = "160".
            Assert.Equal((10 + int.Parse(cust.Name.TmpFormVisualControlStyle["WIDTH"]) + 10).ToString(), cust.City.TmpFormLabelStyle["LEFT"]);

            TCustomer limited = ClassOnPage(XpSite.SignIn("mroe"), out page, out host);
            Assert.False(limited.CanInsert || limited.CanUpdate || limited.CanDelRec);
            // cmdRun is dropped only because it is in the excluded list, since it needs no
            // directive. cmdFirst needs none either and stays.
            limited.UIManager.CreateToolBar("Std", host, new StringCollection { "cmdRun" });
            Assert.Contains("<td id='cmdFirst'", host.InnerHtml);
            Assert.DoesNotContain("cmdInsert", host.InnerHtml);
            Assert.DoesNotContain("cmdDelete", host.InnerHtml);
            Assert.DoesNotContain("cmdSave", host.InnerHtml);
            Assert.DoesNotContain("cmdRun", host.InnerHtml);
        }

        [Fact]
        public void X18_Menu_VisibleTreeAndTargetsFromRolePermissions()
        {
            TxpUser mroe = XpSite.SignIn("mroe");
            // The filter accepts every id, so only role 2's directives decide. Customers (10)
            // stays, Products (20) is hidden and Sales (30) is dropped.
            TxpMenu root = new TxpMenu(null, mroe, id => true);
            root.LoadFromXML(xpApp.PathAppConfig + "Menu.config");
            Assert.Equal(3, root.Children.Count);                         // Catalogs, separator, Exit
            TxpMenu catalogs = (TxpMenu)root.Children[0];
            Assert.Equal("Catalogs", catalogs.XMLText);
            TxpMenu customers = (TxpMenu)Assert.Single(catalogs.Children);
            Assert.Equal("fCustomer.aspx", customers.Target);
            Assert.True(((TxpMenu)root.Children[1]).IsSep);
            Assert.True(((TxpMenu)root.Children[2]).IsSystemMenu);
            // Menus maps each visible id to its target; an id the role does not grant maps to
            // null.
            Assert.Equal("fCustomer.aspx", mroe.Menus["10"]);
            Assert.Null(mroe.Menus["30"]);

            TxpUser ana = XpSite.SignIn("ana");
            // ana's role 1 grants 20, but the filter refuses it, so Catalogs still has a single
            // child.
            TxpMenu all = new TxpMenu(null, ana, id => id != "20");
            all.LoadFromXML(xpApp.PathAppConfig + "Menu.config");
            Assert.Equal(4, all.Children.Count);                          // + Sales; "NoTarget" has no target
            Assert.Single(((TxpMenu)all.Children[0]).Children);
            Assert.Equal("rSales.aspx", ana.Menus["30"]);
        }

        [Fact]
        public void X19_DataEntryDialog_FromTemplateWithCheckListFromMariaDB()
        {
            // Dropped and recreated so every run starts from the same three rows.
            using (OdbcConnection cx = new OdbcConnection(XpSite.OdbcConnString()))
            {
                cx.Open();
                foreach (string sql in new[] { "DROP TABLE IF EXISTS xpt_colors", "CREATE TABLE xpt_colors (id INT, name VARCHAR(20))",
                    "INSERT INTO xpt_colors VALUES (1, 'Red'), (2, 'Blue'), (3, 'Green & Co')" })
                    new OdbcCommand(sql, cx).ExecuteNonQuery();
            }
            Directory.CreateDirectory(xpApp.PathDBConnections);
            // Written as plain text. X1 shows that the pool encrypts such a file when it loads it.
            File.WriteAllText(xpApp.PathDBConnections + "main.config", "DBMS=ODBC;" + XpSite.OdbcConnString());
            // A new pool, so the main.config just written is the one read.
            xpApp.DBConnPool = new TxpDBConnPool();
            TxpUser ana = XpSite.SignIn("ana");
            TCustomer cust = new TCustomer(ana);
            cust.DBCx = xpApp.DBConnPool.MainDBCx;

            xpDlgGetDataManager.InitDialog(ana, "dlgColors");
            TxpDlgGetData dlg = xpDlgGetDataManager.dlg;
            dlg.SetTitle("Pick colors");
            dlg.CreateMemo("notes", "Notes");
            dlg.CreateCheckList(cust, "colors", "Colors", "SELECT id, name FROM xpt_colors", "id", "name");
            dlg.CreateDialog();
            string html = File.ReadAllText(xpApp.PathCustomDialogs + "dlgColors.htm");
            Assert.Contains("<title>Pick colors</title>", html);
            Assert.Contains("<textarea id='notes' name='notes' cols='50' rows='5'></textarea>", html);
            // Index 0 is Blue (id 2) and index 1 is Green & Co, not the insertion order. Labels
            // are HTML-encoded, so & becomes &amp;.
            Assert.Contains("<input id='colors_0' name='colors_0' type='checkbox' value=\"2\"><label for='colors_0'>Blue</label>", html);
            Assert.Contains("<label for='colors_1'>Green &amp; Co</label>", html);
            Assert.Contains("if (el_colors_2.checked) Values.push('colors_2=1');", html);
            Assert.Contains("processDialogResponse('dlgColors'", html);
            Assert.DoesNotContain("%%", html);
            Assert.DoesNotContain("----NO----", html);
            Assert.EndsWith("opndlg~/app/dialogs/dlgColors.htm?dum=3>-1>-1>450>250~", dlg.GetCmdForClientSideToShowDialog());

            Hashtable answer = new Hashtable { { "notes", "fine" }, { "colors_0", "2" } };
            // Until SetResponseMethod is called, the manager answers with this error text instead
            // of calling anything.
            Assert.Equal("ERR-No hay metodo que procese al dialogo.", xpDlgGetDataManager.ProcessDialogResponse(ana, "dlgColors", answer));
            dlg.SetResponseMethod(a => "OK " + a["notes"] + " " + a["colors_0"]);
            Assert.Equal("OK fine 2", xpDlgGetDataManager.ProcessDialogResponse(ana, "dlgColors", answer));
        }

        [Fact]
        public void X20_UseCaseWrapper_ParamsFilterSettingsNavigationTree()
        {
            TxpUser ana = XpSite.SignIn("ana");
            TxpOpWData opw = new TxpOpWData(ana, "7", "opw/Customers.aspx", "Customers");
            // CallerParams reads name=value pairs split on &. A name that is not there gives "",
            // not null.
            opw.CallerParam = "IdCustomer=5&Mode=edit";
            Assert.Equal("5", opw.CallerParams("IdCustomer"));
            Assert.Equal("edit", opw.CallerParams("Mode"));
            Assert.Equal("", opw.CallerParams("Other"));

            TCustomer cust = new TCustomer(ana);
            cust.City.VisibleInInitialFilterSettings = true;
            // Saved from one instance and loaded into a new one. Only City was flagged, so Name
            // must stay unflagged after the load.
            opw.SaveInitialFilterSettings(cust);
            TCustomer again = new TCustomer(ana);
            opw.LoadInitialFilterSettings(again);
            Assert.True(again.City.VisibleInInitialFilterSettings);
            Assert.False(again.Name.VisibleInInitialFilterSettings);

            opw.Master = cust;
            // The detail's tree node target is "cm" + NameForCode + ".aspx", so this gives
            // cmOrder.aspx.
            cust.ConnectDetail(new TxpClass(ana) { ClassID = "11", NameForCode = "Order", NameUIPlural = "Orders", TableName = "" }, "NAV");
            string script = opw.GetScriptToCreateNavigationTree();
            Assert.Contains("tree.text = 'Customers';", script);
            Assert.Contains("tree.classID = '10';", script);
            Assert.Contains("n1 = n0.addNode('Orders', 'cmOrder.aspx');", script);
            Assert.Contains("createNavigationTree();", script);
        }
    }
}
