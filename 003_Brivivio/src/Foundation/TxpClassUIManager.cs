using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Brivivio.BusinessMetaObjects;
using Brivivio.UI;
using Brivivio.Foundation;

namespace Brivivio.Foundation
{
	/*****************************************************************************/
	/* TxpClassUIManager */
	/*****************************************************************************/
	public sealed class TxpClassUIManager
	{
		public TxpClass
			TheClass;
		public TxpOpWData
			OpW;
		public Page
			ThePage;
		public TxpUser
			TheUser;
		public bool
			CanUpdate,
			CanInsert,
			CanDelete,
			ShowCmdBar;
		public bool
			AddCmdToSelectARecord = false,
			IncludeCollapsableTabs = true;
		int
			X,
			Y;
		short
			TabIndex;
		int
			cBLOBWidth, 
			cBLOBHeight,
			cCharWidth,
			cCharHeight,
			cSepHoriz,
			cSepVert,
			cStdCtrlHeight,
			cBtnHeight,
			cBtnWidth,
			cStartX,
			cStartY,
			cMaxX,
			cMaxY,
			cSepLabelAndCtrlVert,
			cDivDetailsWidth,
			Mitad,
			LabelW, 
			CtrlW;

		/*****************************************************************************/
		/* TxpClassUIManager - Constructor */
		/*****************************************************************************/
		public TxpClassUIManager(TxpOpWData aOpW, TxpClass aClass) 
		{
			TheClass		= aClass;
			OpW				= aOpW;
			TheUser			= TheClass.TheUser;
		}

		/*****************************************************************************/
		/* JsEsc - texto seguro dentro de un literal JavaScript */
		/*****************************************************************************/
		private static string JsEsc(string s)
		{
			if (s == null)
				return "";
			StringBuilder sb = new StringBuilder(s.Length);
			foreach (char ch in s)
			{
				if (ch == '\\' || ch == '\'' || ch == '"' || ch == '<' || ch == '>' || ch == '&' ||
					ch < ' ' || ch == '\u2028' || ch == '\u2029')
					sb.Append("\\u" + ((int)ch).ToString("x4"));
				else
					sb.Append(ch);
			}
			return sb.ToString();
		}

		/*****************************************************************************/
		/* SetPermissions */
		/*****************************************************************************/
		public void SetPermissions(bool aCanUpdate, bool aCanInsert, bool aCanDelete, bool aShowCmdBar)
		{
			// Each flag is the AND of the caller's request, the user's per-class directive and the
			// class's current flag. Writing the result back onto TheClass means later calls can
			// only keep or narrow permissions, never restore them.
			CanUpdate  = aCanUpdate  && TheUser.GetBoolDirectiveVal("CanEdit_"   + TheClass.ClassID) && TheClass.CanUpdate;
			CanInsert  = aCanInsert  && TheUser.GetBoolDirectiveVal("CanInsert_" + TheClass.ClassID) && TheClass.CanInsert;
			CanDelete  = aCanDelete  && TheUser.GetBoolDirectiveVal("CanDelete_" + TheClass.ClassID)&& TheClass.CanDelRec;
			ShowCmdBar = aShowCmdBar;
			TheClass.CanUpdate  = CanUpdate;
			TheClass.CanInsert  = CanInsert;
			TheClass.CanDelRec  = CanDelete;
		}	
		
