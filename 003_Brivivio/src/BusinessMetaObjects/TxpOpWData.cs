using System.Collections;
using System.Web;
using System.IO;
using Brivivio.Foundation;
using Brivivio.DAL;
using System.Text;



namespace Brivivio.BusinessMetaObjects
{
	/// <summary>
	/// Data of an OpW instantiating
	/// </summary>
	public class TxpOpWData
	{
		/// <summary>
		/// Id of wrapper
		/// </summary>
		public string Id;
		/// <summary>
		/// Path of wrapper
		/// </summary>
		public string Path;
		/// <summary>
		/// Hashtable with the classes: <ClassName, First TxpClass Instance>
		/// </summary>
		public Hashtable Objects;
		/// <summary>
		/// User executing this wrapper
		/// </summary>
		public TxpUser TheUser;
		/// <summary>
		/// The nameforcode of the UI element
		/// </summary>
		public string NameForCode;
		/// <summary>
		/// If is true, when the wrapper page loads, for the master class of this wrapper is called the method OnShowFilterWindow
		/// </summary>
		public bool StartWithFilter;
		/// <summary>
		/// Cached master class
		/// </summary>
		public TxpClass Master;
		/// <summary>
		/// Kind of OpW
		/// </summary>
		public TiOpW Kind;
		/// <summary>
		/// If is a wrapper for details of another, this is a reference to this another one wrapper
		/// </summary>
		public TxpOpWData CallerOpW;
		/// <summary>
		/// If is a wrapper for details of another, this is a reference to the class of the another wrapper class
		/// </summary>
		public TxpClass CallerClass;
		/// <summary>
		/// other params for the call
		/// NOTE: Is an string like a query to a web site: param1=value&param2=value....This is because this can be an url too.
		/// </summary>
		string _CallerParam;
		Hashtable _CallerParams;
		public bool FromPrevLevel;
		public string ActualURL;
		/// <summary>
		/// The caller param
		/// </summary>
		public string CallerParam
		{
			get
			{
				return _CallerParam;
			}
			set
			{
				_CallerParam = value;
				// The parsed table is rebuilt on every assignment, so CallerParams always reads
				// the pairs of the latest CallerParam string.
				_CallerParams = xpCollectionManager.GetHashtableFromString(_CallerParam);
			}
		}
		/// <summary>
		/// Method, to get a value of a param, given a name
		/// </summary>
		/// <param name="aParamName"></param>
		/// <returns></returns>
		public string CallerParams(string aParamName)
		{
			// A name that is not in the string gets null from the Hashtable indexer, and that null
			// is what xpString.ToString receives.
			return xpString.ToString(_CallerParams[aParamName]);
		}
		/// <summary>
		/// If this is true, the settings are loaded
		/// </summary>
		public bool StartedFilterSet = false;
		/// <summary>
		/// If Is true: 
		/// This flag is readed when some modules like EditXpCRUD runs. If this flag is True When they Load the set of attributes the designer’s specs wins and all other
		/// specifications are ignored. When LoadAttributesSpec is called this flag is turned off
		/// </summary>
		public bool SpecAttrsByDesign = false;
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="aUser">TxpUser Connection object used to store this structure</param>
		/// <param name="aId">Each DTP have a Id</param>
		/// <param name="aPath">Each DTP have a URL Path</param>
		/// <param name="aNameForCode">Name used for programming</param>
		/// <param name="aStartWithFilter">Filter</param>
		public TxpOpWData(TxpUser aUser, string aId, string aPath, string aNameForCode, bool aStartWithFilter)
		{
			this.TheUser = aUser;
			this.Id = aId;
			this.Path = aPath;
			this.NameForCode = aNameForCode;
			this.Objects = new Hashtable();
			this.StartWithFilter = aStartWithFilter;
		}
		/// <summary>
		/// Constructor, using "StartWithFilter" in false
		/// </summary>
		/// <param name="aUser">TxpUser Connection object used to store this structure</param>
		/// <param name="aId">Each DTP have a Id</param>
		/// <param name="aPath">Each DTP have a URL Path</param>
		/// <param name="aNameForCode">Name used for programming</param>
		public TxpOpWData(TxpUser aUser, string aId, string aPath, string aNameForCode)
			: this(aUser, aId, aPath, aNameForCode, false)
		{
		}
		/// <summary>
		/// If this DTP has associate help to show
		/// </summary>
		public bool HaveHelp
		{
			get
			{
				// The pattern matches any extension, so a NameForCode of "Orders" counts
				// "Orders.htm" or "Orders.pdf" as help.
				string[] files = Directory.GetFiles(xpApp.PathHelpContent, NameForCode + ".*");
				return (files.Length > 0);
			}
		}
		/// <summary>
		/// Load settings set by user for initials filters
		/// </summary>
		/// <param name="aClass"></param>
		public void LoadInitialFilterSettings(TxpClass aClass)
		{
			Hashtable lSettings = new Hashtable();
			// The file name is keyed by the OpW Id, e.g. Id "12" reads
			// "InitialFilter_OpW_12.config".
			TheUser.LoadSettings(lSettings, "InitialFilter_OpW_" + Id + ".config");
			IDictionaryEnumerator ids = lSettings.GetEnumerator();
			while (ids.MoveNext())
			{
				// Only the keys are used, and keys naming no attribute of aClass are skipped. This
				// method only turns flags on; attributes already visible stay visible.
				TxpAttribute lAttr = aClass[ids.Key.ToString()];
				if (lAttr != null)
				{
					lAttr.VisibleInInitialFilterSettings = true;
				}
			}
		}
		/// <summary>
		/// Save settings set by user for initials filters
		/// </summary>
		/// <param name="aClass"></param>
		public void SaveInitialFilterSettings(TxpClass aClass)
		{
			Hashtable SettingsToSave = new Hashtable();
			foreach (TxpAttribute lAttr in aClass.Attrs)
			{
				if (lAttr.VisibleInInitialFilterSettings)
				{
					// Hashtable.Add throws on a duplicate key, so two attributes with the same
					// FieldName would abort the save. The "1" is only a marker, since loading
					// reads keys alone.
					SettingsToSave.Add(lAttr.FieldName, "1");
				}
			}
			TheUser.SaveSettings(SettingsToSave, "InitialFilter_OpW_" + Id + ".config");
		}
		/// <summary>
		/// Builds the script to create navigation tree
		/// </summary>
		/// <returns></returns>
		public string GetScriptToCreateNavigationTree()
		{
			string lImageFileName;
			StringBuilder lSB = new StringBuilder();
			lSB.Append("<script>\n");
			// Master must be set before this is called; every line here reads it.
			lSB.Append("tree.text = '" + Master.NameUIPlural + "';\n");
			lSB.Append("tree.data = 'cm" + Master.NameForCode + ".aspx';\n");
			lSB.Append("tree.classID = '" + Master.ClassID + "';\n");
			lImageFileName = "ico" + Master.NameForCode + "Ent.gif";
			// The file name is appended directly, so PathThemes must end with a path separator.
			if (File.Exists(xpApp.PathThemes + lImageFileName))
			{
				lSB.Append("tree.imageFileName = '" + lImageFileName + "';\n");
			}
			else
			{
				lSB.Append("tree.imageFileName = 'icoDefaultEntity.gif';\n");
			}
			// The root is n0; each deeper level is named n1, n2, and so on by depth.
			lSB.Append("var n0=tree;\n");
			int Idx = 0;
			string Sang = "";
			// Idx carries the depth and Sang the indentation across the recursion.
			GetScriptPartToCreateNavigationTree(lSB, Master, ref Idx, ref Sang);
			lSB.Append("createNavigationTree();\n");
			lSB.Append("</script>\n");
			return lSB.ToString();
		}
		/// <summary>
		/// Builds the script to create navigation tree part
		/// </summary>
		/// <param name="aSB"></param>
		/// <param name="aClass"></param>
		/// <param name="aIdx"></param>
		/// <param name="aSang"></param>
		void GetScriptPartToCreateNavigationTree(StringBuilder aSB, TxpClass aClass, ref int aIdx, ref string aSang)
		{
			// aIdx is the depth on entry. A node at depth d is stored in n{d} and added to n{d-1},
			// e.g. master n0, detail n1 = n0.addNode, its detail n2 = n1.addNode. Siblings reuse
			// the same variable name.
			aIdx++;
			aSang += "  ";
			IDictionaryEnumerator lIdLink = aClass.DetailLinks.GetEnumerator();
			string lImageFileName;
			while (lIdLink.MoveNext())
			{
				TxpClass lDetail = (lIdLink.Value as TxpMDLink).Detail;
				// A detail hidden from navigation is skipped together with its whole subtree.
				if (lDetail.VisibleInNavigation)
				{
					aSB.Append(aSang + "n" + aIdx.ToString() + " = n" + (aIdx - 1).ToString() + ".addNode('" + lDetail.NameUIPlural + "', 'cm" + lDetail.NameForCode + ".aspx');\n");
					aSB.Append(aSang + "n" + aIdx.ToString() + ".classID = '" + lDetail.ClassID + "';");
					lImageFileName = "ico" + lDetail.NameForCode + "Ent.gif";
					if (File.Exists(xpApp.PathThemes + lImageFileName))
					{
						aSB.Append(aSang + "n" + aIdx.ToString() + ".imageFileName = '" + lImageFileName + "';\n");
					}
					else
					{
						aSB.Append(aSang + "n" + aIdx.ToString() + ".imageFileName = 'icoDefaultEntity.gif';\n");
					}

					GetScriptPartToCreateNavigationTree(aSB, lDetail, ref aIdx, ref aSang);
					// The recursive call left aIdx one level deeper; this restores it so the next
					// sibling hangs from the same parent.
					aIdx--;
				}
			}
			// Drops the two spaces added on entry, so the caller continues at its own indentation.
			aSang = aSang.Remove(0, 2);
		}
		/// <summary>
		/// Sets a "Current Detail OpW" redirected from the navigation tree
		/// </summary>
		/// <param name="aClassID"></param>
		/// <param name="aID"></param>
		public void SetIdActual(string aClassID, string aID)
		{
			SetIdActualInt(Master, aClassID, aID);
		}
		/// <summary>
		/// Enable IdActual
		/// </summary>
		/// <param name="aCls"></param>
		/// <param name="aClassID"></param>
		/// <param name="aID"></param>
		/// <returns></returns>
		bool SetIdActualInt(TxpClass aCls, string aClassID, string aID)
		{
			// This is a depth-first search where the first class with a matching ClassID wins. If
			// none matches, false comes back and SetIdActual changes nothing.
			if (aCls.ClassID == aClassID)
			{
				aCls.IdActual = aID;
				return true;
			}
			IDictionaryEnumerator lIdLink = aCls.DetailLinks.GetEnumerator();
			while (lIdLink.MoveNext())
			{
				TxpClass lDetail = (lIdLink.Value as TxpMDLink).Detail;
				if (SetIdActualInt(lDetail, aClassID, aID))
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Configs the class for container.
		/// </summary>
		/// <param name="aPage">A page</param>
		/// <param name="aClassID">ID</param>
		/// <param name="aBrowseMode"></param>
		/// <returns></returns>
		public TxpClass ConfigClassForContainer(System.Web.UI.Page aPage, string aClassID, TiBrowseMode aBrowseMode)
		{
			TxpClass lTheClass;
			string lScript;
			// aClassID must be a key of Objects; otherwise lTheClass is null and the next line
			// throws.
			lTheClass = (TxpClass)this.Objects[aClassID];
			lTheClass.BrowseMode = aBrowseMode;
			if (lTheClass.Master != null)
			{
				// This records the class as the current detail of its master.
				lTheClass.Master.CurrentDetail = lTheClass;
			}
			//
			// Aplica Filtro inicial
			//
			if (lTheClass.Master == null && StartWithFilter && !StartedFilterSet)
			{
				lScript = "<script>\n";
				lScript += "    fxpApp.showMasterFilterWindow(document, '" + this.Id + "', '" + lTheClass.ClassID + "');\n";
				lScript += "</script>\n";
				// ASP.NET keeps the first block registered under a key, so a second registration
				// of "SetupMasterFilter" on the same page is ignored.
				aPage.RegisterClientScriptBlock("SetupMasterFilter", lScript);
				return null;
			}
			//
			// Se configura Id Actual
			//
			string lIdActual;
			lIdActual = xpString.ToString(aPage.Request["PosId"]);
			// Only a non-empty PosId replaces the current IdActual.
			if (lIdActual != "")
			{
				lTheClass.IdActual = lIdActual;
			}
			return lTheClass;
		}
		/// <summary>
		/// Gets a reference to the instance of a class
		/// </summary>
		/// <param name="aClassID"></param>
		/// <returns></returns>
		public TxpClass GetInstanceOfClass(string aClassID)
		{
			return Objects[aClassID] as TxpClass;
		}
		/// <summary>
		/// Returns a formatted string with a command to transfer to another wrapper
		/// </summary>
		/// <param name="aOpWId"></param>
		/// <param name="aClass"></param>
		/// <returns></returns>
		public string GetCommandResponseToTransferTo(string aOpWId, TxpClass aClass)
		{
			return GetCommandResponseToTransferTo(aOpWId, aClass, "");
		}
		/// <summary>
		/// Returns a formatted string with a command to transfer to another wrapper
		/// </summary>
		/// <param name="aOpWId"></param>
		/// <param name="aClass"></param>
		/// <param name="aParam">other params for the call</param>
		/// <returns></returns>
		public string GetCommandResponseToTransferTo(string aOpWId, TxpClass aClass, string aParam)
		{
			TOpWMetaData lOpW = xpApp.GetOpWMetaData(aOpWId);
			string lPath = lOpW.Path;
			// The target gets the origin wrapper, class and parameters. aParam is appended as
			// given, e.g. "path?opwori=5&clsidori=C1&paramori=" when aParam is empty.
			lPath = lPath + "?opwori=" + this.Id + "&clsidori=" + aClass.ClassID + "&paramori=" + aParam;
			return TxpClass.FormatCommandResponse("transf2~", lPath);
		}
		/// <summary>
		/// Get the url of a wrapper to execute
		/// </summary>
		public string URLToExec
		{
			get
			{
				// The metadata is looked up on every read; nothing is cached here.
				TOpWMetaData lOpW = xpApp.GetOpWMetaData(this.Id);
				return lOpW.Path;
			}
		}
	}
}
