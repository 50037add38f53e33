using System;
using System.Collections;
using System.Text;
using System.Data.SqlClient;
using System.Web;
using System.Web.Caching;
using System.Globalization;

using Brivivio.Foundation;
using Brivivio.BusinessMetaObjects;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.GZip;

namespace Brivivio.DAL
{
	/// <summary>
	/// Handle the construction of sql Queries
	/// </summary>
	public class TxpSQLBuilder
	{
		protected ArrayList Fields; 
		protected ArrayList Tables;
		protected ArrayList CustomJOINSpecs;

		protected ArrayList WHEREConditionsFixed;
		public ArrayList    WHEREConditions;

		protected  StringBuilder SELECT;
		protected  StringBuilder FROM;
		protected  StringBuilder WHERE;
		protected  StringBuilder ORDERBY;

		public  int		 NumOfRowsToLimit = 0;
		protected  ArrayList OrderBySpec;
		protected  TiSQLBuilderUseCache  UseCache;
		public     string CacheID = "";
		public     bool SELECTDistinct = false;
		protected  string NavTableName;
		protected  bool   HasWHERE;
		public string ReservedWordAfterATable;
		public string ASSpec = " AS ";
		public string DelimForStrings = "'";

		public string SessionID;

		public  Foundation.TxpUser TheUser;

		public TxpSQLBuilder(Foundation.TxpUser aUser, string aSessionID )
		{
			SessionID = aSessionID;
			TheUser   = aUser;
			Fields    = new ArrayList();
			Tables    = new ArrayList();			
			CustomJOINSpecs = new ArrayList();
			WHEREConditions		  = new ArrayList();
			WHEREConditionsFixed  = new ArrayList();
			SELECT    = new StringBuilder();
			FROM      = new StringBuilder();
			WHERE     = new StringBuilder();
			ORDERBY   = new StringBuilder();
			OrderBySpec = new ArrayList();
			UseCache   = TiSQLBuilderUseCache.No;
		}

		public  void AddField( string aFieldName )
		{
			AddField( aFieldName, -1 );
		}

		public  void AddField( string aFieldName, int aOrder)
		{
			// -1 appends. Any other value is passed to ArrayList.Insert, which throws if it is
			// negative or greater than Count.
			if( aOrder == -1 )
				Fields.Add( aFieldName );
			else
				Fields.Insert( aOrder, aFieldName );
		}

		public void AddFields( string aFields )
		{
			// We add fields, and convert them to array automatically
			string[] parts = aFields.Split(';');
			Fields.AddRange( parts );							
		}


		public void AddTable( string aTables )
		{
			// We add tables, and convert them to array automatically
			string[] parts = aTables.Split(';');
			Tables.AddRange( parts );							
		}

		public  void AddWHERECondition( string aConditions )
		{
			// The conditions formed by an array of conditions are ANDed when they are generated
			string[] parts = aConditions.Split(';');
			WHEREConditions.AddRange( parts );
		}


		public  void AddFixedWHERECondition( string aConditions )
		{
			// The conditions formed by an array of conditions are ANDed when they are generated
			string[] parts = aConditions.Split(';');

			// Important note: Fixed conditions must not be added to a cache object. This is why they are added in
			// a proper memory set
			WHEREConditionsFixed.AddRange( parts );
		}

		/// <summary>
		/// The parts are built in this order: date format, SELECT, FROM, fixed WHERE, variable
		/// conditions, ORDER BY.
		/// </summary>
		public string GetSELECT()
		{
			StringBuilder SQL = new StringBuilder();
			// SET DATEFORMAT YMD makes the server read date literals as year-month-day, matching
			// GetDateTime4SQL.
			SQL.Append(this.GetSETDATEFORMATSentence("YMD") + "\n");
			CreateSELECT(SQL);
			GetBodyQuery(SQL);
			CreateORDERBY(SQL);
			return SQL.ToString();
		}

		public  void GetBodyQuery(StringBuilder aSQL)
		{
			CreateFROM(aSQL);
			CreateWHERE(aSQL);		
			AddWHEREVariableConditions(aSQL);
		}

