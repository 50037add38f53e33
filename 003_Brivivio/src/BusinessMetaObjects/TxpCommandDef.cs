using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Web.UI;

using Brivivio.Foundation;

namespace Brivivio.BusinessMetaObjects
{
	#region class TxpCommandDef
	public class TxpCommandDef
	{

		//---------------------------------------------------
		//Datos
		//---------------------------------------------------
		public TxpClass				TheClass			;
		public string				_ModelID			;
		public string				NameUI				;
		public string				MethodName			;
		public bool					VisibleByDesign		;
		public int					PosIdx				;
		public TxpCommandDelegate	TheCommand			;
		private string              _Caption            = String.Empty;
		private bool				_VisibleBySec		;
		public string				Hint				;
		public string				ConfMsg				;
		public string				Image				;
		public bool				    NeedConfirmation	= false;
		public bool				    NeedRecords			= false;
		//---------------------------------------------------
		//Propiedades
		//---------------------------------------------------
		public string Caption
		{
			get 
			{
				// An empty caption triggers the resource lookup, which also overwrites Hint,
				// ConfMsg and Image. If no caption resource exists it stays empty and the lookup
				// repeats on every read.
				if (_Caption.Length == 0) 
				{
					SearchYourResStrings();
				}
				return _Caption;
			}
			set {_Caption = value;}
		}

		public bool Visible
		{
			get { return VisibleByDesign && _VisibleBySec; }
		}
        public StringCollection ParentsModelIDs;
        public string ModelID
        {
            get { return _ModelID;  }
            set
            {
                // Every assignment appends to ParentsModelIDs instead of replacing, and the
                // resource and image lookups scan that list from the end, so the most recently set
                // ID is tried first. The security flag is recomputed from the user's "CanExecCmd_"
                // directive for the new ID, so TheClass.TheUser must already be set.
                _ModelID = value;
                ParentsModelIDs.Add(_ModelID);
                _VisibleBySec = TheClass.TheUser.GetBoolDirectiveVal("CanExecCmd_" + _ModelID);
            }
        }

        //---------------------------------------------------
        // Estilo CSS y atributos HTML del boton que lo ejecuta
        // en el from
        //---------------------------------------------------
        public CssStyleCollection TmpFormBtnStyle;
        public System.Web.UI.AttributeCollection TmpFormBtnAttrs;

		//---------------------------------------------------
		//Metodos
		//---------------------------------------------------
		public TxpCommandDef(	TxpClass aClass, string aModelID, string aNameUI, 
								string aMethodName, string aImageName, bool aNeedConfirmation, 
								bool aNeedRecords, TxpCommandDelegate aCmdDelegate)
		{
			TheClass             = aClass;
			// Must be created before ModelID is assigned below, because the ModelID setter appends
			// to this list.
			ParentsModelIDs      = new StringCollection();
			ModelID              = aModelID;
			NameUI               = aNameUI;
			MethodName           = aMethodName;
			TheCommand           = aCmdDelegate;
			VisibleByDesign		 = true;
			PosIdx               = 0;

			NeedConfirmation     = aNeedConfirmation;
			NeedRecords          = aNeedRecords;
			Image                = aImageName;
		}

		/// <summary>
		/// Example: MethodName "Save", no confirmation and records needed gives
		/// fxpTheVisualControl.execClassCommand("Save", false, "",true);
		/// </summary>
		public string GetJavaScriptExecutionCode()
		{
			string result = 
				"fxpTheVisualControl.execClassCommand(\"" + 
				MethodName + 
				"\", ";
			if (NeedConfirmation)
			{
				result = result + "true, \"";
				result += ConfMsg+ "\", ";
			}
			else
			{
				result = result + "false, \"\",";
			}
			if (NeedRecords)
			{
				result = result + "true";
			}
			else
			{
				result = result + "false";
			}
			result = result + ");";
			return result;
		}
		/// <summary>
		/// Keys with the OpW Id appended are tried before the plain ones, e.g. prefix "cc_hint["
		/// with ID "Save" gives the plain key "cc_hint[Save". A result with no space goes through
		/// SeparateCapitalizedWords.
		/// </summary>
		private string SearchResourceString(string aResStrName)
		{
			string v;
			int i;
			int j;

			if (TheClass.OpW != null)
			{
                for (i = ParentsModelIDs.Count-1; i > -1; i--)
                {
                    v = ParentsModelIDs[i] + "." + TheClass.OpW.Id;
                    string s = TheClass.TheUser.GetResString(aResStrName + v);
                    if (s.Length > 0)
                    {
                        if (s.IndexOf(' ') == -1)
                            xpString.SeparateCapitalizedWords(ref s);
                        return s;
                    }
                }
			}
            for (j = ParentsModelIDs.Count-1; j > -1; j--)
            {
                string s = TheClass.TheUser.GetResString(aResStrName + ParentsModelIDs[j]);
                if (s.Length > 0)
                {
                    if (s.IndexOf(' ') == -1)
                        xpString.SeparateCapitalizedWords(ref s);
                    return s;
                }
            }
			return String.Empty;
		}
		public void SearchYourResStrings()
		{
			int i, j;
			Hint        = SearchResourceString("cc_hint[");
			Caption     = SearchResourceString("cc_caption[");
			ConfMsg     = SearchResourceString("cc_confmsg[");

			// Same order as the resource lookup. If no .gif exists, Image ends empty and the name
			// passed to the constructor is lost.
			if (TheClass.OpW != null)
			{
				for (i = ParentsModelIDs.Count-1; i > -1; i--)
				{
					this.Image = "cmd." + ParentsModelIDs[i] + "." +
											TheClass.OpW.Id + ".gif";
					if (TheClass.TheUser.FileExistsInCurrentCultureSpecDir(this.Image))
						return;
				}
			}
            for (j = ParentsModelIDs.Count - 1; j > -1; j-- )
            {
                this.Image = "cmd." + ParentsModelIDs[j] + ".gif";
                if (TheClass.TheUser.FileExistsInCurrentCultureSpecDir(this.Image))
                    return;
            }
			this.Image = "";
		}


	}
	#endregion class TxpCommandDef

}
