using System;
using System.Data;
using System.Text;
using System.Collections.Generic;

/// <summary>
/// Column of a TbaxDefTable; a column registers itself in its table's cols when setData runs.
/// </summary>
public sealed class TbaxDefColumn {
    
    public TbaxDefTable theTable;         //the table to which this column belongs

    public string name;                   //the column name
    string datatype;                      //the column data type

    bool isPK;   //is this column a primary key component (part of it)

    public TbaxDefColumn (TbaxDefTable aTable) {
        theTable = aTable;
    } //new

    /// <summary>
    /// Call once per column. Dictionary.Add throws on a null name or on a name already in the
    /// table, and the key match is case-sensitive.
    /// </summary>
    public void setData (string aColName, string aDataType, bool aIsKey) {
        name = aColName;
        datatype = aDataType;
        isPK = aIsKey;
        theTable.cols.Add(name, this);
    } //setData

    public void writeDefToStr (StringBuilder aSb) {
        aSb.AppendLine ("    " + name + " : " + datatype);
    } //writeDefToStr
    
} //TbaxDefColumn

public sealed class TbaxDefPK {
    TbaxDefTable theTable;  //the table to which this pk refers
    public List<TbaxDefColumn> cols = new List<TbaxDefColumn>();    //the pk columns as such
    
    public TbaxDefPK (TbaxDefTable aTbl) {
        theTable = aTbl;
    } //new
    
    //does this pk have a column with the same name => candidate for "join" from another table
    public TbaxDefColumn hasColCompatibleWith (TbaxDefColumn aCol) {
        foreach(TbaxDefColumn pkCol in this.cols)
            if (aCol.name.Equals (pkCol.name, StringComparison.InvariantCultureIgnoreCase))
                return pkCol;
        return null;
    } //hasColCompatibleWith

    public void writeDefToStr (StringBuilder aSb) {
        aSb.AppendLine ("  PK: ");
        foreach (var col in cols) 
            col.writeDefToStr(aSb);
    } //writeDefToStr
} //TbaxDefPK

public class TbaxDefRelation {
    TbaxDefTable ori;
    public TbaxDefTable target;
    TbaxDefTablesJoin join;
    public TbaxDefRelation (TbaxDefTable aOriTbl, TbaxDefTable aTargetTbl, TbaxDefTablesJoin aJoin) {
        ori    = aOriTbl;
        target = aTargetTbl;
        join   = aJoin;
    } //new

    public void writeDefToStr (StringBuilder aSb) {
        aSb.AppendLine ("    Relation from " + ori.name + " to " + target.name + "\n         on " + getCondition());
    } //writeDefToStr
    
    string getCondition() {
        return join.getConditionAsStr();
    } //getCondition
} //TbaxDefRelation

public sealed class TbaxDefTable {
    public string name;                   //the table name
    public readonly Dictionary<String, TbaxDefColumn> cols;   //this are the columns, indexed by column name
    public readonly TbaxDefPK pkDef;                          //this is the pk as such

    public readonly List<TbaxDefRelation> relsAsOri;     //here we will have a list of the relations of type  this.pkDef -> other Table.pkDef 
    public readonly List<TbaxDefRelation> relsAsTarget;   //here we will have a list of the relations of type  other Table.pkDef -> this.pkDef 
    
    public TbaxDefTable (String aName) {
        name = aName;
        cols = new Dictionary<String, TbaxDefColumn>();
        pkDef = new TbaxDefPK(this);
        relsAsOri    = new List<TbaxDefRelation>();
        relsAsTarget = new List<TbaxDefRelation>();
    } //new

    /// <summary>
    /// One row per column. DBNull in IsKey reads as not key. The type loses its prefix and is
    /// lower-cased, so "System.Int32" becomes "int32".
    /// </summary>
    public void getMetaData (DataTable aSchemaTable) {
        foreach(DataRow dr in aSchemaTable.Rows) {
            bool isKey = dr["IsKey"].ToString() == "True";
            string cName = dr["ColumnName"] as string;
            string dataType = dr["DataType"].ToString().Replace("System.", string.Empty).ToLower();
            
            var col = new TbaxDefColumn (this);
            col.setData (cName, dataType, isKey);

            // Pk columns keep the order of the schema rows.
            if (isKey)
                pkDef.cols.Add (col);
        } //for each
    } //getMetaData

