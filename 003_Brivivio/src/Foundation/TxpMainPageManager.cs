using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Brivivio.BusinessMetaObjects;

namespace Brivivio.Foundation
{
	/*****************************************************************************/
	/* TxpMainPageManager */
	/*****************************************************************************/
	public sealed class TxpMainPageManager
	{
		private Page
			ThePage;
		public TxpUser
			TheUser;
		private string
			AppName;
		private System.Type
			TheUserClass;
		private TiDirToLoadCS
			DirToLoadClientScripts;
		private TxpCreateClassInventory
			CreateClassInventory;
		private StringBuilder
			script;
		private TiLoginOptions
			LoginOptions;
		private HtmlGenericControl
			DivMenu,
			TabMenu;

 		/*****************************************************************************/
		/* TxpMainPageManager Constructor */
		/*****************************************************************************/
		public TxpMainPageManager(Page aPage, string aAppName, System.Type aUserClass, 
			TiLoginOptions aLoginOptions, TiDirToLoadCS aDirToLoadClientScripts,
			TxpCreateClassInventory aCreateClassInventoryDel, 
			HtmlGenericControl aDivMenu, HtmlGenericControl aTabMenu)
		{
			ThePage					= aPage;
			AppName					= aAppName;
			TheUserClass			= aUserClass;
			CreateClassInventory	= aCreateClassInventoryDel;
			DivMenu					= aDivMenu;
			TabMenu					= aTabMenu;
			LoginOptions			= aLoginOptions;
			DirToLoadClientScripts  = aDirToLoadClientScripts;
		}
 
 		/*****************************************************************************/
		/* DoPageLoad */
		/*****************************************************************************/
		public void DoPageLoad()
		{
			// App startup and the class inventory run only on the page's first request, not on
			// postbacks.
			if (!ThePage.IsPostBack)
			{
				if(!xpApp.IsStarted)
				{
					xpApp.StartupForWebApp(ThePage, "", AppName, LoginOptions, TheUserClass, DirToLoadClientScripts);
				}
				xpApp.MainMenuKind = TiMainMenuKind.Vertical;
				CreateClassInventory();
			}
			TheUser = xpApp.GetCurrentUser(ThePage);
			// ésto es importante porque después lo puede cambiar el script de usuario;
			TheUser.SetPathClientScripts();
			script = new StringBuilder();

			// Register client messages ressources and a client common name space
			ThePage.RegisterClientScriptBlock("MessagesInclude", 
				"<script src='"+ TheUser.PathClientScriptsVirtual + "resources/fxplibResStrings-" + TheUser.GetCultureID() + ".js'></script>");
			// fxpApp is created first because the preload and openUseCase calls appended below use
			// it.
			script.Append("<script>\n");
			script.Append("  var fxpApp = new TfxpApp('"+ AppName + "', '" + xpApp.PathSiteVirtual + "', '" 
				+ xpApp.PathBINVirtual + "', '" + xpApp.Version + "');\n");
			script.Append("  fxpApp.pathThemeActual = '" + TheUser.ThemePath + "';\n");
			script.Append("  fxpApp.pathCultureResources = '" + TheUser.PathCultureResourcesVirtual  + "';\n");
			// Pintado del log de inicio de sesión:
			script.Append("  fxpApp.logEvent('********** Logging IN. Session START. ******************');\n");
			script.Append("  fxpApp.pBeginTC(fxpApp.getPMarkerFromURL(location.pathname));");

			// One preLoadImage call is added per gif, jpg and png file in the theme folder.
			CreatePreloadImagesScript("*.gif", script);
			CreatePreloadImagesScript("*.jpg", script);
			CreatePreloadImagesScript("*.png", script);
			
			CheckAutoRunUseCase();

			script.Append("</script>\n");

			ThePage.RegisterStartupScript("PreloadImagesScript", script.ToString());
		}