		/*****************************************************************************/
		/* RegisterClassClientCreation */
		/*****************************************************************************/
		public void RegisterClassClientCreation()
		{
			StringBuilder script = new StringBuilder();

			script.Append("<script>\n");
			script.Append("	var fxpClassID  = '" + TheClass.ClassID + "';\n");
			script.Append("	var fxpTheClass = fxptop.fxpApp.createAInstance('"+ TheClass.NameForCode + "');\n");
			// Finalmente: MUY Importante: Pasarle la información del Usuario como aquí:
			script.Append(" fxpTheClass.theUser.id = "        + TheUser.IdUser      + ";");
			script.Append(" fxpTheClass.theUser.idRol = "     + TheUser.IdRol       + ";");
			script.Append(" fxpTheClass.theUser.firstName = '"+ JsEsc(TheUser.FirstName)   + "';");
			script.Append(" fxpTheClass.theUser.lastName  = '"+ JsEsc(TheUser.LastName)    + "';");
			script.Append(" fxpTheClass.theUser.fullName  = '"+ JsEsc(TheUser.FirstName) + " " 
								                               + JsEsc(TheUser.LastName)    + "';");
			// The image URL is resolved only when it is still empty, and this must happen before
			// it is written into the script.
			if ( TheUser.ImageURL.Length == 0 )
			{
				TheUser.GetUserImageURL();
			}
			script.Append(" fxpTheClass.theUser.imageURL  = '"+ JsEsc(TheUser.ImageURL)    + "';");
			// Y el document también:
			script.Append("	fxpTheClass.document = document;\n");

			// Registrar los atributos personalizados que se han agregado manualmente en ésta clase y 
			// en la base de datos no se grabo nada.
			foreach(TxpAttribute Attr in TheClass.CustomAttrsManualAdded)
			{
				script.Append("fxpTheClass.createCustomSQLAttribute(\n" +
					"'"+ Attr.RealName+    "', \n" +
					"'"+ Attr.FieldName+    "', \n" +
					"'"+ Attr.FieldName+    "', \n" +
					Attr.PosIdx+   ", \n" +
					Attr.JavaScriptSmartType +" \n );\n");
			}

			if(TheClass.HasCustomInsertOrEditARecord)
			{
				script.Append("	fxpTheClass.hasCustomInsertOrEditARecord = true;\n");
			}
			else
			{
				script.Append("	fxpTheClass.hasCustomInsertOrEditARecord = false;\n");
			}

			// canEdit is written only when false; otherwise the client object keeps whatever it
			// holds.
			if(!CanUpdate)
			{
				script.Append("	fxpTheClass.canEdit = false;\n");
			}

			if(TheClass.PreferredClassContainerTitle != "")
			{
				script.Append(" fxpTheClass.preferredClassContainerTitle = '" + TheClass.PreferredClassContainerTitle.Replace("'", "\\'") + "';\n");
			}

			if(OpW != null)
			{
				script.Append("	fxpTheClass.IdOpW = '" + OpW.Id  + "';\n");
			}

			// A veces la clase tiene un master en la DB pero el IdOpW.Kind = 0
			if(TheClass.Master != null)
			{
				script.Append("	fxpTheClass.masterClassID = '" + TheClass.Master.ClassID  + "';\n");
			}

			script.Append(" fxpTheClass.fastCatalogIdx = '" + TheClass.FastCatalogIdx  + "';\n");
			// Passing Data and other parameters of each field.
			foreach(TxpAttribute Attr in TheClass.Attrs)
			{
				// The edit control is looked up for every attribute, including the ones skipped
				// below. FindControl gives null when the page has no "edt" control of that name.
				Attr.VisualControlData = ThePage.FindControl("edt"+Attr.NameForCode);
				// System, key, classifier and manually added attributes get no UI properties here.
				if(!Attr.IsSystemAttr && !Attr.IsInPK && !Attr.IsClassifier && !Attr.IsManualAdded)
				{
					script.Append(String.Format("	fxpTheClass.{0}.nameUI = '{1}';\n", 
						Attr.NameForCode, Attr.NameUI));
					if(Attr.VisibleByDesign)
					{
						script.Append(String.Format("	fxpTheClass.{0}.visibleByDesign = true;\n", Attr.NameForCode));
					}
					else
					{
						script.Append(String.Format("	fxpTheClass.{0}.visibleByDesign = false;\n", Attr.NameForCode));
					}
					if(Attr.Required)
					{
						script.Append(String.Format("	fxpTheClass.{0}.required = true;\n", Attr.NameForCode));
					}
					else
					{
						script.Append(String.Format("	fxpTheClass.{0}.required = false;\n", Attr.NameForCode));
					}
					if(Attr.Visible)
					{
						script.Append(String.Format("	fxpTheClass.{0}.visible = true;\n", Attr.NameForCode));
					}
					else
					{
						script.Append(String.Format("	fxpTheClass.{0}.visible = false;\n", Attr.NameForCode));
					}
					if(Attr.ReadOnly)
					{
						script.Append(String.Format("	fxpTheClass.{0}.readOnly = true;\n", Attr.NameForCode));
					}
					else
					{
						script.Append(String.Format("	fxpTheClass.{0}.readOnly = false;\n", Attr.NameForCode));
					}
					if(Attr.IsBLOB)
					{
						script.Append(String.Format(
							"   fxpTheClass.{0}.msgClicToAdd = '" + TheUser.GetResString("ClickToAdd") + "';\n", 
							Attr.NameForCode));
						script.Append(String.Format(
							"   fxpTheClass.{0}.msgClicToEdit = '"+ TheUser.GetResString("ClickToEdit") +"';\n", 
							Attr.NameForCode));
						if(Attr.SmartType == TiSmartType.PointedBLOB)
						{
							script.Append(String.Format(
								"   fxpTheClass.{0}.BLOBURL = '{1}';\n", 
								Attr.NameForCode, Attr.BLOBURL));
										
						}
					}
				}
			}
			// Details: 
			if(TheClass.DetailLinks.Count > 0)
			{
				script.Append(String.Format(
					"	fxpTheClass.detailsNum = {0};\n", 
					TheClass.DetailLinks.Count));
			}
			script.Append("</script>\n");
			// Client script blocks render near the top of the form, ahead of the startup block
			// registered below. A second registration under the same key is ignored, so a page
			// gets one SetClassIDScript.
			ThePage.RegisterClientScriptBlock("SetClassIDScript", script.ToString());

			bool
				anyScript;

			anyScript = false;
			// Registrar la relación con el detalle si es que existe y 
			// también con el master si éste también existe.
			script = new StringBuilder("<script>\n");

			// Los atributos de relación con el master de este detalle:
			if(TheClass.HasDetails)
			{
				anyScript = true;
				foreach(TxpAttribute Attr in TheClass.PK.Cols)
				{
					script.Append("	fxpTheVisualControl.addMasterCol(fxpTheClass.fieldByName('" + 
											Attr.FieldName + "'));\n");
				}
			}

			// Si la clase tiene un Master y además está dentro de un UseCase que no
			// es el inicial
			if(TheClass.IsMasterInGUI)
			{
				// A class shown as master gets a path back to its master's page. For example, OpW
				// "Orders" and master "Customer" give "Orders/fCustomer.aspx".
				if((TheClass.Master != null) && (OpW != null) && (OpW.Kind != TiOpW.OneLevelView))
				{
					script.Append("  fxpTheVisualControl.priorLevelPath = '" + OpW.NameForCode + 
						"/f" + TheClass.Master.NameForCode + ".aspx';\n");
					anyScript = true;
				}
			}
			else
				// Si la clase tiene un detalle and is Invoked inside an UseCase and the usecase
				// is not the Initial:
				if(TheClass.HasDetails)
				{
					// Reached only for classes that are not masters in the GUI. One-level views
					// get no navigation path.
					if((OpW != null) && (OpW.Kind != TiOpW.OneLevelView))
					{
						script.Append("  fxpTheVisualControl.nextLevelPath = '" + OpW.NameForCode + 
							"/f" + TheClass.NameForCode + ".aspx';\n");
						anyScript = true;
					}
				}

			// The second block is registered only when something was appended, so no empty script
			// element is emitted.
			if(anyScript)
			{
				script.Append("</script>\n");
				ThePage.RegisterStartupScript("SetMasterCols", script.ToString());
			}
		}

