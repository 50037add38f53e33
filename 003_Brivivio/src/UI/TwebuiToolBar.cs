/*
 * Builds the HTML and startup JavaScript of a command toolbar for a class view. Commands are
 * pipe-separated spec strings, first loaded from a per-profile config file and then added or
 * removed through the Add methods and DeleteCommand. CreateGUIOn walks the list and lets
 * DrawButton skip commands the user's directives deny. For each remaining command it writes one
 * placeholder cell into the host's InnerHtml and one addButton call into a createToolBar() script.
 * Commands ending in "Special" go to a collapsable-tabs row, which is emitted only when
 * IncludeCollapsableTabs is set.
 */
namespace Brivivio.UI {
	using System;
	using System.Text;
	using System.Collections;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Brivivio.BusinessMetaObjects;
	using Brivivio.Foundation;
	
	
	/// <summary>
	/// Sumarizes the toolbar.
	/// </summary>
	public sealed class TwebuiToolBar {

		/// <summary>
		/// These are the field positions in a command spec
		/// "id|image|permission|kind|execCode|special" after splitting on '|'.
		/// </summary>
		const int cId = 0;
		const int cImage = 1;
		const int cPermission = 2;
		const int cKind = 3;
		const int cExecCode = 4;
		const int cIsSpecialBtn = 5;
		private TxpClass TheClass;
		public ArrayList Commands = new ArrayList();
		
		private StringBuilder Text;
		private StringBuilder JSScript;
		
		private string CmdId;        //actual command id
		public bool IncludeCollapsableTabs;
		
		
		private int CntSep = 0;
		/// <summary>
		/// A profile of "Grid" loads PathAppConfig + "guiToolBarGrid.config" into Commands.
		/// </summary>
		public TwebuiToolBar(TxpClass aClass, string aProfile) {
			TheClass = aClass;
			
			//Load commands
			xpCollectionManager.LoadFromFile(this.Commands, Brivivio.Foundation.xpApp.PathAppConfig + "guiToolBar" + aProfile+ ".config");
			
		}
		
		public void AddSeparator(string aId) {
			CntSep++;
			// A "-" in the permission field marks the entry as a separator, which DrawButton shows
			// without a permission check.
			Commands.Add("cmdSep" + aId + @"|icoToolBarSeparator.gif|-");

		}
		
		public void AddCommand(string aID, string aImage, string aSecurityDirective) {
			// The trailing '|' leaves kind and exec code empty, so DrawButton falls back to the
			// default exec code.
			Commands.Add(aID + "|" + aImage + "|" + aSecurityDirective + "|");
		}
		
		public void AddCommand(string aID, string aImage, string aSecurityDirective, string aExecCommand) {
			
			Commands.Add(aID + "|" + aImage + "|" + aSecurityDirective + "||" +aExecCommand);
		}
		
		public void AddSpecialCommand(string aID, string aImage, string aSecurityDirective) {
			// The sixth field makes the entry end in "Special", so it is drawn in the
			// collapsable-tabs row instead of the command bar.
			Commands.Add(aID + "|" + aImage + "|" + aSecurityDirective + "|||Special");
		}
		
		public void AddClassCommand(string aID, string aCaption, string aImage, string aSecurityDirective) {
			
			// The "cc_" prefix makes DrawButton take the caption and hint from the class's own
			// command with this ID.
			Commands.Add("cc_" + aID + "|" + aImage + "|" + aSecurityDirective  + "|");
		}
		
		public void AddClassCommand(string aID, string aCaption, string aImage, string aSecurityDirective, string aExecCode) {

			Commands.Add("cc_" + aID + "|" + aImage + "|" + aSecurityDirective  + "||" + aExecCode);
		}
		
