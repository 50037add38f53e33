using System;
using System.IO;
using System.Data;
using System.Collections;
using Brivivio.Foundation;
using System.Text.RegularExpressions;

namespace xpcDoc01
{
	public class TEntity
	{
		// Unequivocal ID - TDocumenter instantiates a TEntity, it gets its own documenter reference to the entire model
		public TDocumenter doc;

		// Let's the TEntity structure go upwards
		public TEntity Parent;

		// An ID in case the model has one
		public string ModelID;

		// The upper block path is its name. It can be repeated amongst models.
		public string Name;

		// rol(Rol)   class(Cla)   entity(Ent)
		public string Kind;

		// Content: Primary Key, Foreign Key, Data, Relations From, Relations To and Methods
		// These properties are a bit loosely defined and each clase shall use them under its own
		// rules. Only the set of entities in Children can be reliably used within xpc
		// classes.
		public ArrayList Roles;
		public ArrayList Clasif;
		public ArrayList Children;

		// Direct references to the application layer definitions
		public DataRow Data;

		// Direct references to the underlying definitions
		public DataRow[] PrimaryKeyRows;
		public DataRow[] ForeignKeyRows;
		public DataRow[] Attrs;
		public DataRow[] RelationsTo;
		public DataRow[] RelationsFrom;
		public DataRow[] ClassParent;
		public DataRow[] ClassChildren;
		public DataRow[] Methods;
		private int Level;

		public TEntity( TDocumenter aDoc, StreamReader aSR, ref string aLine )
		{
			this.InitEntity( aDoc, aSR, ref aLine );
		}

		/// <summary>
		/// The parent must already be initialised, because its doc reference and lists are used
		/// here.
		/// </summary>
		public TEntity( TEntity aParent, StreamReader aSR, ref string aLine )
		{
			this.Parent = aParent;
			this.InitEntity( this.Parent.doc, aSR, ref aLine );

			// A kind other than Rol, Cla or Ent is built and registered in the documenter but
			// linked to no list of its parent.
			switch ( this.Kind )
			{
				case "Rol":
					this.Parent.Roles.Add( this );
					break;
				case "Cla":
					this.Parent.Clasif.Add( this );
					break;
				case "Ent":
					this.Parent.Children.Add( this );
					break;
			}
		}

		/// <summary>
		/// Returns an empty string when no model row was found or for a Cla entry, which never
		/// looks one up.
		/// </summary>
		public string this[ string aIdx ]
		{
			get
			{
				if ( this.Data != null )
					return xpString.ToString( this.Data[ aIdx ] );
				else
					return "";
			}
		}

		/// <summary>
		/// Climbs Parent links up to the entity that has no parent.
		/// </summary>
		public TEntity Root
		{
			get
			{
				if ( this.Parent != null )
					return this.Parent.Root;
				else
					return this;
			}
		}

		public DataRow FindDataRow()
		{
			// Only the first class row whose id matches is used. The child rows of the first key,
			// attribute, relation, parent, child and method group fill the arrays. Groups that are
			// absent leave their arrays null; the class page shows them as empty sections.
			foreach ( DataRow theRow in this.doc.Model.Tables[ "class" ].Rows )
				if ( xpString.ToString( theRow[ "id" ] ) == this.ModelID )
				{
					// Primary Key
					if ( theRow.GetChildRows( "class_pk" ).Length > 0 )
						this.PrimaryKeyRows = theRow.GetChildRows( "class_pk" )[ 0 ].GetChildRows( "pk_attrpk" );

					// Foreign Key
					if ( theRow.GetChildRows( "class_fk" ).Length > 0 )
						this.ForeignKeyRows = theRow.GetChildRows( "class_fk" )[ 0 ].GetChildRows( "fk_attrfk" );

					// Attributes
					if ( theRow.GetChildRows( "class_attributes" ).Length > 0 )
						this.Attrs = theRow.GetChildRows( "class_attributes" )[ 0 ].GetChildRows( "attributes_attrdata" );

					// Relations to other entities
					if ( theRow.GetChildRows( "class_relationsTo" ).Length > 0 )
						this.RelationsTo = theRow.GetChildRows( "class_relationsTo" )[ 0 ].GetChildRows( "relationsTo_relationTo" );

					// Relations from other entities
					if ( theRow.GetChildRows( "class_relationsFrom" ).Length > 0 )
						this.RelationsFrom = theRow.GetChildRows( "class_relationsFrom" )[ 0 ].GetChildRows( "relationsFrom_relationFrom" );

					// Superior entity. These ones are rarely used
					if ( theRow.GetChildRows( "class_parents" ).Length > 0 )
						this.ClassParent = theRow.GetChildRows( "class_parents" )[ 0 ].GetChildRows( "parents_parent" );

					// Entities inheriting from this one. Hardly ever used
					if ( theRow.GetChildRows( "class_childs" ).Length > 0 )
						this.ClassChildren = theRow.GetChildRows( "class_childs" )[ 0 ].GetChildRows( "childs_child" );

					// Methods
					if ( theRow.GetChildRows( "class_methods" ).Length > 0 )
						this.Methods = theRow.GetChildRows( "class_methods" )[ 0 ].GetChildRows( "methods_method" );

					return theRow;
				}
			return null;
		}