		/*****************************************************************************/
		/* GetIdMaster */
		/*****************************************************************************/
		/* idmaster se define en el Request
		 */
		public void GetIdMaster()
		{
			string
				idMaster;

			idMaster = xpString.ToString(ThePage.Request["idmaster"]);
			// An empty value or a lone ";" leaves IdMasterActual untouched and skips reloading the
			// master data.
			if ((idMaster.Length == 0)||(idMaster == ";"))
				return;

			if(TheClass.Master != null)
			{
				// A literal "null" from the request means no master.
				if((idMaster == "") || (idMaster == "null"))
					idMaster = "";
				TheClass.IdMasterActual = idMaster;
			}
			else
				TheClass.IdMasterActual = "";
			// This runs even for a class without a master, after its id has been cleared.
			TheClass.LoadMasterData();
		}

		/************************************************/
		/*        Página: "TxpClassUIManager" - CreateToolBar       */
		/************************************************/
		public void CreateToolBar(string aProfile, HtmlGenericControl aToolBarHost, StringCollection aCmdsToRemove)
		{
			// With the command bar off, no toolbar is built and aToolBarHost is left untouched.
			if(!ShowCmdBar)
				return;

			TwebuiToolBar
				ToolBar;

			// The Can* flags must be set by SetPermissions first. While they are still false,
			// every insert, delete and save command is removed.
			ToolBar = new TwebuiToolBar (TheClass, aProfile);
			// In record-selection mode the class commands and help are left out, and the select
			// and cancel buttons are added further down instead.
			bool
				commandAdded = this.AddCmdToSelectARecord;


			// Insert
			if(!CanInsert)
			{
				ToolBar.DeleteCommand("cmdInsert");
			}
			// Delete
			if(!CanDelete)
			{
				ToolBar.DeleteCommand("cmdDelete");
			}
			// Update
			if(!CanUpdate)
			{
				ToolBar.DeleteCommand("cmdSave");
				ToolBar.DeleteCommand("cmdCancel");
				ToolBar.DeleteCommand("cmdSepPostChanges");
			}
			// Paginación
			if(!TheClass.Paginate)
			{
				ToolBar.DeleteCommand("cmdSepPager");
				ToolBar.DeleteCommand("cmdPreviousPage");
				ToolBar.DeleteCommand("cmdNextPage");
			}
			else
			{
				// Only one paging button is removed: Previous on the first page, otherwise Next on
				// the last page.
				if(TheClass.IsFirstPage)
				{
					ToolBar.DeleteCommand("cmdPreviousPage");
				}
				else
				{
					if(TheClass.IsLastPage)
					{
						ToolBar.DeleteCommand("cmdNextPage");
					}
				}
			}
			// Nivel anterior
			if(TheClass.IsMasterInGUI)
			{
				if((TheClass.Master != null))
				{
					if((OpW != null) && (OpW.Kind != TiOpW.OneLevelView))
					{
						if(OpW.FromPrevLevel)
						{
							ToolBar.AddSeparator("PriorLevel");
							ToolBar.AddCommand("cmdPriorLevel","icoBack.gif","");
						}
					}
				}
			}
			else
			{
				if((TheClass.HasDetails))
				{
					if((OpW != null) && (OpW.Kind != TiOpW.OneLevelView))
					{
						ToolBar.AddSeparator("NextLevel");
						ToolBar.AddCommand("cmdNextLevel","icoForward.gif","");
					}
				}
			}

			// Master filter: ALWAYS:
			ToolBar.AddSeparator("MasterFilter");
			ToolBar.AddCommand("cmdMasterFilter","icoFilterMaster.gif","");

			// Special operation Mode: BackToCallerOpW:
			if((TheClass.OpW != null) && (TheClass.OpW.CallerOpW != null) && (TheClass.Master == null))
			{
				// The return URL comes from the class's own OpW rather than the OpW field. This
				// mode applies only to classes without a master.
				ToolBar.AddSeparator("BackToCallerOpW");

				ToolBar.AddCommand("cmdBackToCallerOpW","icoBackToCallerOpW.gif","",
					"\"fxpTheVisualControl.goBackToCallerOpW('" + TheClass.OpW.CallerOpW.URLToExec + "');\"");
				aCmdsToRemove.Add("cmdFirst");
				aCmdsToRemove.Add("cmdPrevious");
				aCmdsToRemove.Add("cmdNext");
				aCmdsToRemove.Add("cmdLast");
				aCmdsToRemove.Add("cmdMasterFilter");
				aCmdsToRemove.Add("cmdSepEdit");
				aCmdsToRemove.Add("cmdSepMasterFilter");
			}

			if(!commandAdded)
			{
				// Comandos propios:
				if(TheClass.Commands.Count > 0)
				{
					ToolBar.AddSeparator("ClassCommands");
					// CommandsSorted is ordered by PosIdx here, before it is read.
					TheClass.SortCommandsByPosIdx();
					foreach(TxpCommandDef Item in TheClass.CommandsSorted)
					{
						if(Item.Visible)
						{
							ToolBar.AddClassCommand(Item.ModelID, Item.MethodName, Item.Image, "",
								"'" + Item.GetJavaScriptExecutionCode() + "'" );
						}
					}
				}

				// Help:
				string helpContext = "";
				// Help for the OpW takes precedence over help for the class.
				if((OpW != null) && (OpW.HaveHelp))
				{
					helpContext = OpW.NameForCode;
				}
				else
				{
					if((TheClass.HaveHelp))
					{
						helpContext = TheClass.NameForCode;
					}
				}
				if(helpContext != "")
				{
					ToolBar.AddSeparator("Help");
					ToolBar.AddCommand("cmdHelp","icoHelp.gif","","\"fxpApp.showHelpFor('" + helpContext + "');\"");
				}
			}
			// Selection buttons for "Search Service": Select & Cancel
			if((AddCmdToSelectARecord))
			{
				ToolBar.AddSeparator("SelectRecords");
				ToolBar.AddSpecialCommand("cmdSelectTheRecord","icoSelectTheRecord.gif","");
				ToolBar.AddSpecialCommand("cmdCancelSelectTheRecord","icoSelectTheRecordCancel.gif","");
			}

			// Finalmente: Los comandos a eliminar:
			foreach (string elem in aCmdsToRemove)
			{
				// Removal runs last so it also covers commands added above. Each name gets a "|"
				// suffix, and entries added to the caller's aCmdsToRemove stay in that list.
				ToolBar.DeleteCommand(elem + "|");
			}

			ToolBar.IncludeCollapsableTabs = IncludeCollapsableTabs;

			// Create the GUI of the commands of the toolbar:
			ToolBar.CreateGUIOn(aToolBarHost);
			// The host is hidden when no command survives.
			aToolBarHost.Visible = (ToolBar.Commands.Count > 0);
		}

