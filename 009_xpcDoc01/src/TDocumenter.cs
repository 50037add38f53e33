/*
 * Turns a model exported as XML, plus a class hierarchy text file, into a set of linked HTML pages
 * built from templates. DoYourThing loads the DataSet and the entities, copies theme files and
 * diagrams, writes one page per class from class.htm, and then expands Index.htm. Every template
 * goes through a macro parser whose callback is ReplaceMacros. That callback reads the *Actual
 * fields, so each loop sets the current entity, attribute, relation, method or menu row before it
 * expands a template. The index macros WriteMenuIndex and WriteUseCaseDocIndex also write the
 * per-use-case pages as a side effect while the index text is built.
 */
namespace xpcDoc01
{
	using System;
	using System.Collections;
	using System.Reflection;
	using System.Text;
	using System.Xml;
	using System.IO;
	using System.Data;
	using System.Text.RegularExpressions;
	using Brivivio.Foundation;

	/// <summary>
	/// One instance drives a whole run: construct it with the input and output folders, then call
	/// DoYourThing.
	/// </summary>
	public class TDocumenter
	{
		//------- members for read/write operations ----
		private string InDir;
		/// <summary>
		/// Output root; the theme and diagrams subfolders and all generated .htm pages are written
		/// here.
		/// </summary>
		private string OutDir;
		/// <summary>
		/// Folder of the running assembly, set at the start of DoYourThing; templates are read from
		/// its templates subfolder, so it must be set before any template method runs.
		/// </summary>
		private string BinDir;
		//------- members for information -----
		public Hashtable Classes; // key = EntityName,  value = TEntity
		/// <summary>
		/// The page, index and hierarchy code look entities up here by name, and so do the "Ent:"
		/// and relation macros, so a name missing here yields fallback text instead of a link.
		/// </summary>
		public Hashtable ClassesByName; // key = EntityName,  value = TEntity
		/// <summary>
		/// Sorted by LoadClasses once all entities are built, which fixes the order of the classes
		/// index and of class page generation.
		/// </summary>
		public ArrayList ClassesNames; // sorted array of entity names for quick access
		public DataRow[] info;
		/// <summary>
		/// Filled from Model.xml by DoYourThing; the application, menu and DocUseCases tables each
		/// need at least one row because their first row is read directly.
		/// </summary>
		public DataSet Model;
		/// <summary>
		/// Shared parser for the whole pages written by ProcesaTemplate; its default callback is
		/// ReplaceMacros, so every macro it meets is resolved against this instance.
		/// </summary>
		public TxpMacroParser MacroParser;
		// Actual xpobjects being processed
		private DataRow App;
		/// <summary>
		/// Top-level menu rows, walked recursively by GetWriteMenuIndex.
		/// </summary>
		private DataRow[] Menu;
		/// <summary>
		/// Use-case documentation rows, each turned into a ucd_&lt;id&gt;.htm page by
		/// WriteUseCaseDocIndex.
		/// </summary>
		private DataRow[] UseCasesDoc;
		// actual rows being processed
		DataRow UseCaseDocActual;
		/// <summary>
		/// Cursors read by ReplaceMacros: each loop sets one before expanding a nested template, so
		/// macros like AttrName or MethodCode resolve to that row. Only MenuActual is reset to null
		/// afterwards; the others keep the last row.
		/// </summary>
		DataRow MethodActual;
		DataRow AttrActual;
		DataRow RelationActual;
		/// <summary>
		/// Takes precedence over UseCaseDocActual in the UseCase* macros, so it must be null while
		/// use-case doc pages are written.
		/// </summary>
		DataRow MenuActual;
		TEntity EntActual;

		#region constructor
		/// <summary>
		/// Only stores the folders and wires the shared parser; nothing is read until DoYourThing.
		/// </summary>
		public TDocumenter(string aInDir, string aOutDir)
		{
			InDir = aInDir;
			OutDir = aOutDir;
			ClassesNames = new ArrayList();
			ClassesByName = new Hashtable();
			//------------
			this.Classes = new System.Collections.Hashtable();
			MacroParser = new TxpMacroParser(null);
			MacroParser.RegisterDefaultReplacementMethod(new MethodToGetAStringToReplaceAMacro(this.ReplaceMacros));
		}
		#endregion