		/// <summary>
		/// The same FROM and WHERE are used, without the field list or ORDER BY.
		/// </summary>
		public  string GetSELECTForCOUNT()
		{
			StringBuilder SQL = new StringBuilder();
			SQL.Append(this.GetSETDATEFORMATSentence("YMD") + "\n");
			SQL.Append("SELECT COUNT(*)\n");			
			GetBodyQuery(SQL);

			return SQL.ToString();
		}

		/// <summary>
		/// Reads one page using the positions stored by GetCREATENavTable. With aPageInit 21 and
		/// aPageSize 10, it takes the RowNo values whose Ids are 21 to 30. The WHERE conditions of
		/// this builder are not added again, because the nav table already holds only matching
		/// rows.
		/// </summary>
		public  string GetSELECTForNavCache( string aMainTableAliasInSELECT, int aPageInit, int aPageSize )
		{
			
			// Nav cache is based on a wellknown table, with columns: the resultset order and the Id field		
			// This is how we log the order of the rows retrieved by the SELECT produced by this object.  

			StringBuilder SQL = new StringBuilder();
			
			this.CreateSELECT(SQL);
			this.CreateFROM(SQL);
			// HasWHERE is set so that AddPaginationConditions does not write a second WHERE.
			SQL.Append(" WHERE \n");
			HasWHERE = true;
			
			StringBuilder NavSQL = new StringBuilder();
			ArrayList Conds = new ArrayList();
			
			// The name is built as in GetCREATENavTable. SessionID "s1" with CacheID "Orders.List"
			// gives "zz_s1_Orders_List".
			if (xpString.ToString(NavTableName) == "")
			{				
				NavTableName = "zz_" + this.SessionID + "_" + this.CacheID.Replace(".", "_");
			}
			    
			NavSQL.Append("(\n");
			NavSQL.Append("\t" + aMainTableAliasInSELECT + ".s_RowNo IN (\n");
            NavSQL.Append("\t\t\tSELECT TOP " + aPageSize.ToString () + " RowNo FROM " + NavTableName + " (NOLOCK)\n" );
			NavSQL.Append("\t\t\tWHERE Id >= " + aPageInit.ToString () + "\n");
			NavSQL.Append("\t\t\tORDER BY Id ASC\n");
			NavSQL.Append("\t\t)\n");
			NavSQL.Append(")\n");
			
			Conds.Add(NavSQL.ToString());
			
			AddPaginationConditions ( Conds, SQL);

			CreateORDERBY(SQL);		
			
			return SQL.ToString();
		}

		public  string GetSELECTToGetIdFromRowNo( string aRowNo )
		{
			if (xpString.ToString(NavTableName) == "") 
			{
				this.NavTableName = NavTableName = "zz_" + this.SessionID + "_" + this.CacheID.Replace(".", "_");
			}

			return string.Format ("SELECT Id FROM " + this.NavTableName + " (NOLOCK) WHERE RowNo = " + aRowNo);
									
		}		


		/// <summary>
		/// Stores the result order. Rows are inserted in ORDER BY order, so the IDENTITY Id gives
		/// each row its 1-based position. The main table must expose s_RowNo under
		/// aMainTableAliasInSELECT.
		/// </summary>
		public  string GetCREATENavTable( string aMainTableAliasInSELECT)
		{
			StringBuilder SQL = new StringBuilder();
			
			NavTableName = "zz_" + this.SessionID + "_" + this.CacheID.Replace(".", "_");
			SQL.Append("if not exists (select * from sysobjects where id = object_id(N'[" + this.NavTableName + "]') and OBJECTPROPERTY(id, N'IsTable') = 1)\n");
			SQL.Append("CREATE TABLE " + this.NavTableName + "(\n");
			SQL.Append("\tId int IDENTITY(1,1),\n");
			SQL.Append("\tRowNo int\n");
			SQL.Append("\tPRIMARY KEY (Id)\n");
			SQL.Append(")\n");
			
			// The table is kept if it already exists and is emptied, so every call starts the
			// positions again at Id 1.
			SQL.Append("TRUNCATE TABLE " + this.NavTableName+ "\n");
			SQL.Append("INSERT INTO " + this.NavTableName + " (RowNo)\n");
						
			SQL.Append("SELECT TOP " + xpApp.NumberOfRowsNavCache + " " + aMainTableAliasInSELECT + ".s_RowNo \n");

			CreateFROM(SQL);
			CreateWHERE(SQL);
			AddWHEREVariableConditions(SQL);
			CreateORDERBY(SQL);
			return SQL.ToString();
		}


