/*
 * Builds a server-side data-entry dialog and ties it to the user's session. A caller gets a dialog
 * through xpDlgGetDataManager.InitDialog, adds controls with CreateMemo or CreateCheckList, and
 * sets the title and response delegate. It then calls CreateDialog, which fills an HTML template
 * through macro replacement and writes the result to the custom-dialogs folder.
 * GetCmdForClientSideToShowDialog then yields the command that makes the client open that file.
 * When the client posts back, the manager finds the dialog again in SessionData under "dlgGD_"
 * plus its ID and hands the posted values to the response delegate.
 */
namespace Brivivio.UI {
	using System;
	using System.Collections;
	using System.Data;
	using System.Text;
	using Brivivio.Foundation;
	using Brivivio.BusinessMetaObjects;
	
	
	/// <summary>
	/// Summary description for GetData.
	/// </summary>
	public sealed class TxpDlgGetData {
		public string ID;					//dialog id
		public string Title; 				//dialog title
		/// <summary>
		/// Ctrls keeps creation order, which is also rendering order; CtrlsFastLst maps control ID
		/// to control. The control constructors fill both lists, not this class.
		/// </summary>
		public ArrayList Ctrls;				//visual controls
		public Hashtable CtrlsFastLst;		//fast list of visual controls
		public TxpResponseMethodDelegate ResponseMethod;	//metodo que procesa la respuesta del formulario
		public int Left;			//dialog coords
		public int Top;
		public int Width;
		public int Height;
		public TxpUser TheUser;
		
		public TxpDlgGetData(TxpUser aUser, string aID) {
			this.ID = aID;
			this.TheUser = aUser;
			// Registering under "dlgGD_" + ID lets xpDlgGetDataManager find this same instance on
			// later requests. A newer dialog with the same ID replaces it.
			this.TheUser.SessionData["dlgGD_" + this.ID] = this;
			this.Ctrls = new ArrayList();
			this.CtrlsFastLst = new Hashtable();
			

		}
		
		public void SetTitle(string aTitle) {
			this.Title = aTitle;
		}
		
		public void ResetControls() {
			this.Ctrls.Clear();
			this.CtrlsFastLst.Clear();
		}
		
		/// <summary>
		/// Width and Height are set only by CreateDialog, so calling this first sends zeros. With
		/// the defaults the payload ends in "&gt;-1&gt;-1&gt;450&gt;250".
		/// </summary>
		public string GetCmdForClientSideToShowDialog() {
			string msg;
			msg = "opndlg~";
			return TxpClass.FormatCommandResponse(msg, String.Format("{0}>{1}>{2}>{3}>{4}",
				this.FileNameVirtual,	this.Left, this.Top, this.Width, this.Height));
		}
		

		//Methods to create visualControls
		public void CreateMemo(string aID, string aPromptText) {
			// The control constructor already adds the control to this dialog's lists, so no
			// explicit add is needed.
			TxpDlgVisualControl L = new TxpDlgVCMemo(this, aID);
			L.Prompt = aPromptText;
		}

		public void CreateCheckList(TxpClass aClass, string aID, string aPromptText, 
			string aSQL2GetData, string aFieldNameForValue, string aFieldNameForShowInUI) {
			
			// The query and field names must be assigned before GetData, which runs the query at
			// once and fills the item list.
			TxpDlgVisualControl L = new TxpDlgVCCheckList(this, aID);
			L.Prompt = aPromptText;
			
			((TxpDlgVCCheckList)L).SQL2GetData = aSQL2GetData;
			((TxpDlgVCCheckList)L).FieldNameForValue = aFieldNameForValue;
			((TxpDlgVCCheckList)L).FieldNameForShowInUI = aFieldNameForShowInUI;
			((TxpDlgVCCheckList)L).GetData(aClass);
		}
		
		public void SetResponseMethod(TxpResponseMethodDelegate aResponseMethodDelegate) {
			this.ResponseMethod = aResponseMethodDelegate;
		}
		
		public string FileName {
			get {
				return xpApp.PathCustomDialogs + this.ID + ".htm";
			}
		}

		public string FileNameVirtual {
			get {
				return xpApp.PathCustomDialogsVirtual + this.ID + ".htm" + "?dum=3";
			}
		}
		
		public void CreateDialog() {
			this.CreateDialog(-1, -1, -1, -1);
		}
		

		/// <summary>
		/// Passing -1 for width or height selects the default size of 450 by 250. Left and Top are
		/// stored as given, -1 included.
		/// </summary>
		public void CreateDialog(int aLeft, int aTop, int aWidth, int aHeight) {
			this.Left = aLeft;
			this.Top = aTop;
			if (aWidth != -1) {
				this.Width = aWidth;
			}
			else {
				this.Width = 450;
			}
			if (aHeight != -1) {
				this.Height = aHeight;
			}
			else {
				this.Height = 250;
			}
			
			
			// The file is written only when impersonation starts; otherwise nothing is written and
			// no error is raised. The finally block reverts impersonation even if writing throws.
			if (TheUser.FullPermissionLogin.ImpersonateNow()) {
				try {
					//create directory
					Brivivio.foundation.sydanoOSFiles.createDir(xpApp.PathCustomDialogs);
					
					//create file PathCustomDialogs+aDlgID+".htm"
					bool IsDebugVersion = xpApp.IsDebugVersion;
				
					this.CreateHTMLFile();
				}
				finally {
					TheUser.FullPermissionLogin.Undo();
				}
			}
		}//createDialog
			

			
		