		public void InitEntity( TDocumenter aDoc, StreamReader aSR, ref string aLine )
		{
			this.Roles = new ArrayList();
			this.Clasif = new ArrayList();
			this.Children = new ArrayList();
			this.doc = aDoc;
			string[] theParts;
			// Each outline line has the form Kind:Name or Kind:Name:ModelID. A line without a
			// colon throws on theParts[1], and colons inside the name shift the ID.
			theParts = aLine.Split( new char[ 1 ] { ':' } );
			this.Kind = theParts[ 0 ].Trim();
			this.Name = theParts[ 1 ];
			if ( theParts.Length > 2 )
				this.ModelID = theParts[ 2 ];
			// Level is the count of leading spaces: the match is the run of spaces plus the first
			// word character, so "    Ent:X" gives 5 - 1 = 4. A line with no word character gives
			// no match and a level of -1.
			this.Level = Regex.Match( aLine, " *[\\w]" ).Length - 1;
			if ( this.ModelID == null )
				this.ModelID = string.Empty;

			// A class is not really a container, but we need explicit references inside the document to 
			//	access the object where it is defined
			aDoc.Classes[ this.ModelID ] = this;

			// Class names can be duplicated
			if ( aDoc.ClassesNames.IndexOf( this.Name ) == -1 )
				aDoc.ClassesNames.Add( this.Name );

			// The class name can be used as a key beyond the ID
			aDoc.ClassesByName[ this.Name ] = this;

			// We won't seek the class within the model, as we would a resulting class from
			//	a merge tool, since this documenter only uses the pure model definition.
			if ( this.Kind != "Cla" )
				this.Data = this.FindDataRow();

			// Initialize counter to 0 for this level below
			int theNewLevel = 0;

			// Note that we are content with reading a fairly TEXT file. We could use the source XML
			//	without intermediate text transformation, but it makes no sense.
			aLine = aSR.ReadLine();

			// We are pretty at peace with this recursion, however we could use a breadth-first digger
			while ( aLine != null )
			{
				if ( aLine != null )
					theNewLevel = Regex.Match( aLine, " *[\\w]" ).Length - 1;
				// Each child constructor reads ahead and leaves the next unread line in aLine
				// through the ref parameter. That is why the loop tests it again here: a line at
				// this entity's level or shallower belongs to an ancestor and is handed back up
				// the recursion.
				if ( aLine == null || theNewLevel <= this.Level ) // Gone backwards from reentrance so we ought to stop
					break;
				new TEntity( this, aSR, ref aLine );
			}
		}
	}

	class MainClass
	{
		[STAThread]
		static void Main( string[] args )
		{
			if ( args.Length < 2 )
				throw new Exception( "Usage: xpcDoc01 \"XML File with Model definitions\" \"Output directory\"" );

			string theWorkPath = args[ 0 ];
			string theOutputPath = args[ 1 ];

			// Paths are joined by plain concatenation, so both must end with a backslash.
			if ( !theWorkPath.EndsWith( @"\" ) ) theWorkPath += @"\";
			if ( !theOutputPath.EndsWith( @"\" ) ) theOutputPath += @"\";
			if ( !Directory.Exists( theOutputPath ) )
				Brivivio.foundation.sydanoOSFiles.createDir( theOutputPath );
			DateTime theRunStart = DateTime.Now;
			TDocumenter theDoc = new TDocumenter( theWorkPath, theOutputPath );
			theDoc.DoYourThing( true );
			TextWriter theTW = File.CreateText( theWorkPath + "Documenter.log" );
			theTW.WriteLine( theWorkPath );
			theTW.WriteLine( theOutputPath );
			theTW.WriteLine( "Ini: " + theRunStart.ToString() );
			theTW.WriteLine( "End: " + DateTime.Now.ToString() );
			// The elapsed run time in milliseconds, read after the documenter has finished.
			theTW.WriteLine( (long)DateTime.Now.Subtract( theRunStart ).TotalMilliseconds );
			theTW.Flush();
			theTW.Close();
		}
	}
}