		protected virtual void CreateSELECT(StringBuilder aSQL)
		{
			// A cached fragment is reused as it is, with no check against the current Fields.
			// Reset removes the entries for a CacheID. Reads are skipped in a console app, and
			// writes happen only in a web app.
			if( ! xpApp.IsConsoleApp && UseCache ==  TiSQLBuilderUseCache.Yes && xpApp.Cache != null && xpApp.Cache[CacheID + "_SELECT"] != null  ) 
			{				
				// The cached StringBuilder instance itself becomes SELECT. Nothing may append to
				// SELECT after this point, or the cached text changes too.
				SELECT = (StringBuilder)xpApp.Cache[CacheID + "_SELECT"];
				aSQL.Append( SELECT );				
				return;
			}

			SELECT = new StringBuilder();
			
			SELECT.Append("SELECT \n");
			
			if( SELECTDistinct )
			{
				SELECT.Append("  DISTINCT \n");
			}
			if (  NumOfRowsToLimit > 0 )
			{
				SELECT.Append("TOP " + this.NumOfRowsToLimit.ToString() + "\n");
			}

			string coma;
			for( int i = 0; i < Fields.Count; i++)
			{
				// Empty entries are skipped; a trailing ';' given to AddFields produces one.
				if( Fields[i].ToString() == "")
					continue;
				if( i < (Fields.Count- 1) )
					coma = ",\n";
				else 
					coma = "\n";
				SELECT.Append("       " + GetSELECTFieldFromFieldDefinition(Fields[i].ToString())  + coma );
			}
			SELECT.Append("\n");

			if( UseCache ==  TiSQLBuilderUseCache.Yes && xpApp.IsWebApp ) 
			{				
				xpApp.Cache.Insert(CacheID + "_SELECT", 
									   SELECT,
									   null,   //Cache dependency
									   Cache.NoAbsoluteExpiration,
									   TimeSpan.FromMinutes( xpApp.SessionTimeout ),
									   CacheItemPriority.High,
									   null );  //Call back function
			}
			aSQL.Append( SELECT );
		}

		// Columns
		// This special sintaxis is used with the convention: # as sign of alias
		// ##AliasName#FieldName#AliasForReturn  
		// ##AliasName#c(FieldName;A;D)#AliasForReturn  -  (c) is expanded with the (mode) and the fields divided by ;
		private string GetSELECTFieldFromFieldDefinition( string aFieldDef)
		{
			return GetSELECTFieldFromFieldDefinition( aFieldDef, false, false);
		}
		private string GetSELECTFieldFromFieldDefinition( string aFieldDef, bool aJustFieldsNotAlias)
		{
			return GetSELECTFieldFromFieldDefinition( aFieldDef, aJustFieldsNotAlias, false );
		}
		/// <summary>
		/// A definition is "Alias#Field#ReturnAlias" and must have at least three parts.
		/// "o#Name#CustName" gives "o.Name AS CustName". With an empty Field, the third part is
		/// returned as a raw expression.
		/// </summary>
		private string GetSELECTFieldFromFieldDefinition( string aFieldDef, bool aJustFieldsNotAlias, bool aJustAlias)
		{
			string[] parts = aFieldDef.Split('#');
			if( parts[1].Length  != 0 )
			{
				// A field list with ';', or one starting with "(c)", becomes a concatenation.
				// "p#First;Last#Full" gives "(ISNULL(p.First, '') + ' ' + ISNULL(p.Last, '')) AS
				// Full".
				if( parts[1].IndexOf(";") > -1 || parts[1].IndexOf("(c)") == 0 )
				{
					// ConcatenatedFields				
					parts[1] = GetFieldsConcatenated( parts[0], parts[1] );
				}
				else
					if( parts[0].Length != 0 )
						parts[1] = parts[0] + "." + parts[1];
				if( aJustFieldsNotAlias )
					return parts[1];
				if( aJustAlias )
					return parts[2];
				return parts[1] + ASSpec + parts[2];
			}
			return parts[2];
		}

