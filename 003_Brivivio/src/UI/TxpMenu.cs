/*
 * Builds a permission-filtered menu tree from an XML file. LoadFromXML selects the children of the
 * Menu element, and RunBranch creates a TxpMenu node for every item and separator, recursing into
 * nested items. Each new node adds itself to its parent's Children at once. It is removed again
 * when ReadMenuData denies it or when a group ends up with no visible children. Visibility depends
 * on the user's directives, an expired password and the CanSeeTheMenu delegate, and the targets of
 * permitted items are recorded in TheUser.Menus.
 */
namespace Brivivio.UI {
	using System.Collections;
	using System.Xml;
	using System.Xml.XPath;
	using Brivivio.Foundation;
	using Brivivio.BusinessMetaObjects;
	
	//*******************************************************************
	//*******************************************************************
	public sealed class TxpMenu {
		//aca van los Id de las opciones de menu que no vienen x formData sino que son codigods
		public const string cIdxMyData = "-1";
		public const string cIdxHelpIdx = "-2";
		public const string cIdxExit = "-3";
		public const string cIdxReport = "-4";

	
		public string Id;
		public string Text;
		public string XMLText;
		public string Target;
		public string Command;
		public string IcoName;
		public bool IsSystemMenu;
		public bool IsSep;
		public TxpMenu Parent;
		
		public ArrayList Children;
		
		public TxpUser TheUser;		//is needed to test permissions while it is building the menu
		private XPathNavigator nav;
		
		/** se evalua la visibilidad de un menú consultando un delegado
		 */
		private TxpCanSeeTheManuDelegate CanSeeTheMenu = null;

		/// <summary>
		/// The node joins the parent's Children before creating its own list; the root passes null
		/// as parent.
		/// </summary>
		public TxpMenu(TxpMenu aParentMenu, TxpUser aUser, TxpCanSeeTheManuDelegate aCanSeeTheMenu) {
			this.TheUser = aUser;
			this.Parent = aParentMenu;
			if (Parent != null) {
				this.Parent.Children.Add(this);
			}
			this.Children = new ArrayList();
			IsSep = false;
			/** Control de visibilidad de menues
			 */
			this.CanSeeTheMenu = aCanSeeTheMenu;
		}

		//lee un xml y carga el menu
		public void LoadFromXML(string aFileName){
			XmlReaderSettings settings = new XmlReaderSettings();
			// With no resolver, external DTDs and entities referenced by the file are not fetched.
			settings.XmlResolver = null;
			XPathDocument doc;
			using (XmlReader reader = XmlReader.Create(aFileName, settings)) {
				doc = new XPathDocument(reader);
			}
			nav = doc.CreateNavigator();
			XPathExpression e = nav.Compile("Menu/*");
			XPathNodeIterator it = nav.Select(e);
			
			RunBranch(this, it);
		}
			
		
		private void RunBranch(TxpMenu aParentMenu, XPathNodeIterator aIt) {
			
			TxpMenu m;
			
			
			while (aIt.MoveNext()) {
				//Menu item
				if (aIt.Current.Name == "item") {
					m = new TxpMenu(aParentMenu, this.TheUser, this.CanSeeTheMenu);
					
					// Separators are kept without any check, while items stay only if ReadMenuData
					// grants them.
					if (m.ReadMenuData(aIt)) {
						if (aIt.Current.HasChildren) {
							XPathNodeIterator childIt = aIt.Current.SelectChildren("item", "");
							//el item de un menu esta siempre en container
							m.RunBranch(m, childIt);
							//el menu container ya no se necesita.
							if (m.Children.Count == 0) {
								// A group whose children were all denied is dropped, while a group
								// that keeps children loses its icon.
								m.Parent.Children.Remove(m);
							}
							else {
								m.IcoName = "";
							}
						}
					}
					else {
						m.Parent.Children.Remove(m);
					}
					
					
				}
				else if (aIt.Current.Name == "separator") {
					m = new TxpMenu(aParentMenu, this.TheUser, this.CanSeeTheMenu);
					m.IsSep = true;
				}

			}
		}

		
		private bool ReadMenuData(XPathNodeIterator aIt) {
			Id = aIt.Current.GetAttribute("Id", "");
			this.XMLText = aIt.Current.GetAttribute("Text", "");
			// The text comes from the resource "MainMenu_" + Id, falling back to
			// "MainMenu_SubMenu_" + the XML Text attribute.
			this.Text = TheUser.GetResString("MainMenu_" + this.Id);
			if (this.Text.Length == 0) {
				this.Text = TheUser.GetResString("MainMenu_SubMenu_" + this.XMLText);
			}
			this.Target = aIt.Current.GetAttribute("Target", "");
			this.Command = aIt.Current.GetAttribute("Command", "");
			this.IcoName =  aIt.Current.GetAttribute("IcoName", "");

			bool hasPermiso;
			bool isGroup = false;
			
			// The cIdxMyData, cIdxHelpIdx and cIdxExit entries, and any item with child nodes,
			// count as groups and need no directive of their own.
			if (Id == cIdxMyData || Id == cIdxHelpIdx || Id == cIdxExit || aIt.Current.HasChildren) {
				isGroup = true;
			}
			this.IsSystemMenu = (Id == cIdxMyData || Id == cIdxHelpIdx || Id == cIdxExit || Id == cIdxReport);
			
			if (Id == cIdxReport) {
				// The reports entry is a group only when at least one "rep_" + id directive is
				// granted.
				isGroup = this.GetVisibOfMenuReports();
			}

			// With an expired password, only the exit entry survives.
			if (this.TheUser.IsPwdExpired) {
				hasPermiso = Id == cIdxExit;
			} 
			else {
				// A null CanSeeTheMenu denies every entry on this path.
				hasPermiso = ((isGroup || (this.TheUser.GetBoolDirectiveVal(Id))) && (this.CanSeeTheMenu!=null && this.CanSeeTheMenu(Id))); 			 
			}
				
			// A non-system leaf without a Target is always denied, whatever its permissions.
			if ((this.IsSystemMenu == false) && (Target.Length == 0) && (aIt.Current.HasChildren == false)) {
				hasPermiso = false;
			}
			if (hasPermiso && Target.Length > 0) {
				TheUser.Menus[Id] = Target;
				
			}
			return hasPermiso;
		}
		
		
		private bool GetVisibOfMenuReports() {
			if (this.TheUser.IsPwdExpired) {
				return false;
			}
			bool GrupoVisible = false;
			if (xpApp.ReportsNames.Count > 0) {
				for (int i = 0; i < xpApp.ReportsNames.Count; i++) {
					TTypeWrapper item = xpApp.ReportsNames[i] as TTypeWrapper;
					if (this.TheUser.GetBoolDirectiveVal("rep_" + item.Id)) {
						GrupoVisible = true;
						break;
					}
				}
			}
			return GrupoVisible;
		}
		

	}
}