 		/*****************************************************************************/
		/* CheckAutoRunUseCase */
		/*****************************************************************************/
		private void CheckAutoRunUseCase()
		{
			string
				useCase;
			bool
				hideMenu;

			// Precedence: a temporary user always opens TmpDirectAccessURL with the menu hidden.
			// Otherwise an expired password sends the user to MyData.aspx?pwdcad=1, except under
			// Windows authentication or with no authentication. Only after that are startupTarget
			// and hideMenu read from the request.
			hideMenu = false;

			// Temporal User (Open Public Site):
			if(TheUser.IsTemporalUser)
			{
				useCase = TheUser.TmpDirectAccessURL;
				hideMenu = true;
				DivMenu.Visible = false;
				TabMenu.Visible = false;
			}
			else
			{
				// Password Obsolete. Redirect to "Modify Password".
				if ((!xpApp.IsWindowsAuthentication) && (TheUser.IsPwdExpired) && (xpApp.LoginOption != TiLoginOptions.NoAuthentication))
				{
					useCase = "MyData.aspx?pwdcad=1";
				}
				else
				{
					// Use Case to autorun:
					useCase = xpString.ToString(ThePage.Request["startupTarget"]);
					// Only the value "1" hides the menu.
					hideMenu = xpString.ToString(ThePage.Request["hideMenu"]) == "1";
				}
			}

			// Autorun use case:
			if(useCase.Length > 0)
			{
				// desde aquí jalar la página que me pasan en el request:
				// Poco elegance pero evita que el usuario use la barra de direcciones para revisar el site:
				script.Append("  fxpApp.openUseCase('" + HttpUtility.JavaScriptStringEncode(useCase)  + "', 'OpenInWorkArea');\n");
			}


			// Here the menu is still rendered and only hidden with CSS, whereas for a temporary
			// user it is not rendered at all.
			if(hideMenu)
			{
				DivMenu.Style.Add("display","none");
			}
			if(TheUser.IsTemporalUser)
			{
				// Estaba dormido el menú:
				script.Append("  unLockMenuPanel();\n");
				script.Append("  TempUserIsLogged = true;");
			}
		}

		/*****************************************************************************/
		/* CreatePreloadImagesScript */
		/*****************************************************************************/
		private void CreatePreloadImagesScript(string aExtMask, StringBuilder aScript)
		{
			string
				imageBaseName;
			string[]
				Images;

			Images = System.IO.Directory.GetFiles(TheUser.ThemePathPhysical, aExtMask);
			foreach(string fileName in Images)
			{
				imageBaseName = System.IO.Path.GetFileName(fileName);
				aScript.Append("fxpApp.preLoadImage('" + TheUser.ThemePath + imageBaseName + "');\n");
			}
		}

 		/*****************************************************************************/
		/* FindStartupAction: */
		/*****************************************************************************/
		/* Search menu to execute. First try: OnSessionStart Event, second search in
		 * the querystring
		 */
		public string FindStartupAction(TxpOnSessionStart aOnSessionStart)
		{
			string
				rslt,
				transferControl;

			// Search Event:
			rslt = "";
			transferControl = "";
			if(aOnSessionStart != null)
			{
				// The handler may fill rslt with ready script, which wins, or name a menu key in
				// transferControl.
				aOnSessionStart(ref transferControl, ref rslt);
			}
			if(rslt != "")
			{
				return rslt;
			}
			if(transferControl.Length > 0)
			{
				string
					useCase;
				useCase = xpString.ToString(TheUser.Menus[transferControl]);
				if(useCase.Length > 0)
				{
					rslt = " fxpApp.openUseCase('" + useCase + "',  'OpenInWorkArea');";
				}
				else
				{
					// When the user has no such menu, the returned text is a message, not script.
					rslt = "Advertencia: se tenía la intención de autoejecutar el menú:" + 
						transferControl + 
						" pero el usuario firmado no tiene permisos. Si el usuario " + 
						"debería ver éste menú  hay que darle permisos. Si no lo deberia "+
						"de ver, hay que filtrarlo por código en el evento  OnSessionStart."; 
				}
				return rslt;
			}

			// Search QueryString:
			string
				f;
			// Slashes are doubled before the menu lookup.
			f = xpString.ToString(ThePage.Request["f"]).Replace("/", "//");
			if(f != "")
			{
				string[]
					action;
				// Only the text before the first '?' is the menu key, and only the part up to a
				// second '?' is appended. "Clients?id=5" looks up "Clients" and appends "?id=5".
				action = f.Split('?');
				if((action.Length > 0)&&(action[0] != ""))
				{
					string
						useCase;
					useCase = xpString.ToString(TheUser.Menus[action[0]]);
					if(action.Length > 1)
					{
						useCase = useCase + "?" + action[1];
					}
					rslt = " unLockMenuPanel(); fxpApp.openUseCase('" + 
						HttpUtility.JavaScriptStringEncode(useCase) + "',  'OpenInWorkArea');";
					return rslt;
				}
			}
			// With no event result and no "f" parameter, the result is an empty string.
			return "";
		}

 		/*****************************************************************************/
		/* DoLogout */
		/*****************************************************************************/
		public void DoLogout()
		{
			TheUser.Logout(true);
		}
	}
}