		protected virtual void CreateFROM( StringBuilder aSQL)
		{
			if( ! xpApp.IsConsoleApp && UseCache ==  TiSQLBuilderUseCache.Yes && xpApp.Cache != null && xpApp.Cache[CacheID + "_FROM"] != null  ) 
			{				
				FROM = (StringBuilder)xpApp.Cache[CacheID + "_FROM"];
				aSQL.Append( FROM );				
				return;
			}
			
			FROM = new StringBuilder();			
			FROM.Append(" FROM \n");

			int i;
			string[] parts;
			for( i = 0; i < Tables.Count; i++)
			{
				if( Tables[i].ToString() == "")
					continue;
				// An entry is "Table#Alias#Conditions" and must have three parts. An entry with
				// both an alias and conditions becomes a LEFT JOIN, so the first table is given
				// without conditions.
				parts = Tables[i].ToString().Split('#');
				// This sintaxis for JOINS is like this:  TableName # TableAlias # Conditions.
				if( parts[2] != "" )
				{
					if( parts[1] != "")
						FROM.Append(" LEFT JOIN ");				
					FROM.Append(parts[0]);				
					if ( parts[1] != "")
					{
						FROM.Append(ASSpec + parts[1]);
					}
					// The base class leaves this null, which Append treats as empty. The Oracle
					// subclass sets it to an empty string.
					FROM.Append(ReservedWordAfterATable);
					if ( parts[2] != "")
						FROM.Append("\n ON (\n" + parts[2] + "\n)");
				}
				else 
				{
					FROM.Append(parts[0]);				
					if ( parts[1] != "")
						FROM.Append(ASSpec + parts[1]);
					FROM.Append(ReservedWordAfterATable);
				}
			}
			
			foreach ( string aJoinSpec in CustomJOINSpecs )
			{			
				// A custom join is "JoinType#Table#Condition". "INNER#t2 b#a.Id=b.Id" gives "INNER
				// JOIN t2 b ON (a.Id=b.Id)".
				string[] aJoinParts = aJoinSpec.Split('#');
				FROM.Append( aJoinParts[0] + " JOIN " + aJoinParts[1] + "\n");
				FROM.Append( "    ON (" + aJoinParts[2] + ")\n");
			}					

			FROM.Append("\n");

			if( UseCache ==  TiSQLBuilderUseCache.Yes && xpApp.IsWebApp ) 
			{
				xpApp.Cache.Insert(CacheID + "_FROM", 
					FROM,
					null,   //Cache dependency
					Cache.NoAbsoluteExpiration,
					TimeSpan.FromMinutes( xpApp.SessionTimeout ),
					CacheItemPriority.High,
					null );  //Call back function
			}

			aSQL.Append( FROM );

		}

		/// <summary>
		/// Joins the conditions with AND, except next to the words "and", "or" and "not", after "("
		/// and before ")". For example ["a=1", "b=2"] gives "a=1 AND b=2", while ["a=1", "or",
		/// "b=2"] gives the three items with no AND. The connector words are compared in lower case
		/// after trimming.
		/// </summary>
		protected virtual void GetConditions(StringBuilder aSQL, ArrayList Conds, bool aForceToBeginWithAND)
		{
			string previousCondition = "";
			string nextCondition = "";
			
			for ( int i = 0; i < Conds.Count; i++)
			{
				if( aForceToBeginWithAND ||
					(
						previousCondition != "" 
						&& previousCondition != "or"   && previousCondition != "and" && previousCondition != "not"
						&& previousCondition != "(" 
						&& xpString.ToString(Conds[i]) != ")" 
						&& nextCondition != "or"   && nextCondition != "and" 
						&& nextCondition != ")" 
					) 
				  ) {
					aSQL.Append("   AND ");
				}
				else
					aSQL.Append("   ");
				// Only the first condition can be forced to start with AND, so a group can be
				// appended after other conditions.
				aForceToBeginWithAND = false;

				//We put the iner condition;
				aSQL.Append( Conds[i] + "\n"); 

				previousCondition = Conds[i].ToString().ToLower().Trim();
				if( i < (Conds.Count - 2) )
					nextCondition     = Conds[i + 1].ToString().ToLower().Trim();
				else
					nextCondition     = "";

			}
			aSQL.Append("\n");
		}

		
		protected virtual void CreateWHERE( StringBuilder aSQL )
		{				
			// When there are no fixed conditions, nothing is emitted and HasWHERE stays unchanged.
			// AddWHEREVariableConditions then writes the WHERE keyword itself.
			if( WHEREConditionsFixed.Count == 0 )
				return;		

			// Only the fixed conditions are cached under CacheID + "_WHERE". The variable
			// conditions are always appended fresh afterwards.
			if( ! xpApp.IsConsoleApp && UseCache ==  TiSQLBuilderUseCache.Yes && xpApp.Cache != null && xpApp.Cache[CacheID + "_WHERE"] != null  ) 
			{				
				WHERE = (StringBuilder)xpApp.Cache[CacheID + "_WHERE"];
				aSQL.Append( WHERE );				
				HasWHERE = true;
				return;
			}

			WHERE = new StringBuilder();
			WHERE.Append(" WHERE \n");
			HasWHERE = true;
			GetConditions(WHERE, WHEREConditionsFixed, false );

			if( UseCache ==  TiSQLBuilderUseCache.Yes && xpApp.IsWebApp ) 
			{				
				xpApp.Cache.Insert(CacheID + "_WHERE", 
					WHERE,
					null,   //Cache dependency
					Cache.NoAbsoluteExpiration,
					TimeSpan.FromMinutes( xpApp.SessionTimeout ),
					CacheItemPriority.High,
					null );  //Call back function
			}

			aSQL.Append( WHERE );
		}