		#region DoYourThing
		/// <summary>
		/// The call order matters: class pages and the index both read the entities that
		/// LoadClasses builds.
		/// </summary>
		public void DoYourThing(bool aInParallel)
		{
			try
			{
				// Templates are located next to the executable, not next to the input.
				BinDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				Model = new DataSet("DS");
				// InDir is joined directly with the file name here, so it must end with a
				// separator.
				FileStream xmlStream = new FileStream(InDir + "Model.xml", FileMode.Open);
				XmlTextReader xmlReader = new XmlTextReader(xmlStream);
				// ReadXml infers the tables and the nested relations, named parent_child, that the
				// GetChildRows calls below rely on.
				Model.ReadXml(xmlReader);
				xmlReader.Close();
				//------ data for templates ---------
				App = Model.Tables["application"].Rows[0];
				Menu = Model.Tables["menu"].Rows[0].GetChildRows("menu_menu");
				UseCasesDoc = Model.Tables["DocUseCases"].Rows[0].GetChildRows("DocUseCases_cdeuDoc");
				//------- classes -------
				Classes = new Hashtable();
				LoadClasses();
				// In parallel mode the theme copy runs on a background thread while the pages are
				// written. Class pages finish before GenIndice starts, because both use EntActual,
				// MenuActual and the other *Actual fields.
				if (aInParallel)
				{
					// This thread is never joined, so the index can be written before the copy
					// finishes.
					System.Threading.Thread th = new System.Threading.Thread(new System.Threading.ThreadStart(CopyThemeFiles));
					th.Start();
				}
				else
				{
					this.CopyThemeFiles();
				}
				// Class pages
				if (aInParallel)
				{
					System.Threading.Thread th = new System.Threading.Thread(new System.Threading.ThreadStart(GenPaginasDeClases));
					th.Start();
					// Join blocks right away, so the class pages finish before GenIndice while the
					// theme copy may still be running.
					th.Join();
				}
				else
				{
					GenPaginasDeClases();
				}
				// Expanding Index.htm also writes the uc_ and ucd_ pages through its index macros.
				GenIndice();
			}
			catch (Exception e)
			{
				// An exception on this thread ends the run, with its message and stack trace
				// written to DocumenterError.log in the input folder; exceptions raised inside the
				// started threads are not caught by this block.
				TextWriter w = File.CreateText(InDir + "DocumenterError.log");
				w.Write(e.Message + "\n" + e.StackTrace);
				w.Flush();
				w.Close();
				Console.Write(e.Message);
			}
		}
		#endregion