		/*****************************************************************************/
		/* GetTextWidth */
		/*****************************************************************************/
		public int GetTextWidth(string aText)
		{
			int
				rslt;
			int
				c;
			int
				i;

			rslt = 0;
			for(i = 0; i < aText.Length; i++ )
			{
				// The character code indexes TextWidths directly, so the table must cover every
				// code that appears in the text.
				c = Convert.ToInt32(aText[i]);
				rslt += (int)TheClass.TheUser.TextWidths[c];
				if(c== 32)
				{
					// A space counts three times its table width: once above and twice more here.
					rslt += (int)TheClass.TheUser.TextWidths[c] * 2;
				}
			}
			
			return rslt;
		}

		/*****************************************************************************/
		/* GetTextHeight */
		/*****************************************************************************/
		public int GetTextHeight(string aText)
		{
			int
				rslt,
				e;
			int
				c;
			int
				i;

			rslt = 0;
			for(i = 0; i < aText.Length; i++ )
			{
				c = Convert.ToInt32(aText[i]);
				e = (int)TheClass.TheUser.TextHeights[c];
				// The tallest character wins; an empty string gives 0.
				if(rslt < e)
				{
					rslt = e;
				}
			}
			return rslt;
		}

		/*****************************************************************************/
		/* CalcFormCoords */
		/*****************************************************************************/
		public void CalcFormCoords(TxpClass aClass, ArrayList aCmdsAsButtons)
		{
			Hashtable
				cfg;
			TxpCommandDef
				cmd;
			int
				btnW,
				i;

			// Aquí lo primero es leer todos los coordenadores de los ejes: 
			cfg = new Hashtable(); 
			xpCollectionManager.LoadFromFile(cfg, xpApp.PathAppConfig + "FormAutoLayout.config");
			// A key missing from FormAutoLayout.config yields null, which Convert.ToInt32 turns
			// into 0.
			cBLOBWidth			= Convert.ToInt32(cfg["cBLOBWidth"]);
			cBLOBHeight			= Convert.ToInt32(cfg["cBLOBHeight"]);
			// The width of "n" is the per-character unit that MaxLengthForEdit is multiplied by.
			cCharWidth			= GetTextWidth("n"); // n es más ancha que una letra y menor o igual al Ave de la "a"
			cCharHeight			= GetTextHeight("n");
			cSepHoriz			= Convert.ToInt32(cfg["cSepHoriz"]);
			cSepVert			= Convert.ToInt32(cfg["cSepVert"]);
			cStdCtrlHeight		= Convert.ToInt32(cfg["cStdCtrlHeight"]);
			cBtnHeight			= Convert.ToInt32(cfg["cBtnHeight"]);
			cBtnWidth			= Convert.ToInt32(cfg["cBtnWidth"]);
			cStartX				= Convert.ToInt32(cfg["cStartX"]);
			cStartY				= Convert.ToInt32(cfg["cStartY"]);
			cMaxX				= Convert.ToInt32(cfg["cMaxX"]);
			cMaxY				= Convert.ToInt32(cfg["cMaxY"]);
			cSepLabelAndCtrlVert= Convert.ToInt32(cfg["cSepLabelAndCtrlVert"]);
			cDivDetailsWidth	= cMaxX - cStartX;
			// Half the form width minus two gaps; cMaxX 600 and cSepHoriz 5 give 290. This is the
			// width of every text control.
			Mitad				= cMaxX / 2 - (cSepHoriz * 2);

			X = cStartX;
			Y = cStartY;
			TabIndex = 1;

			aClass.SortAttrsForPosIdx();  
			// Blobs **********************************************
			if (TheClass.BLOBAttrs.Count > 0)
			{
				for (int i2 = 0; i2 < TheClass.BLOBAttrs.Count; i2 ++)
				{
					TxpAttribute Attr = TheClass.BLOBAttrs[i2] as TxpAttribute;
					if(Attr.Visible)
					{
						Attr.TmpFormLabelStyle["LEFT"] = X.ToString();
						Attr.TmpFormLabelStyle["TOP"] = Y.ToString();
						Attr.TmpFormLabelStyle["WIDTH"] = cBLOBWidth.ToString();
						Attr.TmpFormLabelStyle["HEIGHT"] = cBLOBHeight.ToString();
						
						Attr.TmpFormVisualControlStyle["LEFT"] = X.ToString();
						Attr.TmpFormVisualControlStyle["TOP"] = (Y + cCharHeight + cSepVert).ToString();
						Attr.TmpFormVisualControlStyle["WIDTH"] = cBLOBWidth.ToString();
						Attr.TmpFormVisualControlStyle["HEIGHT"] = cBLOBHeight.ToString();
						if (Attr.TmpFormVisualControlAttrs != null)
						{
							// Tab order follows layout order. The tabindex goes into the attribute
							// map when there is one, otherwise onto the server control.
							Attr.TmpFormVisualControlAttrs["tabindex"] = (TabIndex ++).ToString();
						}
						else if (Attr.TmpFormVisualControl != null)
						{
							Attr.TmpFormVisualControl.TabIndex = TabIndex ++;
						}

						X = X + cBLOBWidth + cSepHoriz;
					}
				}
			
				// Next line:
				Y = Y + cCharHeight + cBLOBHeight + cSepVert;
				X = cStartX;
			}

			for(int i3 = 0; i3 < TheClass.Attrs.Count; i3++)
			{
				TxpAttribute Attr = TheClass.Attrs[i3] as TxpAttribute;
				if(!Attr.IsBLOB && Attr.Visible)
				{
					CalcFormCoordsForAttr(Attr, ref i3);
				}
			}
			if(TheClass.TextAttrs.Count > 0)
			{
				Y = Y + cStdCtrlHeight + cSepVert;
				X = cStartX;
				int xSaveStdCtrlHeight = cStdCtrlHeight;
				// CalcFormCoordsForAttr reads cStdCtrlHeight for both the control height and the
				// row step, so each text attribute takes three standard rows. The value is
				// restored afterwards so the buttons below use the normal height.
				cStdCtrlHeight = cStdCtrlHeight * 3;
				for(int i4 = 0; i4 < TheClass.TextAttrs.Count; i4++)
				{
					TxpAttribute Attr = TheClass.TextAttrs[i4] as TxpAttribute;
					if(Attr.Visible)
					{
						CalcFormCoordsForAttr(Attr, ref i4);
					}
				}
				cStdCtrlHeight = xSaveStdCtrlHeight;
			}

			// Ahora vendrían los botones de comandos
			Y = Y + cStdCtrlHeight + cSepVert;
			X = cStartX;
			for(int i5 = 0; i5 < aCmdsAsButtons.Count; i5++)
			{
				cmd = aCmdsAsButtons[i5] as TxpCommandDef;
				btnW = GetTextWidth(cmd.Caption);
				cmd.TmpFormBtnStyle["LEFT"] = X.ToString() ;
				cmd.TmpFormBtnStyle["TOP"] = Y.ToString();
				cmd.TmpFormBtnStyle["WIDTH"] = btnW.ToString();
				cmd.TmpFormBtnStyle["HEIGHT"] = cBtnHeight.ToString();
				cmd.TmpFormBtnAttrs["tabindex"] = (TabIndex ++).ToString();
				X += btnW + cSepHoriz;
			}
			// Botón de salvar y Cancelar:
			// Se cruzaban el botón Guardar y los botones de comandos
			// cuando la clase tiene IdOpW.Kind = 0 y tiene además comandos
			if(TheClass.TmpFormBtnSaveStyle != null)
			{
				// The save button is right-aligned at cMaxX - cBtnWidth. If the command buttons
				// already reach past that point, it moves down one row so the two don't overlap.
				if(X > cMaxX - cBtnWidth)
				{
					Y = Y + cStdCtrlHeight + cSepVert;
				}

				TheClass.TmpFormBtnSaveStyle["LEFT"]   = (cMaxX - cBtnWidth).ToString() ;
				TheClass.TmpFormBtnSaveStyle["TOP"]    = Y.ToString();
				TheClass.TmpFormBtnSaveStyle["WIDTH"]  = cBtnWidth.ToString();
				TheClass.TmpFormBtnSaveStyle["HEIGHT"] = cBtnHeight.ToString();
				TheClass.TmpFormBtnSaveAttrs["tabindex"] = (TabIndex ++).ToString();
			}

			Y += cBtnHeight + cSepVert/2;
			if(TheClass.TmpFormDivDetailsStyle != null)
			{
				TheClass.TmpFormDivDetailsStyle["LEFT"]   = cStartX.ToString() ;
				TheClass.TmpFormDivDetailsStyle["TOP"]    = Y.ToString();
				TheClass.TmpFormDivDetailsStyle["WIDTH"]  = cDivDetailsWidth.ToString();
				// The details area runs from the current Y down to cMaxY, leaving a bottom margin
				// equal to cStartY.
				i = cMaxY - Y - cStartY;
				TheClass.TmpFormDivDetailsStyle["HEIGHT"] = i.ToString();
				TheClass.TmpFormDivDetailsAttrs["tabindex"] = (TabIndex ++).ToString();
			}
		}