		private void AddWHEREVariableConditions(StringBuilder aSQL )
		{				
			if( WHEREConditions.Count == 0 )
				return;
			bool forceCondToBeginWithAnd;
			if( WHEREConditionsFixed.Count == 0 )
			{
				aSQL.Append(" WHERE \n");
				HasWHERE = true;
				forceCondToBeginWithAnd = false;
			}
			else
			{
				// The variable conditions are put in parentheses and ANDed as one group after the
				// fixed ones. The parentheses are added to WHEREConditions itself and stay there
				// after the call.
				WHEREConditions.Insert( 0, "(");
				WHEREConditions.Add( ")" );
				forceCondToBeginWithAnd = true;
			}
				
			GetConditions( aSQL, WHEREConditions, forceCondToBeginWithAnd );
			aSQL.Append("\n");
		}

		private void AddPaginationConditions( ArrayList aPagConditions, StringBuilder aSQL)
		{
			//Assumption, don't cache the WHERE when this function is used
			if( ! HasWHERE && aPagConditions.Count > 0 )
				aSQL.Append(" WHERE \n");
			GetConditions( aSQL, aPagConditions, false );
			aSQL.Append("\n");
		}

		protected virtual void CreateORDERBY(StringBuilder SQL)
		{
			if( OrderBySpec.Count == 0 )
				return;
			SQL.Append("ORDER BY\n");

			string[] parts;
			string aField;
			string aOrderBy;
			int i = 0;
			foreach( string oneItem in OrderBySpec )
			{
				// "Field|A" sorts ascending and "Field|D" descending. Any other indicator, or no
				// '|', leaves the server default.
				if ( oneItem.IndexOf('|') > -1 )
				{
					parts = oneItem.Split('|');
					if ( parts[1] == "A" )
						aOrderBy = " ASC";
					else if ( parts[1] == "D" )
						aOrderBy = " DESC";
					else
						aOrderBy = "";
					aField = parts[0];
				}
				else
				{
					aField = oneItem;
					aOrderBy = "";
				}

				if( i < OrderBySpec.Count - 1 )
					SQL.Append(aField + aOrderBy + ", \n");
				else
					SQL.Append(aField + aOrderBy + "");
				i++;
			}

		}

		public virtual string	GetTIMESTAMPFunction4SQL()
		{
			return "";
		}

		public virtual	string	GetNULL4SQL()
		{
			return "NULL";
		}
		public virtual string	GetDateTime4SQL()
		{
			return GetDateTime4SQL(System.DateTime.Now);
		}
		public virtual	string	GetDateTime4SQL(DateTime aDateTime)
		{
			// The invariant culture keeps the separators fixed whatever the thread culture is.
			return "'" + aDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff", DateTimeFormatInfo.InvariantInfo)   + "'";
		}
		public virtual string GetSETDATEFORMATSentence(string s)
		{
			return "SET DATEFORMAT " + s;
		}
		