		public void DeleteCommand(string aCommand) {
			// Matches by prefix and removes only the first match, so "cmdSave" would also remove
			// an earlier "cmdSaveAs".
			for (int i = 0; i < this.Commands.Count; i++){
				if (Brivivio.Foundation.xpString.ToString(this.Commands[i]).StartsWith(aCommand)) {
					this.Commands.RemoveAt(i);
					break;
				}
			}
		}
		
		
		/// <summary>
		/// Create the GUI in to the aHost control div
		/// </summary>
		/// <param name="aHost"></param>
		public void CreateGUIOn(HtmlGenericControl aHost) {
			//Register the javascript library
			Brivivio.Foundation.xpApp.ThePage.RegisterClientScriptBlock("CommandBarGridScripts","<script language=\"javascript\" src=\"" + TheClass.TheUser.PathClientScriptsVirtual + "cmdBar.js\"></script>\n");
			
			//HTML GUI
			Text = new StringBuilder ("\n", 4096);
			
			
			//create the js script that defines the commandBar object
			JSScript = new StringBuilder(
				"<script>\n" +
				"function createToolBar(){\n" +
				"  fxpCommandBar = new TfxpCommandBar();\n" +
				"  fxpTheClass.commandBar = fxpCommandBar;"+
				"  fxpCommandBar.imagesVirtualPath = '" +  TheClass.TheUser.ThemePath + "';\n" +
				"  fxpCommandBar.imagesAppVirtualPath = '" +  TheClass.TheUser.PathCultureResourcesVirtual + "';\n" +
				"  fxpCommandBar.beginConstruction();\n",
				4096);
					
			

			Text.Append("\n" +
				
					"<div id='divCommandBar' class='cmdsysCommandBarFrame' style='display:block;'>\n" +
					"  <table cellspacing=0>\n" +
					"    <tbody>\n" +
					"      <tr>\n" +
					"		<td id='cmdBarHandle' class='cmdsysButtonNormal' style='height:20px;width:5px;'>\n" +
					"		<img src='" + TheClass.TheUser.ThemePath + "icoToolBarHandler.gif'>\n" +
					"		</td>\n");

			// Normal commands are drawn first, in list order; special ones go only into the tabs
			// row further down.
			for (int i = 0; i < Commands.Count; i++) {
				if (!((string) Commands[i]).EndsWith("Special")) {
					DrawButton((string) Commands[i]);
				}
			}
			
			Text.Append(	"		</tr>\n" +
							"	</tbody>\n" +
							"	</table>\n" +
							"</div>\n");

			// Without the tabs row, special commands are not drawn at all and the script hides the
			// tabs.
			if (this.IncludeCollapsableTabs) {
				Text.Append(
					"<div id='divCollapsableTabs' class='tabsCollapsable' style='display:block;' >\n" +
					"  <table cellspacing=0>\n" +
					"	 <tbody>\n" +
					"	   <tr id='tabsCollapsable'' class='tabsCollapsable'>\n");
				for (int i = 0; i < Commands.Count; i++) {
					if (((string) Commands[i]).EndsWith("Special")) {
						DrawButton((string) Commands[i]);
					}
				}
				
				Text.Append(
					"	   </tr>\n" +
					"	 </tbody>\n" +
					"  </table>\n" +
					"</div>\n");
			}
			else {
					//hide the collapsabletabs
				JSScript.Append("  fxpCommandBar.setCollapsableTabsVisible(false);\n");
			}
	
			JSScript.Append("  fxpCommandBar.setShowCaptions(false);\n");
			JSScript.Append("  fxpCommandBar.endConstruction();\n");
			// The Save and Cancel buttons and the post-changes separator start hidden once
			// construction ends.
			JSScript.Append("  fxpCommandBar.hideButton('cmdSave');\n");
			JSScript.Append("  fxpCommandBar.hideButton('cmdCancel');\n");
			JSScript.Append("  fxpCommandBar.hideButton('cmdSepPostChanges');\n");
			JSScript.Append("};\n");
			
			
			//Add the HTML code to the host control
			aHost.InnerHtml = Text.ToString();
			
			// The closing tag comes after the function body, so the registered startup block is a
			// complete script element.
			JSScript.Append("  </script>\n");
			
			//Add the javascript code to the document
			aHost.Page.RegisterStartupScript("CreateCommandBar", JSScript.ToString());
			
			
		}
		
		
		/// <summary>
		/// Draw button for this 
		/// </summary>
		/// <param name="CmdSpec">text with the spec of this button</param>
		private void DrawButton(string CmdSpec) {
			//Generate the HTML of the command for this button in the interface
			string [] CmdArgs;
			
			// Padding guarantees indexes 0 to 5 exist whenever the spec has at least two fields.
			// "id|img" becomes six fields, the last four empty, and AddCommand's "a|b|c|" becomes
			// eight.
			CmdSpec = CmdSpec + "||||";
			CmdArgs = CmdSpec.Split('|');
			bool isSeparator = (CmdArgs[cPermission] == "-"); 
			bool bShow;
			if (!isSeparator && CmdArgs[cPermission] != "") {
				// The permission may hold a {0} placeholder filled with the class ID. "edit_{0}"
				// for class "Orders" asks for directive "edit_Orders".
				bShow = TheClass.TheUser.GetBoolDirectiveVal(string.Format(CmdArgs[cPermission],TheClass.ClassID));
			}
			else {
				bShow = true;
			}

			if (bShow) {

				this.CmdId = CmdArgs[cId];

				string strIsClassCmd;

				TxpCommandDef Cmd = null;
				// For "cc_save", the class command "save" is looked up. If none is found, Cmd
				// stays null and resource strings are used, as for normal commands.
				if (CmdId.StartsWith("cc_")) {
					strIsClassCmd = "true";
					Cmd = TheClass.GetCommandById(CmdId.Substring(3));
				}
				else {
					strIsClassCmd = "false";
				}
			
				string hint,caption;
				hint = "";
				caption = "";
				
				if (!isSeparator) {
					if (Cmd != null) {
						caption = Cmd.Caption;
						hint = Cmd.Hint;
					}
					else {
						// The resource string keyed by the command ID serves as both hint and
						// caption.
						hint = TheClass.TheUser.GetResString(this.CmdId);
						caption = hint;
					}
				}

				// The cell starts hidden, and its image src and caption span are left empty here.
				// Only the IDs CmdId, CmdId+"Image" and CmdId+"Caption" are written; the image
				// name and caption go to addButton instead.
				Text.Append("<td id='" + this.CmdId + "'" + " style='display:none;'>\n"); 
				//agrega tabla para lograr el visual del botón seleccionado.
				if (CmdArgs[cIsSpecialBtn].Length==0){
					Text.Append("	<img  id='" + this.CmdId + "Image' src=''>\n");
					if (!isSeparator) {
						Text.Append("	<span id='" + this.CmdId + "Caption' class='cmdsysButtonCaption'>\n");
						Text.Append("	</span>\n");
					}
				}else{
					Text.Append("	<table><tr>\n");
					Text.Append("	<td style='width:20px'>\n");
					Text.Append("	<img  id='" + this.CmdId + "Image' src=''>\n");
					Text.Append("	</td>\n");
					if (!isSeparator) {
						Text.Append("	<td>\n");
						Text.Append("	<span style='padding:0px 0px 0px 0px; width:100px;' id='" + this.CmdId + "Caption' class='cmdsysButtonCaption' >\n");
						Text.Append("	</span>\n");
						Text.Append("	</td>\n");
					}
					Text.Append("	</tr></table>\n");
				
				}
				Text.Append("</td>\n");
				string isType3;
				isType3 = "false";
				if (!isSeparator) {
					// Only kind "switch" makes the seventh addButton argument true.
					if (CmdArgs[cKind] == "switch") {
						isType3 = "true";
					}
				}
			
				string IsSepC = "false";
				if (isSeparator) {
					IsSepC = "true";
				}

				string exec_code;
				// The exec code is written unquoted into the call, so it must be a script
				// expression; the default is fxpTheVisualControl.execCommand.
				if (CmdArgs[cExecCode] != "") {
					exec_code = CmdArgs[cExecCode];
				}
				else {
					exec_code = "fxpTheVisualControl.execCommand";
				}
				
				string isSpecialBtn="false";
				if (CmdArgs[cIsSpecialBtn].Length>0) {
					isSpecialBtn="true";
				}

				// The arguments are id, caption, image file, exec code and hint, followed by four
				// booleans: class command, switch, separator and special.
				JSScript.AppendFormat("  fxpCommandBar.addButton(\"{0}\", \"{1}\", \"{2}\", {3}, \"{4}\", {5}, {6}, {7}, {8});\n", 
								  CmdId, caption, CmdArgs[cImage], exec_code, hint, strIsClassCmd, isType3, IsSepC, isSpecialBtn); 
			}

		}//private DrawButton
		
