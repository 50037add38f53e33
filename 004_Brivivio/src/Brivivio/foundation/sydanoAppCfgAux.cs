namespace Brivivio.foundation {
	using System;
	using System.IO;
	using System.Web.UI;

	public static class sydanoAppCfgAux {
		public static string getPathTemp(string aExeName) {
			DateTime now = DateTime.Now;
			long lTicks = now.Ticks;
			string strTicks = lTicks.ToString();
			// Only the last three tick digits name the folder, so there are at most 1000 distinct
			// names; ticks ending in ...4821 give "bx821\".
			string pathUnique = "bx" + strTicks.Substring(strTicks.Length - 3) + "\\";
			return Path.GetTempPath() + pathUnique;
		}
	}

	public class TbaxAppWebSimple {
		// global paths handling:
		public string pathRoot;
		public string pathAppData;
		public string pathConfig;
		public string pathSettings;
		// For string tables dll:
		public string pathGUITemplates;

		public readonly TbaxSettings settings = new TbaxSettings();

		#region initialization

		public TbaxAppWebSimple(Page aPage) {
			/// Este string es el que se debe pasar en Page.MapPath("~")
			///		Eg: <i>this.pathRoot = Page.MapPath("~");</i>
			this.pathRoot = sydanoDQA.assurePath(aPage.MapPath("~"));
			// The derived folders end with a backslash so file names such as settings.ini can be
			// appended directly.
			this.pathAppData = this.pathRoot + "App_Data\\";
			this.pathConfig = this.pathAppData;
			this.pathSettings = this.pathAppData;
			this.pathGUITemplates = this.pathAppData + "templates\\";
			
			sydanoAppCfg.setPathsForSimpleWebApp(this.pathRoot, this.pathAppData);

			settings.loadFromFile(pathSettings + "settings.ini");
		}

		#endregion

		public void dispatchFileToClient(Page aPage, string aFileName, string aMimeType, string aClientSideFileName, bool aDeleteFile = true) {
			aPage.Response.Clear();
			aPage.Response.ContentType = aMimeType;
			aPage.Response.AddHeader("content-disposition", "attachment;filename=" + aClientSideFileName);
			aPage.Response.WriteFile(aFileName);
			aPage.Response.Flush();
			// The file is deleted before Response.End, because in classic ASP.NET End aborts the
			// thread and code after it does not run.
			if (aDeleteFile) File.Delete(aFileName);
			aPage.Response.End();
		}
	}

}