		public virtual string	GetFieldsConcatenated(string aAlias, string aFields)
		{			
			string RetVal;		
						
			string[] aFieldsArray = aFields.Split(';');
			string toBeConcatenated = "(";
            string aConcatenatedFragment;
			for( int i = 0; i < aFieldsArray.Length; i++)
			{
				// A "(c)" prefix casts a non-text column to VARCHAR(50) instead of wrapping it in
				// ISNULL, so it can be joined with ' '.
				if( aFieldsArray[i].IndexOf("(c)") == 0 ) 
					aConcatenatedFragment = "CAST(" + aAlias + "." + aFieldsArray[i].Replace("(c)", "") + " AS VARCHAR(50))";
				else
					aConcatenatedFragment = "ISNULL(" + aAlias + "." + aFieldsArray[i] + ", '')";
				if( i < aFieldsArray.Length - 1)
					toBeConcatenated = toBeConcatenated + aConcatenatedFragment  + " + ' ' + ";
				else
					toBeConcatenated += aConcatenatedFragment;
			}
			toBeConcatenated += ")";
			RetVal = toBeConcatenated;
			return RetVal;
		}

		/// <summary>
		/// The cache entries removed are those of the new aCacheID. OrderBySpec is kept and is
		/// cleared only by ResetOrderBySpec.
		/// </summary>
		public void Reset(string aCacheID, TiSQLBuilderUseCache aUseCache)
		{
			this.UseCache = aUseCache;
			this.CacheID  = aCacheID;
			Fields.Clear();
			Tables.Clear();
			WHEREConditionsFixed.Clear();
			WHEREConditions.Clear();
			CustomJOINSpecs.Clear();
			HasWHERE = false;
			if( xpApp.Cache != null ) 
			{
				xpApp.Cache.Remove(CacheID + "_SELECT");
				xpApp.Cache.Remove(CacheID + "_FROM");
				xpApp.Cache.Remove(CacheID + "_WHERE");
			}
		}

		public virtual string CreateSQLToRetrieveText(string aTableName, string aWHERECondition, string aFieldName)
		{
			return string.Format("SELECT {0} FROM {1}{2} WHERE {3}", aFieldName, aTableName, ReservedWordAfterATable, aWHERECondition);
		}

		public string CreateSQLToSETText(string aTableName, string aWHERECondition, string aFieldName, string aText)
		{
			// Single quotes in aText are doubled to keep the literal closed.
			return string.Format("UPDATE {0} SET {1} = '{2}' WHERE {3}", aTableName, aFieldName, (aText == null ? null : aText.Replace("'", "''")), aWHERECondition);
		}
		public string CreateSQLToSETText(string aTableName, string aWHERECondition, ArrayList aAttrs)
		{
			StringBuilder SQL = new StringBuilder();

			SQL.Append( string.Format("UPDATE " + aTableName + " SET ") );
			int i = 0;
			foreach(TxpAttribute anAttribute in aAttrs )
			{
				if( i < (aAttrs.Count-1) )
					SQL.Append(anAttribute.FieldName + "=" + anAttribute.GetValue4SQLWHERE() + ", ");
				else
					SQL.Append(anAttribute.FieldName + "=" + anAttribute.GetValue4SQLWHERE() + "");
				i++;
			}
			SQL.Append(" WHERE " + aWHERECondition);
			return SQL.ToString();
		}


		public void ResetOrderBySpec()
		{
			OrderBySpec.Clear();
		}
		public void AddOrderBySpec(string aFieldName, string aOrderByIndicator)
		{
			// An empty indicator adds nothing, so that field is not sorted.
			if( aOrderByIndicator != "")
				OrderBySpec.Add( aFieldName + "|" + aOrderByIndicator );
		}
		public void AddOrderBySpec(string aSpec)
		{
			OrderBySpec.Add( aSpec );
		}
		public void AddJOINSpec(string aJOINSpec)
		{
			CustomJOINSpecs.Add( aJOINSpec );
		}

