/*
 * Defines the controls that a TxpDlgGetData dialog renders. Each control registers itself with its
 * dialog when constructed. It then takes part twice in building the page: CreateHTML writes its
 * form markup, and WriteSetVisualControlValue writes the script that collects its value. The
 * checklist control loads its items from a SQL query, sorts them by displayed text and renders one
 * checkbox per item.
 */
namespace Brivivio.UI {
	using System;
	using System.Web;
	using System.Data;
	using System.Text;
	using System.Collections;
	using Brivivio.Foundation;
	using Brivivio.BusinessMetaObjects;
	
	
	/// <summary>
	/// Summary description for GetData.
	/// </summary>
	public class TxpDlgVisualControl {
		public string ID;
		public string Prompt;
		public TiVisualControl Kind;
		public string Value;
		public TxpDlgGetData dlg;
		public int Left;
		public int Top;
		public int Width;
		public int Height;
		public int Cols;
		public int Rows;
		
		/// <summary>
		/// Defaults are 50 columns by 5 rows and 200×25 at (5,5). A repeated ID overwrites the
		/// CtrlsFastLst entry, while both controls stay in Ctrls.
		/// </summary>
		public TxpDlgVisualControl(TxpDlgGetData aDlg, string aID, TiVisualControl aKind) {
			this.Kind = aKind;
			this.dlg = aDlg;
			this.ID = aID;
			dlg.Ctrls.Add(this);
			dlg.CtrlsFastLst[aID] = this;
			this.Cols = 50;
			this.Rows = 5;
			this.Left = 5;
			this.Top = 5;
			this.Height = 25;
			this.Width = 200;
		}
		
		/// <summary>
		/// The base class emits no markup; subclasses add their own table rows.
		/// </summary>
		public virtual void CreateHTML(StringBuilder aSB) {
		}
		
		public virtual void WriteSetVisualControlValue(StringBuilder aSB) {
			// For ID "note" this writes Values.push('note=' +
			// document.getElementById('note').value);
			aSB.Append("Values.push('" + this.ID + "=' + document.getElementById('" + this.ID + "').value);\n");
		}
		
	}//class
	
	
	public class TxpDlgVCMemo : TxpDlgVisualControl {
		public TxpDlgVCMemo(TxpDlgGetData aDlg, string aID) : base(aDlg, aID, TiVisualControl.Memo) {
		}
		
		public override void CreateHTML(StringBuilder aSB) {
			aSB.Append("<tr>\n");
			aSB.Append("<td>\n");
			aSB.Append(this.Prompt + "<br>\n");
			aSB.Append("</td>\n");
			aSB.Append("</tr>\n");
			
			aSB.Append("<tr>\n");
			aSB.Append("<td>\n");
			
			aSB.Append(string.Format("<textarea id='{0}' name='{0}' cols='{1}' rows='{2}'></textarea>\n", this.ID,this.Cols,this.Rows));
			aSB.Append("</td>\n");
			aSB.Append("</tr>\n");

		}//CreateHTML
	}//class

	
	public class TxpDlgVCCheckList : TxpDlgVisualControl {
		
		public string SQL2GetData;
		public string FieldNameForShowInUI;
		public string FieldNameForValue;
		
		ArrayList Data = new ArrayList();
		
		public TxpDlgVCCheckList(TxpDlgGetData aDlg, string aID) : base(aDlg, aID, TiVisualControl.Memo) {
		}
		
		public override void CreateHTML(StringBuilder aSB) {
			TxpCheckListItem item;
			for(int i = 0; i < this.Data.Count; i++) {
				item = (TxpCheckListItem) this.Data[i];
				aSB.Append("<tr>\n");
				aSB.Append("<td colspan=2>\n");
				// Checkbox IDs are the control ID plus the item index, such as "tags_0" and
				// "tags_1". Values and labels are HTML-encoded.
				aSB.Append(string.Format("<input id='{0}' name='{0}' type='checkbox' value=\"{1}\"><label for='{0}'>{2}</label>\n",
					this.ID + "_" + i.ToString(),
					HttpUtility.HtmlEncode(item.Value),
					HttpUtility.HtmlEncode(item.UIText)));
				aSB.Append("</td>\n");
				aSB.Append("</tr>\n");
			}
		}

		public override void WriteSetVisualControlValue(StringBuilder aSB) {
			
			string controlID;

			TxpCheckListItem item;
			for(int i = 0; i < this.Data.Count; i++) {
				item = (TxpCheckListItem) this.Data[i];
				controlID = this.ID + "_" + i.ToString();
				aSB.Append(string.Format("var el_{0}=document.getElementById('{0}');\n", controlID));
				// Only checked boxes push an entry, so an empty selection contributes nothing to
				// Values.
				aSB.Append(string.Format("if (el_{0}.checked) Values.push('{0}={1}');\n",controlID, EncodeJsString(item.Value)));
			}
		}

		private static string EncodeJsString(string aText) {
			StringBuilder sb = new StringBuilder(aText.Length);
			foreach (char c in aText) {
				if (c < 128 && (char.IsLetterOrDigit(c) || c == ' ' || c == '_' || c == '-' || c == '.' || c == ',')) {
					sb.Append(c);
				}
				else {
					sb.Append("\\u" + ((int) c).ToString("x4"));
				}
			}
			return sb.ToString();
		}

		public void GetData(TxpClass aClass) {
			DataSet ds;
		
			// Only the first table of the query result is read.
			ds = aClass.DBCx.LoadDataSet(this.SQL2GetData);
			
			foreach(DataRow r in ds.Tables[0].Rows) {
				this.Data.Add(new TxpCheckListItem(Brivivio.Foundation.xpString.ToString(r[this.FieldNameForValue],"---"), 
					Brivivio.Foundation.xpString.ToString(r[this.FieldNameForShowInUI],"---")));
			}
			// Sorting by UIText fixes the indexes used in the checkbox IDs, so posted IDs refer to
			// sorted positions. Data is never cleared, so a second call appends duplicates.
			this.Data.Sort(new TxpCheckListItemComparer());
		}
	
	}//class
	
	class TxpCheckListItemComparer : System.Collections.IComparer {

		public int Compare(object x, object y) {
			// String.CompareTo compares using the current culture.
			return ((TxpCheckListItem) x).UIText.CompareTo(((TxpCheckListItem) y).UIText);
		}
	}

	//solo usado en TxpDlgVCCheckList
	class TxpCheckListItem {
		public string Value;
		public string UIText;
		
		internal TxpCheckListItem(string aValue, string aUIText) {
			this.Value = aValue;
			this.UIText = aUIText;
		}
	}
}