		#region private utils
		/// <summary>
		/// Overwrites existing files in both targets. The .jpg files from the input folder go to
		/// diagrams, which is where the UseCaseDiagram macro points its img tags.
		/// </summary>
		private void CopyThemeFiles()
		{
			string[] stylesheets = Directory.GetFiles(BinDir + @"\templates\theme\", "*.*");
			if (!Directory.Exists(OutDir + "\\theme"))
				Directory.CreateDirectory(OutDir + "\\theme");
			for (int i = 0; i < stylesheets.Length; i++)
				File.Copy(stylesheets[i], OutDir + @"\theme\" + Path.GetFileName(stylesheets[i]), true);
			//-------------
			stylesheets = Directory.GetFiles(InDir, "*.jpg");
			if (!Directory.Exists(OutDir + "\\diagrams"))
				Directory.CreateDirectory(OutDir + "\\diagrams");
			for (int i = 0; i < stylesheets.Length; i++)
				File.Copy(stylesheets[i], OutDir + @"\diagrams\" + Path.GetFileName(stylesheets[i]), true);
		}

		/// <summary>
		/// Reads LDeJerarquia.txt as ISO-8859-1.
		/// </summary>
		private void LoadClasses()
		{
			StreamReader s = new StreamReader(this.InDir + "\\LDeJerarquia.txt", Encoding.GetEncoding("ISO-8859-1"));
			string line = s.ReadLine();
			while (line != null)
			{
				// The loop has no read of its own: it ends only when the TEntity constructor,
				// which receives the reader and the current line by reference, advances line to
				// null.
				TEntity entity = new TEntity(this, s, ref line);
			}
			ClassesNames.Sort();
		}

		/// <summary>
		/// Index.htm is written to the output root under the same name.
		/// </summary>
		private void GenIndice()
		{
			ProcesaTemplate("Index.htm", "Index.htm");
		}

		/// <summary>
		/// Reads a template from BinDir\templates as UTF-8, expands it with the shared MacroParser
		/// and writes it to OutDir, replacing any file of that name. It is also entered from macro
		/// callbacks while Index.htm is still being expanded.
		/// </summary>
		private void ProcesaTemplate(string aFileName, string aOutFileName)
		{
			StreamReader s = new StreamReader(BinDir + @"\templates\" + aFileName, Encoding.GetEncoding("UTF-8"));
			string template = s.ReadToEnd();
			s.Close();
			MacroParser.ReplaceMacros(ref template);
			StreamWriter w = File.CreateText(OutDir + "\\" + aOutFileName);
			w.WriteLine(template);
			w.Close();
		}

		/// <summary>
		/// Each newline becomes an unclosed &lt;p&gt; tag: "a\nb" gives "a&lt;p&gt;b". A "\r\n"
		/// pair keeps its carriage return.
		/// </summary>
		private string TranslateDescription(string aDesc)
		{
			string s = aDesc.Replace("\n", "<p>");
			return s;
		}

		/// <summary>
		/// Angle brackets are escaped first so the &lt;br&gt; tags added next are not escaped
		/// themselves. Example: "if a&lt;b\n\tx" becomes
		/// "if&amp;nbsp;a&amp;lt;b&lt;br&gt;&amp;nbsp;&amp;nbsp;&amp;nbsp;&amp;nbsp;x".
		/// </summary>
		private string TranslateCode(string aDesc)
		{
			string s = aDesc.Replace("<", "&lt;");
			s = s.Replace(">", "&gt;");
			s = s.Replace("\n", "<br>");
			s = s.Replace(" ", "&nbsp;");
			s = s.Replace("\t", "&nbsp;&nbsp;&nbsp;&nbsp;");
			return s;
		}
		#endregion

		#region macro replacements
		/// <summary>
		/// Callback for every macro the parsers find. "Ent:" names are matched first; the rest form
		/// a fixed switch whose answers depend on the *Actual cursors. A missing cursor gives an
		/// empty string for class, attribute and use case macros, but "---" for relation and method
		/// macros.
		/// </summary>
		private string ReplaceMacros(object aSender, string aMacro)
		{
			string[] parts;
			if (aMacro.StartsWith("Ent:"))
			{
				// For "Ent:Order", parts[1] is "Order"; any text after a second colon is ignored.
				parts = aMacro.Split(':');
				TEntity ent = this.ClassesByName[parts[1]] as TEntity;
				if (ent != null)
					return String.Format(@"<a href='{0}.htm'>{1}</a>", ent.ModelID, ent.Name);
				else
					return "Class not found";
			}
			switch (aMacro)
			{
				case "AppName": return xpString.ToString(this.App["name"]);
				case "AppDescription": return TranslateDescription(xpString.ToString(this.App["description"]));
				// These three walk lists. For menus and use-case docs they also write pages while
				// building the returned links.
				case "WriteClassesIndex": return GetWriteClassesIndex(); 
				case "WriteMenuIndex": return GetWriteMenuIndex();
				case "WriteUseCaseDocIndex": return WriteUseCaseDocIndex();
				// classes
				case "ClassName": if (EntActual != null) return EntActual.Name; else return string.Empty;
				case "ClassID": if (EntActual != null) return EntActual.ModelID; else return string.Empty;
				case "ClassTable": if (EntActual != null) return EntActual["table"]; else return string.Empty;
				case "ClassDescription": if (EntActual != null) return TranslateDescription(xpString.ToString(EntActual["description"])); else return string.Empty;
				case "ClassHierarchy": if (EntActual != null) return WriteClassHierarchy(); else return string.Empty;
				// The PK and FK lists both render with AttrPKTemplate.htm. These three read
				// EntActual directly, so they belong in templates expanded while a class is
				// current.
				case "WriteClassPKList": return WriteClassAttrs(EntActual.PrimaryKeyRows, true);
				case "WriteClassFKList": return WriteClassAttrs(EntActual.ForeignKeyRows, true);
				case "WriteClassAttrList": return WriteClassAttrs(EntActual.Attrs, false);
				case "WriteClassRelationsTo": return WriteClassRelationsTo();
				case "WriteClassRelationsFrom": return WriteClassRelationsFrom();
				case "WriteClassMethods": return WriteClassMethods();
				// attributes
				case "AttrName": if (AttrActual != null) return xpString.ToString(AttrActual["name"]); else return string.Empty;
				case "AttrFieldName": if (AttrActual != null) return xpString.ToString(AttrActual["fieldname"]); else return string.Empty;
				case "AttrDataType": if (AttrActual != null) return xpString.ToString(AttrActual["datatype"]); else return string.Empty;
				// A size of "0" is shown as "-" and any other value as stored, so "40" stays "40".
				case "AttrSize":
					if (AttrActual != null)
					{
						string size = xpString.ToString(AttrActual["size"]);
						if (size == "0")
							return "-";
						else
							return size;
					}
					else
						return string.Empty;
				case "AttrNominal": if (AttrActual != null) return xpString.ToString(AttrActual["nominal"]); else return string.Empty;
				case "AttrRequired": if (AttrActual != null) return xpString.ToString(AttrActual["required"]); else return string.Empty;
				case "AttrDuplicity": if (AttrActual != null) return xpString.ToString(AttrActual["duplicity"]); else return string.Empty;
				case "AttrVisible": if (AttrActual != null) return xpString.ToString(AttrActual["visible"]); else return string.Empty;
				case "AttrPersistent": if (AttrActual != null) return xpString.ToString(AttrActual["persistent"]); else return string.Empty;
				case "AttrDescription": if (AttrActual != null) return TranslateDescription(xpString.ToString(AttrActual["description"])); else return string.Empty;
				// Menu rows win over use-case doc rows: a menu row supplies its caption, a
				// use-case doc row its name.
				case "UseCaseName":
					if (MenuActual != null) 
						return xpString.ToString(MenuActual["caption"]);
					else if (UseCaseDocActual != null)
					    return xpString.ToString(UseCaseDocActual["name"]); 
					else
						return string.Empty;
				// Only menu rows give an ID; on use-case doc pages this is empty.
				case "UseCaseID": 
					if (MenuActual != null) 
						return xpString.ToString(MenuActual["id"]);
					else 
						return string.Empty;
				case "UseCaseDescription": 
					if (MenuActual != null) 
						return TranslateDescription(xpString.ToString(MenuActual["description"]));
					else if (UseCaseDocActual != null)
						return TranslateDescription(xpString.ToString(UseCaseDocActual["description"]));
					else 
						return string.Empty;
				// Builds the path that CopyThemeFiles fills, so id 7 gives diagrams/CdeU_7.jpg.
				case "UseCaseDiagram": 
					if (MenuActual != null) 
						return "<img src='diagrams/CdeU_" + xpString.ToString(MenuActual["id"]) + ".jpg'>";
					else if (UseCaseDocActual != null)
						return "<img src='diagrams/CdeU_" + xpString.ToString(UseCaseDocActual["id"]) + ".jpg'>";
					else 
						return string.Empty;
				// relations
				case "RelationCardOri": if (RelationActual != null) return xpString.ToString(RelationActual["cardinalityOri"]); else return "---";
				case "RelationCardDest": if (RelationActual != null) return xpString.ToString(RelationActual["cardinalityDest"]); else return "---";
				// A link is returned only if the target name is in ClassesByName; otherwise
				// control breaks out of the switch and the macro-not-found text is returned.
				case "RelationTo": 
					if (RelationActual != null) 
					{
						TEntity t = ClassesByName[xpString.ToString(RelationActual["to"])] as TEntity;
						if (t != null)
							return String.Format(@"<a href='{0}.htm'>{1}</a>", t.ModelID, t.Name);
					}
					else
						return "---";
					break;
				// Same lookup as RelationTo, keyed by the from column.
				case "RelationFrom": 
					if (RelationActual != null) 
					{
						TEntity d = ClassesByName[xpString.ToString(RelationActual["from"])] as TEntity;
						if (d != null)
							return String.Format(@"<a href='{0}.htm'>{1}</a>", d.ModelID, d.Name);
					}
					else
						return "---";
					break;
				case "RelationKind": if (RelationActual != null) return xpString.ToString(RelationActual["kind"]); else return "---";
				case "MethodHeader": if (MethodActual != null) return xpString.ToString(MethodActual["header"]); else return "---";
				case "MethodType": if (MethodActual != null) return xpString.ToString(MethodActual["type"]); else return "---";
				case "MethodDescription": if (MethodActual != null) return TranslateDescription(xpString.ToString(MethodActual["description"])); else return "---";
				case "MethodCode": if (MethodActual != null) return TranslateCode(xpString.ToString(MethodActual["code"])); else return "---";
			}
			// Reached for names not in the switch and for relation ends whose class was not found.
			return "Macro not found: " + aMacro;
		}

		/// <summary>
		/// Each use-case doc row adds one link and, as a side effect, writes its ucd_&lt;id&gt;.htm
		/// page from useCaseDoc.htm.
		/// </summary>
		private string WriteUseCaseDocIndex()
		{
			StringBuilder sb = new StringBuilder();
			foreach (DataRow r in this.UseCasesDoc)
				this.GetWriteUseCaseDocIndexBranch(r, sb);
			return sb.ToString();
		}

		private void GetWriteUseCaseDocIndexBranch(DataRow aUseCase, StringBuilder aSB)
		{
			aSB.Append(String.Format(@"<a href='ucd_{0}.htm'>{1}</a><br>", xpString.ToString(aUseCase["id"]), xpString.ToString(aUseCase["name"])));
			// Must be set before ProcesaTemplate so the UseCase* macros on that page read this
			// row; it is not cleared afterwards.
			this.UseCaseDocActual = aUseCase;
			ProcesaTemplate("useCaseDoc.htm", "ucd_" + xpString.ToString(aUseCase["id"]) + ".htm");
		}

		/// <summary>
		/// Expands MethodTemplate.htm once per method of the current class, setting MethodActual
		/// first; a null Methods array yields an empty string.
		/// </summary>
		private string WriteClassMethods()
		{
			StringBuilder sb = new StringBuilder();
			foreach (DataRow r in EntActual.Methods ?? new DataRow[0])
			{
				this.MethodActual = r;
				sb.Append(this.GetStringFromTemplateFile("MethodTemplate.htm"));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Writes one node and recurses. A node with a non-empty ModelID is a class: it is linked,
		/// or shown unlinked in the highlight style when it is the class whose page is being built,
		/// and its Clasif list is walked. Any other node is written as a HierarchyClasif heading
		/// and its Children are walked. aSang is the indent prefix, and every node below the top
		/// also gets the HierarchyUp image.
		/// </summary>
		void WriteHierarchyBranch(TEntity aParent, StringBuilder aSB, TEntity aEntToHighlight, ref string aSang)
		{
			string sang1 = string.Empty;
			if (aSang.Length > 0)
				sang1 = "<img src='theme/HierarchyUp.gif'>";
			string sangOld = aSang;
			ArrayList subItems;
			if (aParent.ModelID != String.Empty)
			{
				if (aParent != aEntToHighlight)
					aSB.Append(String.Format(aSang + sang1 + "<span class='HierarchyClassNormal'><a href='{0}.htm'>{1}</a></span><br><br>", aParent.ModelID, aParent.Name));
				else
					aSB.Append(String.Format(aSang + sang1 + "<span class='HierarchyClassHighlight'>{0}</span><br><br>", aParent.Name));
				subItems = aParent.Clasif;
			}
			else
			{
				aSB.Append(String.Format(aSang + sang1 + "<span class='HierarchyClasif'>{0}</span><br>", aParent.Name));
				subItems = aParent.Children;
			}
			// Trace: the root enters with no prefix and passes 4 &nbsp; to its children. A child
			// of the root enters with 4, gets the image, and passes 4+16 = 20 to its own children.
			aSang = aSang + @"&nbsp;&nbsp;&nbsp;&nbsp;";
			// Direct children of the root get three extra indent steps: 16 &nbsp; in total instead
			// of 4.
			if (aParent.Parent != null && aParent.Parent.Parent == null)
			{
				aSang = aSang + @"&nbsp;&nbsp;&nbsp;&nbsp;";
				aSang = aSang + @"&nbsp;&nbsp;&nbsp;&nbsp;";
				aSang = aSang + @"&nbsp;&nbsp;&nbsp;&nbsp;";
			}
			for (int i = 0; i < subItems.Count; i++)
			{
				WriteHierarchyBranch(subItems[i] as TEntity, aSB, aEntToHighlight, ref aSang);
			}
			// Restoring the prefix keeps siblings at the same indent, since the recursive calls
			// change aSang by reference.
			aSang = sangOld;
		}

		/// <summary>
		/// Starts from the root of the current class, so the whole tree is drawn with this class
		/// highlighted.
		/// </summary>
		private string WriteClassHierarchy()
		{
			StringBuilder sb = new StringBuilder();
			TEntity p = EntActual.Root;
			string sang = string.Empty;
			WriteHierarchyBranch(p, sb, EntActual, ref sang);
			return sb.ToString();
		}

		/// <summary>
		/// aIsPKorFK selects AttrPKTemplate.htm over AttrTemplate.htm. AttrActual is set before
		/// each expansion, and a null array gives an empty string.
		/// </summary>
		private string WriteClassAttrs(DataRow[] aAttrs, bool aIsPKorFK)
		{
			StringBuilder sb = new StringBuilder();
			foreach (DataRow r in aAttrs ?? new DataRow[0])
			{
				this.AttrActual = r;
				if (aIsPKorFK)
					sb.Append(this.GetStringFromTemplateFile("AttrPKTemplate.htm"));
				else
					sb.Append(this.GetStringFromTemplateFile("AttrTemplate.htm"));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Both relation lists use RelationTemplate.htm; they differ only in which array of the
		/// current class is walked.
		/// </summary>
		private string WriteClassRelationsFrom()
		{
			StringBuilder sb = new StringBuilder();
			foreach (DataRow r in EntActual.RelationsFrom ?? new DataRow[0])
			{
				this.RelationActual = r;
				sb.Append(this.GetStringFromTemplateFile("RelationTemplate.htm"));
			}
			return sb.ToString();
		}

		private string WriteClassRelationsTo()
		{
			StringBuilder sb = new StringBuilder();
			foreach (DataRow r in EntActual.RelationsTo ?? new DataRow[0])
			{
				this.RelationActual = r;
				sb.Append(this.GetStringFromTemplateFile("RelationTemplate.htm"));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Unlike ProcesaTemplate, this returns the expanded text instead of writing a file. It
		/// builds a new parser per call with the same callback, so the nested expansion does not go
		/// through the MacroParser instance that may be expanding the enclosing page.
		/// </summary>
		private string GetStringFromTemplateFile(string aFileName)
		{
			StreamReader s = new StreamReader(BinDir + @"\templates\" + aFileName, Encoding.GetEncoding("UTF-8"));
			string template = s.ReadToEnd();
			s.Close();
			TxpMacroParser mp = new TxpMacroParser(null);
			mp.RegisterDefaultReplacementMethod(new MethodToGetAStringToReplaceAMacro(this.ReplaceMacros));
			mp.ReplaceMacros(ref template);
			return template;
		}

		/// <summary>
		/// Writes one index line per menu row: a leaf gets a link to uc_&lt;id&gt;.htm, and a row
		/// with children gets an unlinked SubMenu caption. Every row, leaf or not, also gets its
		/// own uc_&lt;id&gt;.htm page from useCase.htm, and children are indented four &amp;nbsp;
		/// deeper than their parent.
		/// </summary>
		private void GetWriteMenuIndexBranch(DataRow aParentMenu, StringBuilder aSB, ref string aSang)
		{
			DataRow[] _menu = aParentMenu.GetChildRows("menu_menu");
			if (_menu.Length == 0)
			{
				aSB.Append(String.Format(@"{0}<a href='uc_{1}.htm'>{2}</a><br>", aSang, xpString.ToString(aParentMenu["id"]), xpString.ToString(aParentMenu["caption"])));
			}
			else
			{
				aSB.Append(String.Format(@"<span class='SubMenu'>{0}{1}</span><br>", aSang, xpString.ToString(aParentMenu["caption"])));
			}
			// The page is written while MenuActual points at this row. Children overwrite the
			// field, and it is set to null at the end so later use-case doc pages fall back to
			// UseCaseDocActual.
			MenuActual = aParentMenu;
			ProcesaTemplate("useCase.htm", "uc_" + xpString.ToString(MenuActual["id"]) + ".htm");
			string oldSang = aSang;
			aSang = aSang + @"&nbsp;&nbsp;&nbsp;&nbsp;";
			foreach (DataRow r in _menu)
				this.GetWriteMenuIndexBranch(r, aSB, ref aSang);
			// Restores the indent for the next sibling.
			aSang = oldSang;
			MenuActual = null;
		}

		/// <summary>
		/// Starts the recursion with no indent for each top-level menu row.
		/// </summary>
		private string GetWriteMenuIndex()
		{
			StringBuilder sb = new StringBuilder();
			string sang = string.Empty;
			foreach (DataRow r in Menu)
				this.GetWriteMenuIndexBranch(r, sb, ref sang);
			return sb.ToString();
		}

		/// <summary>
		/// Lists classes in ClassesNames order; entities whose ModelID is null get no line.
		/// </summary>
		private string GetWriteClassesIndex()
		{
			TEntity en;
			StringBuilder sb = new StringBuilder();
			for (int t = 0; t < ClassesNames.Count; t++)
			{
				en = this.ClassesByName[ClassesNames[t]] as TEntity;
				if (en.ModelID != null)
					sb.Append(String.Format("<a href='{0}.htm'>{1}</a><br>", en.ModelID, en.Name));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Sets EntActual for each entity and writes class.htm to &lt;ModelID&gt;.htm; entities
		/// with an empty ModelID get no page. EntActual stays on the last entity after the loop.
		/// </summary>
		private void GenPaginasDeClases()
		{
			for (int i = 0; i < ClassesNames.Count; i++)
			{
				this.EntActual = ClassesByName[ClassesNames[i]] as TEntity;
				//---- write one HTML for each entity ------
				if (xpString.ToString(EntActual.ModelID) != string.Empty)
					ProcesaTemplate("class.htm", EntActual.ModelID + ".htm");
			}
		}
		#endregion

		/// <summary>
		/// Expands a template section inside a string passed by reference. The first span from
		/// aPatternIni to aPatternEnd is matched case-insensitively across lines, and because .+ is
		/// greedy it runs to the last end marker. The markers are stripped to leave a fragment,
		/// which is filled once per relation row except kind "Herencia", and the joined copies
		/// replace the whole span. If nothing matches, l is left unchanged.
		/// </summary>
		private void GetClassRelationsToDoc(ref string l, String aPatternIni, String aPatternEnd, string table1, string table2, DataRow aClassRow)
		{

			string fragment;

			string RetString = "";
			// The markers are read as regex syntax here but as plain text in the Replace calls
			// below; the two agree only when the markers contain no regex metacharacters.
			Regex reg = new Regex(aPatternIni + ".+" + aPatternEnd, RegexOptions.IgnoreCase | RegexOptions.Singleline);
			Match match = reg.Match(l);
			fragment = match.Value;
			fragment = fragment.Replace(aPatternIni, "");
			fragment = fragment.Replace(aPatternEnd, "");
			RetString = "";


			// Reads the child rows of the first table1 row under the class; a class with no such
			// row makes the [0] index throw.
			info = aClassRow.GetChildRows(table1)[0].GetChildRows(table2);
			string s = "";
			foreach (DataRow r in info)
			{
				// do not include inheritance
				if (r["kind"].ToString() != "Herencia")
				{
					s = Regex.Replace(fragment, "%%RelationFrom%%", r["from"].ToString());
					s = Regex.Replace(s, "%%RelationTo%%", r["to"].ToString());
					s = Regex.Replace(s, "%%RelationKind%%", r["kind"].ToString());
					s = Regex.Replace(s, "%%RelationCardOri%%", r["cardinalityOri"].ToString());
					s = Regex.Replace(s, "%%RelationCardDest%%", r["cardinalityDest"].ToString());
					RetString = RetString + s + "\r\n";
				}
			}
			l = reg.Replace(l, RetString);
		}

		/// <summary>
		/// Uses the same marker scheme as GetClassRelationsToDoc, filling attribute placeholders
		/// for every row with no kind filter; AttrName comes from the fieldname column.
		/// </summary>
		private void GetClassPKToDoc(ref string l, String aPatternIni, String aPatternEnd, string table1, string table2, DataRow aClassRow)
		{

			string fragment;
			string RetString = "";
			Regex reg = new Regex(aPatternIni + ".+" + aPatternEnd, RegexOptions.IgnoreCase | RegexOptions.Singleline);
			Match match = reg.Match(l);
			fragment = match.Value;
			fragment = fragment.Replace(aPatternIni, "");
			fragment = fragment.Replace(aPatternEnd, "");
			RetString = "";

			info = aClassRow.GetChildRows(table1)[0].GetChildRows(table2);
			string s = "";
			foreach (DataRow r in info)
			{
				s = Regex.Replace(fragment, "%%AttrName%%", r["fieldname"].ToString());
				s = Regex.Replace(s, "%%AttrKind%%", r["kind"].ToString());
				s = Regex.Replace(s, "%%AttrDescription%%", r["description"].ToString());
				s = Regex.Replace(s, "%%AttrDataType%%", r["datatype"].ToString());
				// Size is shown only for char types: "char " trims to char and keeps its size,
				// while "int" gets "-".
				if (r["datatype"].ToString().Trim() != "char")
				{
					s = Regex.Replace(s, "%%AttrSize%%", "-");
				}
				else
				{
					s = Regex.Replace(s, "%%AttrSize%%", r["size"].ToString());
				}
				s = Regex.Replace(s, "%%AttrNominal%%", r["nominal"].ToString());
				s = Regex.Replace(s, "%%AttrRequired%%", r["required"].ToString());
				s = Regex.Replace(s, "%%AttrDuplicity%%", r["duplicity"].ToString());
				s = Regex.Replace(s, "%%AttrVisible%%", r["visible"].ToString());
				s = Regex.Replace(s, "%%AttrPersistent%%", r["persistent"].ToString());
				s = Regex.Replace(s, "%%AttrReadOnly%%", r["readonly"].ToString());
				RetString = RetString + s + "\r\n";
			}


			l = reg.Replace(l, RetString);
		}

		/// <summary>
		/// Joins the names under class_childs with " &lt;br&gt; ", or returns the fixed "No tiene."
		/// text when there are none; the first class_childs row must exist.
		/// </summary>
		private string GetClassChildsToDoc(DataRow aClassRow)
		{
			string RetStr = "";
			info = aClassRow.GetChildRows("class_childs")[0].GetChildRows("childs_child");
			foreach (DataRow r in info)
			{
				RetStr = RetStr + r["name"].ToString() + " <br> ";
			}
			if (RetStr == "")
			{
				RetStr = "No tiene.";
			}
			return RetStr;
		}

		/// <summary>
		/// Same as GetClassChildsToDoc, but over the class_parents relation.
		/// </summary>
		private string GetClassParentsToDoc(DataRow aClassRow)
		{
			string RetStr = "";
			info = aClassRow.GetChildRows("class_parents")[0].GetChildRows("parents_parent");
			foreach (DataRow r in info)
			{
				RetStr = RetStr + r["name"].ToString() + " <br> ";
			}
			if (RetStr == "")
			{
				RetStr = "No tiene.";
			}
			return RetStr;
		}

		/// <summary>
		/// Writes the parents, children, keys, attributes and relations of a class to the console.
		/// The break at the end of the loop body stops after the first class row.
		/// </summary>
		private void PrintValues(DataSet ds, String label)
		{
			DataRow[] drs;
			DataTable dt = ds.Tables["class"];
			foreach (DataRow c in dt.Rows)
			{
				Console.WriteLine("Class: " + c["name"]);
				Console.WriteLine("   Desc: " + c["description"]);
				drs = c.GetChildRows("class_parents")[0].GetChildRows("parents_parent");
				Console.WriteLine("   Parents: ");
				foreach (DataRow r1 in drs)
				{
					Console.WriteLine("      " + r1["name"]);
				}
				drs = c.GetChildRows("class_childs")[0].GetChildRows("childs_child");
				Console.WriteLine("   Childs: ");
				foreach (DataRow r1 in drs)
				{
					Console.WriteLine("      " + r1["name"]);
				}
				drs = c.GetChildRows("class_pk")[0].GetChildRows("pk_attrpk");
				Console.WriteLine("   PK: ");
				foreach (DataRow r1 in drs)
				{
					Console.WriteLine("      " + r1["name"]);
					Console.WriteLine("      " + r1["description"]);
				}
				drs = c.GetChildRows("class_fk")[0].GetChildRows("fk_attrfk");
				Console.WriteLine("   FK: ");
				foreach (DataRow r1 in drs)
				{
					Console.WriteLine("      " + r1["name"]);
					Console.WriteLine("      " + r1["description"]);
				}
				drs = c.GetChildRows("class_attributes")[0].GetChildRows("attributes_attrdata");
				Console.WriteLine("   Attributes: ");
				foreach (DataRow r1 in drs)
				{
					Console.WriteLine("      " + r1["name"]);
					Console.WriteLine("      " + r1["description"]);
				}
				drs = c.GetChildRows("class_relationsTo")[0].GetChildRows("relationsTo_relationTo");
				Console.WriteLine("   Relations to: ");
				foreach (DataRow r1 in drs)
				{
					Console.WriteLine("      " + r1["from"] + " ---> " + r1["to"]);
				}
				drs = c.GetChildRows("class_relationsFrom")[0].GetChildRows("relationsFrom_relationFrom");
				Console.WriteLine("   Relations from: ");
				foreach (DataRow r1 in drs)
				{
					Console.WriteLine("      " + r1["from"] + " ---> " + r1["to"]);
				}
				break;
			}
		}
	}
}