		/// <summary>
		/// For varchar columns, an empty string counts as no value, together with NULL. With "="
		/// this gives "((f IS NULL)OR (f = ''))".
		/// </summary>
		public virtual string GetNoValueCondition(TxpAttribute aAttr, string aOper)
		{
			string aRetVal = "";
			if( aOper == "=" )
			{
				aRetVal = "(" + aAttr.FieldNameForCondition + " IS NULL)";
				if ( aAttr.DBTypeAsStr == "varchar" )
					aRetVal += "OR (" + aAttr.FieldNameForCondition + " = '')";
			}
			else
			{
				aRetVal = "(" + aAttr.FieldNameForCondition + " IS NOT NULL)";
				if ( aAttr.DBTypeAsStr == "varchar" )
					aRetVal += "AND (" + aAttr.FieldNameForCondition + " <> '')";
			}
			aRetVal = "(" + aRetVal + ")";
			return aRetVal;
		}

		public virtual string GetDROPTable(string aTable)
		{
			return
				"if exists (select * from dbo.sysobjects where id = object_id(N'[" + aTable + "]') and OBJECTPROPERTY(id, N'IsUserTable') = 1)\n" +
				"\t\tdrop table [" + aTable + "]\n";
		}

		public virtual string CreateSQLForDWQueryTable(ArrayList aCols, ArrayList aRows, ArrayList aMedi)
		{
			string SQL;

			SQL = "SELECT \n";

			string mFields = "";
			foreach(TxpAttribute anAttr in aRows)
				mFields += ", " + GetSELECTFieldFromFieldDefinition(anAttr.GetDefinitionForSQLBuilder()) + "\n";
			
			foreach(TxpAttribute anAttr in aCols)
				mFields += ", " + GetSELECTFieldFromFieldDefinition(anAttr.GetDefinitionForSQLBuilder()) + "\n";

			// Substring(2) removes the leading ", ". It throws if aRows and aCols are both empty.
			SQL	+= "  " + mFields.Substring(2);

			string mTable           = "";
			string mTableAlias      = "";
			foreach(TxpAttribute anAttr in aMedi)
			{
				SQL +=", SUM(" + GetSELECTFieldFromFieldDefinition(anAttr.GetDefinitionForSQLBuilder()) + ")" + ASSpec + anAttr.FieldName + "\n";
				
				// The table and alias are taken from the last measure, so all measures are
				// expected to share one class.
				mTable      = anAttr.TheClass.TableName;
				mTableAlias = anAttr.TheClass.NameForCode;
			}
			
			SQL	+="INTO dwTable01\n";
			SQL +="FROM\n";
			SQL += mTable + " " + mTableAlias + "(NOLOCK)\n";
			
			foreach(TxpAttribute anAttr in aCols)
				if (anAttr.IsRelational)
					SQL +=" LEFT JOIN " + anAttr.RelationalInstance.TableName + " " + anAttr.RelationalInstance.NameForCode +" (NOLOCK)  ON (" + string.Format(anAttr.RelationalJoinCondition, mTableAlias) + ")\n";

			foreach(TxpAttribute anAttr in aRows)
				if (anAttr.IsRelational)
					SQL +=" LEFT JOIN " + anAttr.RelationalInstance.TableName + " " + anAttr.RelationalInstance.NameForCode +" (NOLOCK)  ON (" + string.Format(anAttr.RelationalJoinCondition, mTableAlias) + ")\n";
			
			mFields = "";
			foreach(TxpAttribute anAttr in aRows)
				mFields += ", " + GetSELECTFieldFromFieldDefinition(anAttr.GetDefinitionForSQLBuilder(), true) + "\n";
			
			foreach(TxpAttribute anAttr in aCols)
				mFields += ", " + GetSELECTFieldFromFieldDefinition(anAttr.GetDefinitionForSQLBuilder(), true) + "\n";

			// GROUP BY repeats the column expressions without aliases. ORDER BY below uses only
			// the return aliases.
			SQL	+="GROUP BY\n";
			SQL	+= "  " + mFields.Substring(2);


			mFields = "";
			foreach(TxpAttribute anAttr in aRows)
				mFields += ", " + GetSELECTFieldFromFieldDefinition(anAttr.GetDefinitionForSQLBuilder(), false, true) + "\n";


			foreach(TxpAttribute anAttr in aCols)
				mFields += ", " + GetSELECTFieldFromFieldDefinition(anAttr.GetDefinitionForSQLBuilder(), false, true) + "\n";

			SQL += "ORDER BY\n";
			SQL += "  " + mFields.Substring(2);

			return SQL;
		}
		public virtual string GetSQLToPrepareTableToLoadData( string aTableName, 
														string aFieldsDefInCREATETable, 
														bool aTruncateTable, 
														bool aAllowSimLoad, 
														string aSessionID2DeleteRecs)
		{
			string aScript, anScript;
			aScript = string.Empty;
			
			// Order of the steps: empty the existing table, remove this session's rows, then
			// create the table if it is missing.
			if( aTruncateTable )
			{
				aScript  += "if exists (select * from dbo.sysobjects where id = object_id(N'[" + aTableName + "]') and OBJECTPROPERTY(id, N'IsUserTable') = 1)\n";
				aScript  += "BEGIN\n";
				aScript  += "  TRUNCATE TABLE " + aTableName + "\n";
				aScript  += "END\n";
			}

			if( aAllowSimLoad )
			{
				aScript  += "if exists (select * from dbo.sysobjects where id = object_id(N'[" + aTableName + "]') and OBJECTPROPERTY(id, N'IsUserTable') = 1)\n";
				aScript  += "BEGIN\n";
				anScript  = aScript;	
				// Single quotes are doubled so the session ID stays inside the string literal.
				anScript += "  DELETE " + aTableName + " WHERE SessionID = '" + (aSessionID2DeleteRecs == null ? null : aSessionID2DeleteRecs.Replace("'", "''")) + "'\n";
				aScript   = anScript;
				aScript  += "END\n";
			}

			if( aFieldsDefInCREATETable.Length > 0 )
			{
				aScript += "if not exists (select * from dbo.sysobjects where id = object_id(N'[" + aTableName + "]'))\n";
				aScript += "BEGIN\n";
				aScript += "  CREATE TABLE " + aTableName + "(\n";
				if( aFieldsDefInCREATETable.StartsWith("#") )  //We pass the field definitions in the x1234 format
					aScript += "     " + GetCREATETABLEFields( aFieldsDefInCREATETable );
				else
					aScript += "     " + aFieldsDefInCREATETable;
				aScript += "  )\n";
				aScript += "END\n";
			}

			return aScript;
		}

