namespace XpExample
{
    using System;
    using System.Collections.Specialized;
    using System.Security.Principal;
    using System.Text;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using Brivivio.BusinessMetaObjects;
    using Brivivio.Foundation;
    using Brivivio.UI;

    /// <summary>
    /// The example's one page: TxpMainPageManager.DoPageLoad starts the framework and gets the
    /// signed-in user; the page then writes the user's menu (config\Menu.config with the role's
    /// directives) and the toolbar of the customers form (config\guiToolBarStd.config).
    /// ?logout=1 signs the user out.
    /// </summary>
    public class DefaultPage : Page
    {
        protected HtmlGenericControl divUser, tabMenu, divMenu, divToolBar;
        private TxpMainPageManager PageManager;

        protected override void OnInit(EventArgs e)
        {
            // The site takes the user named by ?uid= (jdoe by default) as signed in, as Windows
            // authentication would on IIS; the users file gives the user's data and role.
            string uid = xpString.ToString(Request["uid"], "jdoe");
            Context.User = new GenericPrincipal(new GenericIdentity(uid), new string[0]);
            xpApp.IsWindowsAuthentication = true;
            // The security event log writes to SQL Server; off it, the log stays off.
            xpEventLog.EnableEventLogger = false;
            base.OnInit(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            PageManager = new TxpMainPageManager(this, "XpExample", null, TiLoginOptions.UserMustExistsInDirectives,
                TiDirToLoadCS.Local, new TxpCreateClassInventory(CreateClassInventory), divMenu, tabMenu);
            PageManager.DoPageLoad();
            TxpUser user = PageManager.TheUser;
            if (Request["logout"] == "1")
            {
                PageManager.DoLogout();
                divUser.InnerText = "Signed out: " + user.UID;
                return;
            }
            divUser.InnerText = user.Name + " (" + user.UID + ", role " + user.IdRol + ")";

            TxpMenu menu = new TxpMenu(null, user, new TxpCanSeeTheManuDelegate(CanSeeTheMenu));
            menu.LoadFromXML(xpApp.PathAppConfig + "Menu.config");
            StringBuilder sb = new StringBuilder();
            WriteMenu(menu, sb);
            divMenu.InnerHtml = sb.ToString();

            TxpClass customers = xpApp.GetInstanceOfClassID(user, "10");
            customers.CreateUIManager(this);
            customers.UIManager.SetPermissions(true, true, true, true);
            customers.UIManager.CreateToolBar("Std", divToolBar, new StringCollection());
        }

        private void CreateClassInventory()
        {
            if (xpApp.ClassesNames.Count == 0)
                xpApp.ClassesNames.Add(new TTypeWrapper("10", "Customer", typeof(TCustomer)));
        }

        private bool CanSeeTheMenu(string aMenuID)
        {
            return true;
        }

        private static void WriteMenu(TxpMenu aMenu, StringBuilder aSB)
        {
            aSB.Append("<ul>\n");
            foreach (TxpMenu m in aMenu.Children)
            {
                if (m.IsSep)
                {
                    aSB.Append("<li class='menuSep'><hr></li>\n");
                    continue;
                }
                string text = HttpUtility.HtmlEncode(m.Text.Length > 0 ? m.Text : m.XMLText);
                if (m.Target.Length > 0)
                    aSB.Append("<li id='menu" + m.Id + "'><a href='" + HttpUtility.HtmlAttributeEncode(m.Target) + "'>" + text + "</a></li>\n");
                else
                    aSB.Append("<li id='menu" + m.Id + "'>" + text + "\n");
                if (m.Children.Count > 0)
                    WriteMenu(m, aSB);
                if (m.Target.Length == 0)
                    aSB.Append("</li>\n");
            }
            aSB.Append("</ul>\n");
        }
    }

    /// <summary>
    /// The customers form's class (no table: the example shows its toolbar only).
    /// </summary>
    public class TCustomer : TxpClass
    {
        public TxpAttribute Name, City;

        public TCustomer(TxpUser aUser) : base(aUser)
        {
            ClassID = "10";
            NameForCode = "Customer";
            NameUI = "Customer";
            NameUIPlural = "Customers";
            TableName = "";
            CreateAttributePK("1000", "IdCustomer", "IdCustomer");
            Name = CreateAttribute("1001", "Name", "Name", "Name", "Name", TiSmartType.String, 40, "", TiRequired.Yes,
                TiAllowDuplicity.Yes, TiVisible.Yes, TiReadOnly.No, TiNominal.Yes, TiFastLookup.No);
            City = CreateAttribute("1002", "City", "City", "City", "City", TiSmartType.String, 40, "", TiRequired.No,
                TiAllowDuplicity.Yes, TiVisible.Yes, TiReadOnly.No, TiNominal.No, TiFastLookup.No);
        }
    }
}