    /// <summary>
    /// Run on every table before any table runs getRelationsWithOtherTablesAsTarget. Each call
    /// appends again, so a second run duplicates relations.
    /// </summary>
    public void getRelationsWithOtherTablesAsOrigin (List<TbaxDefTable> aTbls) {
        foreach (var aOriTbl in aTbls) {
            if (aOriTbl == this)
                continue;
            getRelationsWithAsOri (aOriTbl);
        }//for        
    } //getRelationsWithOtherTablesAsOrigin

    /// <summary>
    /// Only copies relations already built by the other tables as origin. Run it before they are
    /// built and the list stays incomplete.
    /// </summary>
    public void getRelationsWithOtherTablesAsTarget (List<TbaxDefTable> aTbls) {
        foreach (var aOriTbl in aTbls) {
            if (aOriTbl == this)
                continue;
            getRelationsWithAsTarget (aOriTbl);
        }//for        
    } //getRelationsWithOtherTablesAsTarget

    private void getRelationsWithAsTarget (TbaxDefTable aOriTbl) {
        foreach (var rel in aOriTbl.relsAsOri) {
            if (rel.target == this) 
                relsAsTarget.Add(rel);
        }
    } //getRelationsWithAsTarget

    /// <summary>
    /// This table is the origin. Every column of aTargetTbl whose name matches a pk column here is
    /// paired with it. One match from a composite pk is enough to make a relation.
    /// </summary>
    private void getRelationsWithAsOri (TbaxDefTable aTargetTbl) {
        if (aTargetTbl == this)  //target is self?
            return;
        
        var pkJoin = new TbaxDefTablesJoin();
        
        //localize column names in aTbl that match primary key column names in this table
        foreach (var kv in aTargetTbl.cols) {
            var pColThis = kv.Value;
            
            var pColOther = pkDef.hasColCompatibleWith (pColThis);
            if (pColOther != null) {
                pkJoin.addCols (pColOther, pColThis);
            }
        } //foreach

        //at least one column with the same name was found:
        //so there exists a relation!
        if (pkJoin.exists()) {
            var rel = new TbaxDefRelation (this, aTargetTbl, pkJoin);
            relsAsOri.Add (rel);
        }
    } //getRelationsWithAsOri

    public void writeDefToStr (StringBuilder aSb) {
        aSb.AppendLine (this.name);
        this.pkDef.writeDefToStr(aSb);

        aSb.AppendLine ("Columns:");
        foreach(var kvData in this.cols) 
            kvData.Value.writeDefToStr(aSb);
            
        aSb.AppendLine ("Relations as Ori:");
        foreach (var rel in relsAsOri) 
            rel.writeDefToStr(aSb);

        aSb.AppendLine ("Relations as Target:");
        foreach (var rel in relsAsTarget) 
            rel.writeDefToStr(aSb);
    } //writeDefToStr
} //TbaxDefTable

/// <summary>
/// Column pairs joined by index; addCols is the only way in, so both lists always have the same
/// length.
/// </summary>
public sealed class TbaxDefTablesJoin {
    readonly List<TbaxDefColumn> oriCols    = new List<TbaxDefColumn>();  //columns in ori
    readonly List<TbaxDefColumn> targetCols = new List<TbaxDefColumn>();  //columns in target that match (but can have other names) the columns in ori index-by-index

    public void addCols (TbaxDefColumn aOriCol, TbaxDefColumn aTargetCol) {
        oriCols.Add (aOriCol);
        targetCols.Add (aTargetCol);
    } //addCols

    public bool exists() {
        return oriCols.Count > 0;
    } //exists

    /// <summary>
    /// Each pair gets its own line, and lines after the first start with AND. Example: ORDERS.ID
    /// paired with LINES.ID gives "( ORDERS.ID = LINES.ID )". No pairs gives an empty string.
    /// </summary>
    public string getConditionAsStr() {
        var sbCondition = new StringBuilder(1080);
        int i = 0;
        string sAnd = string.Empty;

        foreach (var oriCol in oriCols) {
            var fkCol = targetCols[i++];
            sbCondition.AppendLine (sAnd + "( " + oriCol.theTable.name + "." + oriCol.name + " = " + fkCol.theTable.name + "." + fkCol.name + " )");
            sAnd = " AND ";
        }
        return sbCondition.ToString();
    } //getConditionAsStr
} //TbaxDefTablesJoin