		/*****************************************************************************/
		/* CalcFormCoordsForAttr */
		/*****************************************************************************/
		private void CalcFormCoordsForAttr(TxpAttribute aAttr, ref int aIdx)
		{
			LabelW   = 0;
			if(aAttr.TmpFormLabelStyle != null)
			{
				aAttr.TmpFormLabelStyle["LEFT"] = X.ToString();
				aAttr.TmpFormLabelStyle["TOP"] = Y.ToString();
				LabelW = GetTextWidth(aAttr.NameUI);
				aAttr.TmpFormLabelStyle["WIDTH"] = LabelW.ToString();
				aAttr.TmpFormLabelStyle["HEIGHT"] = cCharHeight.ToString();
			}
			if(aAttr.TmpFormVisualControlStyle != null)
			{
				aAttr.TmpFormVisualControlStyle["LEFT"] = X.ToString();
				aAttr.TmpFormVisualControlStyle["TOP"] = (Y + cCharHeight + cSepLabelAndCtrlVert).ToString();

				if(aAttr.IsText)
				{
					CtrlW = Mitad;
				}
				else
				{
					// Non-text widths scale with the edit length. For example, 20 characters at a
					// cCharWidth of 7 give 140.
					CtrlW = aAttr.MaxLengthForEdit * cCharWidth;
				}

				// Only non-text controls are capped, at a third of cMaxX (200 when cMaxX is 600).
				// Text controls keep Mitad.
				if(!aAttr.IsText && CtrlW > cMaxX / 3)
				{
					CtrlW = cMaxX / 3;
				}

				// Label and control end up the same width. The control grows to fit a wider label;
				// otherwise the label is stretched to the control's width.
				if(CtrlW < LabelW)
					CtrlW = LabelW;
				else
					if(aAttr.TmpFormLabelStyle != null)
						aAttr.TmpFormLabelStyle["WIDTH"] = CtrlW.ToString();
				
				aAttr.TmpFormVisualControlStyle["WIDTH"] = CtrlW.ToString();
				aAttr.TmpFormVisualControlStyle["HEIGHT"] = cStdCtrlHeight.ToString();

				if(aAttr.TmpFormVisualControlAttrs != null)
				{
					aAttr.TmpFormVisualControlAttrs["tabindex"] = (TabIndex ++).ToString();
				}
				else if(aAttr.TmpFormVisualControl != null)
				{
					aAttr.TmpFormVisualControl.TabIndex = TabIndex ++;
				}

				X = X + CtrlW + cSepHoriz;
				// When the control runs past cMaxX, the cursor moves to a new row. If other
				// controls were already on that row, aIdx is decremented so the caller's loop
				// visits this attribute again and lays it out at the start of the new row. Example
				// with cStartX 10, cSepHoriz 5 and cMaxX 300: X was 200 and CtrlW is 120, so X
				// becomes 325. Since 120+5+10 is not 325, the attribute is retried. An attribute
				// alone on its row (X 10, CtrlW 400, X becomes 415 = 400+5+10) keeps its place,
				// which keeps the retry from repeating forever.
				if( X>cMaxX)
				{
					if(CtrlW+cSepHoriz+cStartX!=X)
					{
						aIdx = aIdx - 1;
					}
					X = cStartX;
					Y = Y + cStdCtrlHeight + cSepVert;
				}
			}
		}
	}
}