		/// <summary>
		/// Appends to Text and JSScript, so it can only run while CreateGUIOn is building them.
		/// </summary>
		private void DrawCollapsableTab(string aId, string aCaption, string aImage, string aFuncToCall) {
			//HTML
			this.Text.Append("<td id='" + aId + "'>\n");
			Text.Append("	<table style='height:10px;' cellpadding=0 cellspacing=0>\n");
			Text.Append("		<tr style='height:5px;'>\n");
			Text.Append("		  <td class=cmdsysCollapsableTabsCaption>\n");
			Text.Append("			<img  id='" + aId + "ImageIni'\n");
			Text.Append("				src='" + TheClass.TheUser.ThemePath + "tabs/helpTabIniNormal.gif'>\n");
			Text.Append("		  </td>\n");
			Text.Append("		  <td id='" + aId + "ImageMid' class=cmdsysCollapsableTabsCaption style='background.image:url(" + TheClass.TheUser.ThemePath + "tabs/helpTabMidNormal.gif);'>\n");
			Text.Append(aCaption);
			Text.Append("		  </td>\n");
			Text.Append("		  <td class=cmdsysCollapsableTabsCaption>\n");
			Text.Append("			<img  id='" + aId + "ImageEnd'\n");
			Text.Append("				src='" + TheClass.TheUser.ThemePath + "tabs/helpTabEndNormal.gif\n");
			Text.Append("		  </td>\n");
			Text.Append("		</tr>\n");
			Text.Append("	</table>\n");
			Text.Append("</td>\n");
			
			//JS
			this.JSScript.AppendFormat("  fxpCommandBar.addTab(\"{0}\", \"{1}\", \"{2}\", {3});\n", aId, aCaption, aImage, aFuncToCall);
			
		}
		
		
	}//TwebuiToolBar
	
}