		/// <summary>
		/// "#x1#DateTime#x2#double#" splits into "", "x1", "DateTime", "x2", "double", "" and gives
		/// "x1 datetime,\nx2 float". An odd part without a following type is dropped.
		/// </summary>
		private string GetCREATETABLEFields( string aFieldsDef)
		{
			//#x1#DateTime#x2#double#"
			string aScript = "";
			string[] parts = aFieldsDef.Split('#');
			
			for( int i = 1; i + 1 < parts.Length; i = i + 2 )
			{
				aScript += parts[i] + " " + GetDBDataTypeFromString( parts[i + 1] );   // we expect #x1 DateTime x2 double #
				if( i + 3 < parts.Length )
					aScript += ",\n";
			}

			return aScript;
		}

		private string GetDBDataTypeFromString(string aDataType)
		{
			aDataType = aDataType.ToLower();

            switch (aDataType)
            {
                case "datetime":
                    return "datetime";
                case "double":
                    return "float";
                case "int":
                    return "int";
                default:
                    break;
            }

			// "varchar(20)" splits at '(' and is rebuilt as "varchar(20)". Any other unknown type
			// becomes varchar(100).
			string[] parts = aDataType.Split( '(' );
			if( parts[0] == "varchar" )
				return "varchar(" + parts[1];

			return "varchar(100)";
		}

		public string GetFunctionForJustDate(string aFieldName)
		{
			// A datetime cast to float is days plus a time fraction. Round with a nonzero third
			// argument truncates the fraction, giving midnight of the same day.
			return "CAST(Round(CAST(" + aFieldName + " as float), 0, 1) as datetime)" ;
		}

	}

	public class TxpSQLBuilderOracle : TxpSQLBuilder
	{
		/// <summary>
		/// Oracle takes no keyword after a table name, and SYSDATE gives the current timestamp.
		/// </summary>
		public TxpSQLBuilderOracle(Foundation.TxpUser aUser, String aSessionID) : base(aUser, aSessionID)
		{
			ReservedWordAfterATable = String.Empty;
		}

		public override string GetTIMESTAMPFunction4SQL()
		{
			return "SYSDATE";
		}
	}
}