		private void CreateHTMLFile() {
			string HTML = xpString.ReadStringFromFile(xpApp.PathCustomDialogsTemplate + "dlgGetDataTemplate.htm");
			
			//handle macros
			TxpMacroParser parser = new TxpMacroParser(this);
			// Every macro found in the template is routed to ReplaceMacro.
			parser.RegisterDefaultReplacementMethod(new MethodToGetAStringToReplaceAMacro(this.ReplaceMacro));
			parser.ReplaceMacros(ref HTML);

			//writte file
			xpString.WriteStringToUTF8File(HTML, this.FileName);
		}
		
		public string ReplaceMacro(object aSender, string aMacro) {
			string macro;

			macro = aMacro;
		
			if (macro == "DialogTitle") {
				return this.Title;
			}
			else if (macro == "UserThemePath"){
				return this.TheUser.ThemePath;
			}
			else if (macro == "DialogControls") {
				return CreateVisualControls();
			}
			else if (macro == "DialogID") {
				return this.ID;
			}
			else if (macro == "WriteSetVisualControlsValues") {
				return this.WriteSetVisualControlsValues();
			}
			else {
				// Unrecognised macro names are replaced by this marker text, so they remain
				// visible in the generated page.
				return "----NO----";
			}
		}//ReplaceMacro
		
		//escribe el codigo de JS que extrae los valores del formulario HTML
		private string WriteSetVisualControlsValues() {
			StringBuilder sb = new StringBuilder();
			// Each control appends JavaScript that pushes its "id=value" pairs onto a Values array
			// used by the page script.
			foreach(TxpDlgVisualControl v in this.Ctrls) {
				v.WriteSetVisualControlValue(sb);
			}
			return sb.ToString();
		}
		
		private string CreateVisualControls() {
		
			StringBuilder sb = new StringBuilder();
		
			sb.Append("<form name='form1' id='form1'>\n");
			sb.Append("<table>\n");
			//Init Dialog HTML
			foreach(TxpDlgVisualControl v in this.Ctrls) {
				v.CreateHTML(sb);
			}
			
			//add space to insert buttons
			sb.Append("<tr style='height:20px;'>\n");
			sb.Append("  <td>&nbsp;\n");
			sb.Append("  </td>\n");
			sb.Append("</tr>\n");
			
			CreateDialogButtons(sb);

			sb.Append("</table>\n");
			sb.Append("</form>\n");

			return sb.ToString();

		}
		
		private void CreateDialogButtons(StringBuilder aSB) {
			aSB.Append("<tr>\n");
			aSB.Append("<td align='right'>\n");
			aSB.Append("  <table>\n");
			aSB.Append("		<tr>\n");
			aSB.Append("			<td>\n");
			aSB.Append("				<span id='cmdOK' class='cmdsysDialogButtonNormal' onmousemove='fxpApp.dialogButtonToHighlight(this);'\n");
			// OK calls the page function processDialogResponse(). Cancel only closes the window
			// and sends nothing.
			aSB.Append("					onmouseout='fxpApp.dialogButtonToNormal(this);' onclick='processDialogResponse();'>\n");
			aSB.Append("					<img src='" + this.TheUser.ThemePath + "icoOK.gif' align='absMiddle'>\n");
			aSB.Append("					" + this.TheUser.GetResString("DlgOK"));
			aSB.Append("			</span>\n");

			aSB.Append("			</td>\n");
			aSB.Append("			<td>\n");
			aSB.Append("				<span id='cmdCancel' class='cmdsysDialogButtonNormal' onmousemove='fxpApp.dialogButtonToHighlight(this);'\n");
			aSB.Append("					onmouseout='fxpApp.dialogButtonToNormal(this);' onclick='window.close();'>\n");
			aSB.Append("					<img src='" + this.TheUser.ThemePath + "icoCancel.gif' align='absMiddle'>\n");
			aSB.Append("					" + this.TheUser.GetResString("DlgCancel"));
			aSB.Append("			</span>\n");
			aSB.Append("			</td>\n");
			aSB.Append("		</tr>\n");
			aSB.Append("	  </table>\n");
			aSB.Append("</td>\n");
			aSB.Append("</tr>\n");
		}
		
		public string ProcessDialogResponse(Hashtable aData) {
			if (this.ResponseMethod != null) {
				return this.ResponseMethod(aData);
			}
			else {
				// Without a delegate, the client receives an error text starting with "ERR-"
				// instead of a result.
				return "ERR-No hay metodo que procese al dialogo.";
			}
		}
		
	}//class


	/// <summary>
	/// Gives static access to the dialogs stored in each user's SessionData.
	/// </summary>
	public sealed class xpDlgGetDataManager {
		/// <summary>
		/// Thread-static field: it holds the last dialog initialised on the current thread.
		/// </summary>
		[ThreadStatic]
		public static TxpDlgGetData dlg;
		
		public static void InitDialog(TxpUser aUser, string aDlgID) {
			
			// An existing dialog with this ID is reused, but its controls are always cleared, so
			// each initialisation starts empty.
			dlg = aUser.SessionData["dlgGD_" + aDlgID] as TxpDlgGetData;
			if (dlg == null) {
				dlg = new TxpDlgGetData(aUser, aDlgID);
			}
			dlg.ResetControls();
		}
		
		public static string ProcessDialogResponse(TxpUser aUser, string aDlgID, System.Collections.Hashtable aData) {
			TxpDlgGetData d;
			// Relies on the dialog having been stored in the session by its constructor during an
			// earlier request.
			d = aUser.SessionData["dlgGD_" + aDlgID] as TxpDlgGetData;
			return d.ProcessDialogResponse(aData);
		}
		
	}

}
