using System;
using System.Web.UI;
using System.IO;
using System.Data;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using System.Security.Principal;

using Brivivio.Foundation;
using Brivivio.Internet;
using Brivivio.DAL;


namespace Brivivio.BusinessMetaObjects
{
/// <summary>
/// Description of TxpClass.
/// </summary>
public class TxpClass: IDisposable
{
	#region :: Constants
	
    public const int crsoper_ValidateAndSave         =  0;
    public const int crsoper_GetRecord               =  1;
    public const int crsoper_UpdateRecord            =  2;
    public const int crsoper_SaveFilter              =  3;
    public const int crsoper_DeleteFilter            =  4;
    public const int crsoper_ExecCommand             =  5;
    public const int crsoper_RefreshServerInstance   =  6;
    public const int crsoper_DoFastLookup            =  7;
    public const int crsoper_GetBLOBInfo             =  8;
    public const int crsoper_ProcessDialogResponse   =  9;
    public const int crsoper_Logout                  = 10;
    public const int crsoper_SaveSettings            = 11;
    public const int crsoper_ToXL                    = 12;
    public const int crsoper_SetInitialFilter        = 13;
    public const int crsoper_SaveInitialFilter       = 14;
    public const int crsoper_SRFirst                 = 15;
    public const int crsoper_SRNext                  = 16;
    public const int crsoper_SRPrior                 = 17;
    public const int crsoper_SRLast                  = 18;
    public const int crsoper_DeleteRecord            = 19;
    public const int crsoper_GetDataForClientSide    = 20;
    public const int crsoper_AcceptDraft             = 21;
    public const int crsoper_SaveDesignData          = 22;
    public const int crsoper_Operation_DeleteTemporalBLOBs = 23;
    public const int csroper_GetRelationalDataSet    = 24;
    public const int crsoper_SetTextMeasures         = 25;
    public const int crsoper_GetBLOBImageDefaults    = 26;
    public const int crsoper_User_GetData            = 27;

    /// <summary>
    /// Markers written into s_UserU and s_Tag of records created by tests.
    /// </summary>
    private const int cIdUserToMarkTestRecords = -9909909;
    private const int cTagToMarkTestRecords    = -9909909;
    
    /// <summary>
    /// s_Tag value that marks a record as a draft until AcceptDraft clears it.
    /// </summary>
    public const int cTagToMarkDraftRecords    = -55000;
    /// <summary>
    /// Seed for the identity output parameter when the key is null.
    /// </summary>
    public const int cPKNull                   = -50000;
    

    public const string ccmdexecResultID           = "$/%~";
    public const string ccmdexecShowMessage        = "shwmsg~";
    public const string ccmdexecOpenPage           = "opnpge~";
    public const string ccmdexecRefreshRecord      = "rfrshr~";
    public const string ccmdexecRefreshRecordAndMaster = "rfrmast~";
    public const string ccmdexecShowMessageAndRefreshRecord = "shwrfsh~";
    public const string ccmdexecOpenDialog              = "opndlg~";
    public const string ccmdexecRefreshDataSet          = "fullref~";
    public const string ccmdexecRemoveActualRecordFromUI= "delarec~";
    public const string ccmdexecTransferToPage          = "transf2~";
    public const string ccmdexecRefreshClassContainerOfClassID = "refcc~";
    public const string ccmdexecInsertNewRecord         = "insnr~";
    public const string ccmdexecDoNothing               = "donone~";
    public const string ccmdexecLoadPageInWorkArea      = "ldpgwa~";
    public const string ccmdexecRefreshDataSetOfCCOfClassID = "frefcc~";


	#endregion
	#region :: Public Properties

    public TxpUser          TheUser;

    public TxpAppLogger     AppLogger;
    public String           ClassID;
    public int              ClassIntID;
    public String           NameUI;
    public String           NameUIPlural;
    public String           NameForCode;
    public String           TableName;
    public String           PreferredClassContainerTitle = "";
    public String           ManualSQL = "";
    public bool             LinearPagination = false;
    public TxpPK            PK;
    public TxpAttribute     AttrRelationalOwner = null;
    public ArrayList        Attrs;
    public Hashtable        Fields;
    public ArrayList        SortedAttrs;
    public ArrayList        CustomAttrsManualAdded;

    public Hashtable        Commands;
    public ArrayList        CommandsSorted;

    public ArrayList        Filters;
    public TxpFilter        ActiveFilter;
    public Hashtable        RDFConfigs;

    protected String        _LastOperResponse = "";
    public TxpMDLink        MasterLink     = null;
    public TxpClass         Master         = null;

    public TxpClass         CurrentDetail  = null;
    public TxpDBConnection  DBCx;
    public TxpSQLBuilder    SQLBuilder;
    public DataSet          TheDataSet;
    private DataSet         TheDataSet4Read;
    public bool             UseDistinctInSelect = false;
    public string           SQL;
    private string          SQLCount;
    private string          SQLNavCache;
    public TxpAttribute     s_RowNo;
    public TxpAttribute     AttrFastLookup;
    public bool             Paginate;
    public bool             NeedToRepaginate;
    private bool            KeepActualPageOnRefresh;
    public int              PageFirstRowNo;
    public int              PageSize;
    public int              TotalOfRecords;
    public int              PageActual;
    public int              TotalOfPages;
    public TiBrowseMode     BrowseMode;
    public ArrayList        ClassHierarchy;
    protected String        spDELETEName;
    protected String        spPOSTName;
    protected bool          _HasRelationals;
    public Hashtable        DetailLinks;
    public bool             IsInserting = false;

    public string           CustomParams
    {
        get { return _CustomParams; }
        set { _CustomParams = value; }
    }
    protected string        _CustomParams = String.Empty;


    public string           AttrActualFieldName;
    public string           IdActual;
    public string           IdMasterActual
    {
        get { return _IdMasterActual; }
        set
        {
            // Once set, NeedToRepaginate stays true until a page refresh clears it. Assigning an
            // unchanged id does not clear it.
            NeedToRepaginate = NeedToRepaginate || (_IdMasterActual != value);
            _IdMasterActual = value;
        }
    }
    public string           _IdMasterActual;
    public bool             IsMasterInGUI;
                                                                                                                  
    public TiOperation      CurrentOperation;
    public String           FastCatalogIdx;
    
    public bool             IsInFastCatalog
    {
        get { return _IsInFastCatalog; }
        set
        {
        	_IsInFastCatalog = value;
        	// Setting the flag, whether true or false, also sets PageSize to 15.
        	PageSize = TxpClass.crsoper_SRFirst;
        }
    }
    private bool            _IsInFastCatalog;


    public ArrayList        NominalFields;
    public ArrayList        RelationalFields;
    public ArrayList        ClassifiersFields;
    public ArrayList        BLOBAttrs;
    public ArrayList        TextAttrs;
    public ArrayList        TextWithFormatAttrs;
    
    protected ArrayList     SQLFields;
    protected ArrayList     SQLTables;
    protected ArrayList     SQLConditions;
    protected ArrayList     SQLConditionsMD;
    protected ArrayList     SQLDesignConditions;
    protected ArrayList     SQLRDFConditions;
    protected ArrayList     SQLCustomConditions;
    protected ArrayList     SQLMasterVariableConditions;
    protected ArrayList     SQLCustomJOINSpec;
    protected ArrayList     SQLFastFilterConditions;
    protected ArrayList     SQLCustomOrderBy;
    protected ArrayList     SQLMasterFilterConditions;
    protected ArrayList     SQLMasterFilterConditionsCopy;
    protected ArrayList     SQLNominalRDFConditions;
    public StringCollection CmdsToRemoveOnUI;
    public String           IdRecordToPos;
    protected int           inavRowIdx;
    protected int           inavCurrRecNo;
    public DataRow          dsRow;
	protected TxpStatesMap  StatesMap;

    public TxpClassUIManager  UIManager;
    public bool               DontLoadDataSetInNextCall;
    public CssStyleCollection TmpFormDivDetailsStyle;
    public CssStyleCollection TmpFormBtnAcceptDraftStyle;
    public CssStyleCollection TmpFormBtnSaveStyle;
    public AttributeCollection TmpFormBtnSaveAttrs;
    public AttributeCollection TmpFormDivDetailsAttrs;
    public TxpDWMatrix        dwMatrix;

    public ArrayList        dwCols = null;
    public ArrayList        dwRows = null;
    public ArrayList        dwMedi = null;
    public DataSet          dwRowsHeaders = null;
    
    /// <summary>
    /// Resource strings of attributes and commands are looked up when a new non-null value is set.
    /// Attributes and commands must therefore already be defined; ones added later are not updated.
    /// Setting the same instance again does nothing.
    /// </summary>
    public TxpOpWData       OpW
    {
        set
        {
            int c, e;

            if (_OpW == value) return;
            _OpW = value;
            if (_OpW == null) return;
            for (c = 0; c < Attrs.Count; c++)
            {
                (Attrs[c] as TxpAttribute).SearchYourResStrings();
            }
            IDictionaryEnumerator enumerator = Commands.GetEnumerator();
            while(enumerator.MoveNext())
            {
                (enumerator.Value as TxpCommandDef).SearchYourResStrings();
            }
        }
        get { return _OpW;} 
    }

    private TxpOpWData      _OpW = null;
    public bool             DraftMode = false;
    protected bool          _CanInsert = true;
    protected bool          _CanUpdate = true;
    protected bool          _CanDelRec = true;

    public bool             CanInsert
    {
        get {return _CanInsert; }
        set 
        {
            _CanInsert = value;
            if (UIManager != null )
            {
                UIManager.CanInsert = value;
            }
        }
    }
    public bool             CanUpdate 
    {
        get {return _CanUpdate; }
        set 
        {
            _CanUpdate = value;
            if (UIManager != null )
            {
                UIManager.CanUpdate = value;
            }
        }
    }
    public bool             CanDelRec 
    {
        get {return _CanDelRec; }
        set 
        {
            _CanDelRec = value; 
            if (UIManager != null )
            {
                UIManager.CanDelete = value;
            }
        }
    }


    public string MasterFilterTitle
    {
        get
        {
            if (_MasterFilterTitle == "")
            {
                return TheUser.GetResString("MasterFilterTitle", this.NameUI);
            }
            return _MasterFilterTitle;
        }
        set { _MasterFilterTitle = value; }
    }
    private string _MasterFilterTitle = "";


    public bool             VisibleInNavigation 
    { 
        get { return _VisibleInNavigation; } 
        set { _VisibleInNavigation = value; }
    }
    protected bool          _VisibleInNavigation = true;

    public bool             HasCustomInsertOrEditARecord = false;
    public bool             uiStartWithInsert = false;
    public bool             uiStartWithClearCtrls = false;
	public string           Test_ErrorMessage = "";
    
    #endregion

    #region :: Constructor and destructor

    /// <summary>
    /// Constructor
    /// </summary>
    public TxpClass(TxpUser aUser)
    {
    	// aUser must not be null, because its AppLogger is read right away.
    	TheUser   = aUser;
		AppLogger = TheUser.AppLogger;

		Attrs     = new ArrayList();
		Fields    = new Hashtable();
		SortedAttrs = new ArrayList();
		CustomAttrsManualAdded = new ArrayList();
		
		Commands = new Hashtable();
		CommandsSorted  = new ArrayList();
		
		Filters   = new ArrayList();
		RDFConfigs = new Hashtable();
		
		PK        = new TxpPK(this);
		SQL       = "";

		ClassHierarchy  = new ArrayList();
		NominalFields   = new ArrayList();
		RelationalFields= new ArrayList();
        ClassifiersFields = new ArrayList();
        BLOBAttrs       = new ArrayList();
        TextAttrs       = new ArrayList();
        TextWithFormatAttrs = new ArrayList();
        SQLFields       = new ArrayList();
        SQLTables       = new ArrayList();
        SQLConditions   = new ArrayList();
        SQLConditionsMD = new ArrayList();
        SQLDesignConditions  = new ArrayList();
        SQLRDFConditions  = new ArrayList();
        SQLCustomConditions  = new ArrayList();
        SQLMasterVariableConditions = new ArrayList();
        SQLCustomJOINSpec          = new ArrayList();        
        SQLFastFilterConditions = new ArrayList();        
        SQLCustomOrderBy = new ArrayList();        
        SQLMasterFilterConditions = new ArrayList();        
        SQLMasterFilterConditionsCopy = new ArrayList();        
        SQLNominalRDFConditions = new ArrayList();        
        DetailLinks     = new Hashtable();
        IdMasterActual  = "";
        IsMasterInGUI   = false;
        IdActual        = "";
        IdRecordToPos   = "";
        PageSize        = xpApp.PageSizeForOneLevelView;
        KeepActualPageOnRefresh = false;
        // The IdMasterActual = "" assignment above goes through its setter and sets
        // NeedToRepaginate, because the backing field starts null. This reset must come after it.
        NeedToRepaginate = false;
        Paginate        = false;
        CmdsToRemoveOnUI = new StringCollection();
        
        s_RowNo         = this.CreateSystemAttribute("s_RowNo", "s_RowNo", TiSystemAttribute.RowNo);
        StatesMap   = new TxpStatesMap(this);
    }

    
    ~TxpClass()
    {
        Dispose();
    }


    /// <summary>
    /// Only drops the DBCx reference and does not close the connection. The finalizer does the
    /// same.
    /// </summary>
    public void Dispose()
    {
        DBCx=null;
    }
    
    #endregion

	#region :: Public Methods

    public static String FormatCommandResponse(String aOper)
    {
        return FormatCommandResponse(aOper, "", "");
    }

    public static String FormatCommandResponse(String aOper, String aParam)
    {
        return FormatCommandResponse(aOper, aParam, "");
    }

    /// <summary>
    /// The response is the result marker, the operation, the parameter, '~' and the message.
    /// FormatCommandResponse(ccmdexecShowMessage, "", "Saved") gives "$/%~shwmsg~~Saved".
    /// </summary>
    public static String FormatCommandResponse(String aOper, String aParam, String aMessageToShow)
    {
        return ccmdexecResultID + aOper+ aParam +"~"+aMessageToShow;
    }



    public bool IsPersistent
    {
        get { return (TableName != "");}
    }

    public bool IsFiltered
    {
        get { return (this.SQLMasterFilterConditions.Count > 0 || this.SQLFastFilterConditions.Count > 0);}
    }
    
	
	public bool IsInHierarchy(string aClassID)
	{
	    return !(ClassHierarchy.IndexOf(aClassID) == -1);
	}

    /// <summary>
    /// Only the first inner exception is added to the message. The combined text is logged and
    /// becomes the operation response.
    /// </summary>
    private void CheckException(Exception aEx, String aCustomMsg)
    {
        String errForUI = aEx.Message;
        if (aEx.InnerException != null)
        {
            errForUI += ". More info: " + aEx.InnerException.Message;
            aEx = aEx.InnerException;
        }

        TheUser.AppLogger.LogError(aCustomMsg + ": " + errForUI);
        SetLastOperResponse(errForUI);
    }

    /// <summary>
    /// Single-record mode uses linear pages of 5 rows.
    /// </summary>
    public void SetBrowseMode(TiBrowseMode aBM)
    {
        this.BrowseMode = aBM;
        if (aBM == TiBrowseMode.OneRecord)
        {
            LinearPagination = true;
            PageSize = 5;
        }
        else
        {
            LinearPagination = false;        
        }
    }


    public void SortAttrsForPosIdx()
    {
        Attrs.Sort(new TxpAttrPosIdxSortComparer());
    }


    public void SetManualSQL(String aSQL)
    {
        ManualSQL = aSQL;
    }

    /// <summary>
    /// Empty conditions and ones starting with "--" are ignored. Design conditions have their
    /// common macros replaced at the time they are added.
    /// </summary>
    public void AddDesignSQLCondition(String aCond )
    {
        if (aCond == "" || aCond.StartsWith("--")) return;
        this.NeedToRepaginate = true;
        this.SQLDesignConditions.Add(TheUser.ReplaceCommonMacros(aCond));
    }
    
    public void AddRelationSQLCondition(String aCond )
    {
        if (aCond == "" || aCond.StartsWith("--")) return;
        this.NeedToRepaginate = true;
        this.SQLRDFConditions.Add(aCond);
    }
    
    public void AddCustomSQLCondition(String aCond )
    {
        if (aCond == "" || aCond.StartsWith("--")) return;
        this.NeedToRepaginate = true;
        this.SQLCustomConditions.Add(aCond);
    }

    public void AddMasterVariableSQLCondition(String aCond )
    {
        if (aCond == "" || aCond.StartsWith("--")) return;
        this.NeedToRepaginate = true;
        this.SQLMasterVariableConditions.Add(aCond);
    }
    
    public void ResetMasterVariableSQLConditions()
    {
        this.NeedToRepaginate = true;
        this.SQLMasterVariableConditions.Clear();
    }
    
    /// <summary>
    /// Fast filter conditions are added without any check on their text.
    /// </summary>
    public void AddFastFilterSQLCondition(String aCond )
    {
        this.NeedToRepaginate = true;
        this.SQLFastFilterConditions.Add(aCond);
    }
    
    /// <summary>
    /// Each initial filter condition also goes into the copy list. RestoreInitialFilter uses that
    /// list to bring the conditions back after ResetInitialFilter, which clears only the live list.
    /// </summary>
    public void AddInitialFilterSQLCondition(String aCond )
    {
        this.NeedToRepaginate = true;
        this.SQLMasterFilterConditions.Add(aCond);
        this.SQLMasterFilterConditionsCopy.Add(aCond);
    }
    
    public void AddNominalFilterForRelationalQuery(String aValue)
    {
        String cond = GetConditionWithNominalForSQL(aValue);
        if (cond != "")
        {
            this.SQLNominalRDFConditions.Add(cond);
        }
    }

    /// <summary>
    /// Turns user text into a LIKE over all nominal fields joined into one expression. A literal
    /// '%' is doubled and '*' becomes the wildcard '%'. A value with no wildcard gets a trailing
    /// '%': "ab*c" gives "ab%c", and "abc" gives "abc%". Empty input or a lone "%" adds no
    /// condition. Single quotes are doubled for the SQL literal.
    /// </summary>
    private String GetConditionWithNominalForSQL(String aValue)
    {
        aValue = aValue.Trim().Replace("%","%%");
        aValue = aValue.Trim().Replace("*","%");
        if (aValue == "") return "";
        String cols = SQLBuilder.GetFieldsConcatenated(NameForCode, GetNominalFieldNamesForSELECT());
        if(aValue.IndexOf("%") == -1)
        {
            aValue = aValue + "%";
        }
        if (aValue == "%") return "";
        return cols + " LIKE '" + aValue.Replace("'", "''") + "'";
    }

    public void ResetInitialFilter()
    {
        this.NeedToRepaginate = true;
        this.SQLMasterFilterConditions.Clear();
    }

    public void AddCustomOrderBy(String aORDERBY)
    {
        this.SQLCustomOrderBy.Add(aORDERBY);
    }

    public void ResetCustomOrderBy()
    {
        this.SQLCustomOrderBy.Clear();
    }
    
    public void ResetSQLCustomConditions()
    {
        this.NeedToRepaginate = true;
        SQLCustomConditions.Clear();
    }

    public void ResetSQLCustomFieldSpec()
    {
        TxpAttribute oAttr;
        this.NeedToRepaginate = true;
        // The index advances only when nothing was removed, because a removal shifts the next item
        // into the same slot.
        int c = 0;
        while (c < Attrs.Count)
        {
            oAttr = Attrs[c] as TxpAttribute;
            if (oAttr.IsManualAdded) Attrs.Remove(oAttr);
            else c++;
        }
    }

    public void ResetFastFilter()
    {
        SQLFastFilterConditions.Clear();
        this.NeedToRepaginate = true;
    }

    /// <summary>
    /// The condition list is created in the constructor and is never null, so the text always
    /// starts with WHERE. Two conditions give " WHERE \n(a=1)\n AND (b=2)\n".
    /// </summary>
    public String GetSQLCustomConditionsWHERE()
    {
        String wXP = String.Empty;

        if (SQLCustomConditions != null)
        {
            wXP = " WHERE \n";
            for (int c = 0; c < SQLCustomConditions.Count; c++)
            {
                wXP = wXP + "(" +  SQLCustomConditions[c] + ")\n";
                if (c < SQLCustomConditions.Count - 1)
                {
                    wXP += " AND ";
                }
            }
        }
        return wXP;
    }
    
    public void AddCustomSQLFieldSpec(String aFieldName, TiSmartType aSmartType)
    {
        String FieldAlias = aFieldName;
        xpString.GetStrAsValidVarName(ref FieldAlias);
        this.AddCustomSQLFieldSpec(aFieldName, FieldAlias, -1, aSmartType);
    }

    public void AddCustomSQLFieldSpec(String aFieldName, String aFieldAlias, TiSmartType aSmartType)
    {
        xpString.GetStrAsValidVarName(ref aFieldAlias);
        this.AddCustomSQLFieldSpec(aFieldName, aFieldAlias, -1, aSmartType);
    }

    public void AddCustomSQLFieldSpec(String aFieldName, String aFieldAlias, int aIndex, TiSmartType aSmartType)
    {
        xpString.GetStrAsValidVarName(ref aFieldAlias);
        this.AddCustomSQLFieldSpec(aFieldName, aFieldAlias, aFieldAlias, aIndex, aSmartType);
    }

    public void AddCustomSQLFieldSpec(String aFieldName, String aFieldAlias, 
                                      String aUIName, int aIndex, TiSmartType aSmartType)
    {
        TxpAttribute attrCustom;
        attrCustom = this.CreateAttributeCustomSQLField(aFieldName, aFieldAlias, aUIName, aSmartType);
        // An index of -1 places the field after the current attributes, with PosIdx = Attrs.Count.
        if(aIndex == -1) attrCustom.PosIdx = this.Attrs.Count;
        else attrCustom.PosIdx = aIndex;
    }

    public void ResetSQLCustomJOINSpec()
    {
        this.SQLCustomJOINSpec.Clear();
    }

    public void AddCustomSQLJOINSpec(String aDirection, String aTableToJoin, 
                                     String aConditionToJoin)
    {
        // Stored as "direction#table#condition", for example "LEFT#Cust#Cust.Id = Inv.IdCust".
        this.SQLCustomJOINSpec.Add(aDirection + "#" + aTableToJoin + "#" + 
                                   aConditionToJoin );
    }

    public virtual void ReCreateSQL()
    {
        SQL = "";
        this.CreateSQL(-1, false);
    }
    
    public virtual void CreateSQL()
    {
        CreateSQL(-1);
    }

    public virtual void CreateSQL(int aNumOfRows)
    {
        CreateSQL(aNumOfRows, true);    
    }
    
    /// <summary>
    /// Builds SQL and SQLCount from the current attributes, joins and every condition list. The
    /// builder cache key is "&lt;IdUser&gt;.&lt;ClassID&gt;", so each user and class keep separate
    /// cached statements; aUseCache false builds without the cache. aNumOfRows goes to
    /// NumOfRowsToLimit, and the shorter overloads pass -1.
    /// </summary>
    public virtual void CreateSQL(int aNumOfRows, bool aUseCache)
    {
        int c, e;
        string wXP;
        TxpAttribute attrX;

        if (aUseCache) SQLBuilder.Reset(TheUser.IdUser+"."+ClassID, TiSQLBuilderUseCache.Yes);
        else SQLBuilder.Reset(TheUser.IdUser+"."+ClassID, TiSQLBuilderUseCache.No);
        SQLBuilder.SELECTDistinct = UseDistinctInSelect;
        SQLBuilder.NumOfRowsToLimit = aNumOfRows;
        
        foreach (TxpAttribute att in this.Attrs)
        {
            // Hidden attributes are skipped, and BLOB columns are left out when the select is
            // DISTINCT.
            if (!att.HideInSelect && !(att.IsBLOB && this.UseDistinctInSelect))
            {
                    SQLBuilder.AddField(att.DefinitionForSQLBuilder);
            }
        }
        this.SQLBuilder.AddTable(this.GetTableDefinitionForSQLBuilder());
		
        foreach (String cSpec in this.SQLCustomJOINSpec)
        {
            this.SQLBuilder.AddJOINSpec(cSpec);
        }

        foreach (TxpAttribute att in this.RelationalFields)
        {
            if (att.RelationalInstance != null)
            {
                SQLBuilder.AddTable(att.RelationalTableDefinitionForSQLBuilder);
            }
        }

        for(c = 0; c < ClassifiersFields.Count; c++)
        {
        	attrX = (TxpAttribute)ClassifiersFields[c];
        	// Only the main classifier with an id other than -1 filters rows, as
        	// "NameForCode.RealName = ClassifierID", for example "Inv.Kind = 3".
        	if (attrX.IsMainClassifier && attrX.ClassifierID > -1)
        	{
                SQLBuilder.AddFixedWHERECondition(string.Format("{0}.{1} = {2}", this.NameForCode, attrX.RealName, attrX.ClassifierID));
	        }
        }
        	

        if(SQLDesignConditions != null)
        {
            for(c = 0; c < this.SQLDesignConditions.Count; c++)
            {
                this.SQLBuilder.AddWHERECondition(SQLDesignConditions[c].ToString());
            }
        }

        if (this.SQLConditions != null)
        {
            for(c = 0; c < this.SQLConditions.Count; c++)
            {
                this.SQLBuilder.AddWHERECondition(SQLConditions[c].ToString());
            }
        }
        if (this.SQLConditionsMD != null)
        {
            for(c = 0; c < this.SQLConditionsMD.Count; c++)
            {
                this.SQLBuilder.AddWHERECondition(SQLConditionsMD[c].ToString());
            }
        }
        
        // Console runs skip four things: the per-user directive, the workspace condition, the
        // active filter and the relational conditions.
        if (!xpApp.IsConsoleApp)
        {
            if (TheUser != null)
            {
        		wXP = TheUser.GetStringDirectiveVal("CustomCondition_" + this.ClassID);
               
                if(wXP != "") this.SQLBuilder.AddWHERECondition(wXP);
                
                wXP = TheUser.GetWorkSpacesCondition(ClassID);
                // The workspace condition comes without a table name, so TableName and a dot are
                // put in front of it.
                if (wXP != "") this.SQLBuilder.AddWHERECondition(TableName + "." + wXP);
            }


            if(this.ActiveFilter != null)
            {
                this.ActiveFilter.AddConditions(this.SQLBuilder);
            }


            if (this.SQLRDFConditions != null)
            {
                for (c = 0; c < this.SQLRDFConditions.Count; c++)
                {
                    this.SQLBuilder.AddWHERECondition(this.SQLRDFConditions[c].ToString());
                }
            }
   
        }


        if(this.SQLCustomConditions != null)
        {
            for(c = 0; c < this.SQLCustomConditions.Count; c++)
            {
                this.SQLBuilder.AddWHERECondition(this.SQLCustomConditions[c].ToString());
            }
        }

        if (this.SQLMasterFilterConditions != null)
        {
            for(c = 0; c < this.SQLMasterFilterConditions.Count; c++)
            {
                this.SQLBuilder.AddWHERECondition(this.SQLMasterFilterConditions[c].ToString());
            }
        }

        if (this.SQLFastFilterConditions != null)
        {
            for(c = 0; c < this.SQLFastFilterConditions.Count; c++)
            {
                this.SQLBuilder.AddWHERECondition(this.SQLFastFilterConditions[c].ToString());
            }
        }

        if (this.SQLNominalRDFConditions != null)
        {
            for(c = 0; c < this.SQLNominalRDFConditions.Count; c++)
            {
                this.SQLBuilder.AddWHERECondition(this.SQLNominalRDFConditions[c].ToString());
            }
        }
		
		
        // Conditions holding %%Master.Field%% macros are filled from the master's current record,
        // which LoadMasterData loads first. With master field Id holding 7, "IdCust =
        // %%Master.Id%%" becomes "IdCust = 7". An unknown field leaves the text "Master.Field not
        // found" in the condition.
        if (this.SQLMasterVariableConditions.Count > 0 && this.Master != null)
        {
            LoadMasterData();
            string strCondition, strMacro;
            
            for (c = 0; c < this.SQLMasterVariableConditions.Count; c++)
            {
                strCondition = SQLMasterVariableConditions[c].ToString();
                e = strCondition.IndexOf("Master.");
                while(e > 0)
                {
                    strMacro = Brivivio.Foundation.xpString.GetToken(ref strCondition, "%%Master.", "%%", false, false);
                    attrX = Master.FieldByName(strMacro);
                    if (attrX != null)
                    {
                        strCondition = strCondition.Replace("%%Master."+strMacro+"%%", attrX.AsString);
                    }
                    else
                    {
                        strCondition = strCondition.Replace("%%Master."+strMacro+"%%", "Master."+strMacro+" not found");
                    }
                    e = strCondition.IndexOf("%%Master.");
                }
                SQLBuilder.AddWHERECondition(strCondition);
            }
        }

        // The order is rebuilt on every call. Attributes come first, in the order they entered
        // SortedAttrs; custom ORDER BY entries follow.
        this.SQLBuilder.ResetOrderBySpec();
		foreach (TxpAttribute att in this.SortedAttrs)
        {
            SQLBuilder.AddOrderBySpec(att.RealNameForORDERBY, att.SortIndicator);
        }
        
        if (this.SQLCustomOrderBy.Count > 0)
        {
            for (c = 0; c < this.SQLCustomOrderBy.Count; c++)
            {
                this.SQLBuilder.AddOrderBySpec(SQLCustomOrderBy[c].ToString());
            }
        }

        this.SQL      = this.SQLBuilder.GetSELECT();
        this.SQLCount = this.SQLBuilder.GetSELECTForCOUNT();
    }

    /// <summary>
    /// The master is reloaded only when its current key differs from IdMasterActual.
    /// </summary>
    public void LoadMasterData()
    {
        if (Master == null || this.IdMasterActual.Length == 0) return;
        if(Master.PK.GetPKValueSepBy() != this.IdMasterActual)
            this.Master.LoadRecord(this.IdMasterActual);
    }
    
    /// <summary>
    /// Gives "Table#Alias#" when NameForCode differs from TableName, and "Table##" otherwise.
    /// </summary>
    private String GetTableDefinitionForSQLBuilder()
    {
        if (TableName != NameForCode) return TableName + "#" + NameForCode + "#";
        return  TableName + "##";
    }

    /// <summary>
    /// Lists the nominal fields separated by ';', with "(c)" in front of every non-varchar field,
    /// for example "Name;(c)Code". The list is handed to the SQL builder's field concatenation.
    /// </summary>
    public String GetNominalFieldNamesForSELECT()
    {
        String sRes = "";

        foreach (TxpAttribute att in NominalFields)
        {
            if (att.DBTypeAsStr == "varchar")
            {
                sRes = sRes + att.FieldName + ";";
            }
            else
            {
                sRes = sRes + "(c)" + att.FieldName + ";";
            }
        }
        if (sRes != "") return sRes.Remove(sRes.Length-1,1);
        return "";
    }

	public object NominalValue
	{
		get
		{
			String sRes = "";
	
	        foreach (TxpAttribute att in NominalFields)
	        {
	            sRes = sRes + att.AsString + " ";
	        }
	        if (sRes != "") return sRes.Remove(sRes.Length-1,1);
	        return "";
	    }
    }

    /// <summary>
    /// The identity key: it becomes PK.IdKey with IsPK true, and Post sends it as the identity
    /// parameter.
    /// </summary>
    protected TxpAttribute CreateAttributePK(String aModelID, String aNameForCode, String aFieldName)
    {
        TxpAttribute attrX;

        attrX = new TxpAttribute(this, aFieldName);

        attrX.RealName      = aFieldName;
        attrX.FieldName     = aFieldName;
        attrX.NameUI        = aFieldName;
        attrX.ModelID       = aModelID;
        attrX.NameForCode   = aNameForCode;
        attrX.SmartType     = TiSmartType.Integer;
        attrX.AttrType      = TiAttribute.PK;
        attrX.Size          = 0;
        attrX.ValidVals     = "";
        attrX.Required      = false;
        attrX.AllowDup      = TiAllowDuplicity.Yes;
        attrX.Visible       = false;
        attrX.ReadOnly      = true;
        attrX.IsNominal     = false;
        attrX.IsPK          = true;

        this.PK.Cols.Add(attrX);
        this.PK.IdKey       = attrX;
        
        return attrX;
    }

    /// <summary>
    /// An extra key column. IsPK stays false, so Post also sends its old value as
    /// "&lt;FieldName&gt;_PK".
    /// </summary>
    protected TxpAttribute CreateAttributeInThePK(String aModelID, String aNameForCode, String aFieldName)
    {
        TxpAttribute attrX;

        attrX = new TxpAttribute(this, aFieldName);

        attrX.RealName      = aFieldName;
        attrX.FieldName     = aFieldName;
        attrX.NameUI        = aFieldName;
        attrX.ModelID       = aModelID;
        attrX.NameForCode   = aNameForCode;
        attrX.SmartType     = TiSmartType.Integer;
        attrX.AttrType      = TiAttribute.PK;
        attrX.Size          = 0;
        attrX.ValidVals     = "";
        attrX.Required      = false;
        attrX.AllowDup      = TiAllowDuplicity.Yes;
        attrX.Visible       = false;
        attrX.ReadOnly      = true;
        attrX.IsNominal     = false;

        this.PK.Cols.Add(attrX);
        
        return attrX;
    }

    protected TxpAttribute CreateAttributeFK(String aModelID, String aNameForCode, String aFieldName)
    {
        TxpAttribute attrX;

        attrX = new TxpAttribute(this, aFieldName);

        attrX.RealName      = aFieldName;
        attrX.FieldName     = aFieldName;
        attrX.NameUI        = aFieldName;
        attrX.ModelID       = aModelID;
        attrX.NameForCode   = aNameForCode;
        attrX.SmartType     = TiSmartType.Integer;
        attrX.AttrType      = TiAttribute.FK;
        attrX.Size          = 0;
        attrX.ValidVals     = "";
        attrX.Required      = false;
        attrX.AllowDup      = TiAllowDuplicity.Yes;
        attrX.Visible       = false;
        attrX.ReadOnly      = true;
        attrX.IsNominal     = false;
        attrX.IsPK          = false;

        return attrX;
    }
    
    /// <summary>
    /// The attribute is registered in Fields under its lowercased NameForCode, so a duplicate
    /// throws. Each FK attribute gets this attribute as its RelationalAttrOwner.
    /// </summary>
    public TxpAttribute CreateAttributeRelational(String aModelID, String aNameForCode, String aUIName,
                                                  Type aRelationalClass,
                                                  TiRequired aRequired,
                                                  String aJoinCondition,
                                                  params TxpAttribute[] aFKFields)
    {
        TxpAttribute attrX;
        
        attrX = new TxpAttribute(this, "");
        attrX.RelationalClassType = aRelationalClass;
        attrX.AttrType      = TiAttribute.Relational;
        attrX.SmartType     = TiSmartType.Relational;
        attrX.Required      = aRequired == TiRequired.Yes;
        attrX.RelationalJoinCondition = aJoinCondition;
        attrX.Visible       = true;
        attrX.RelationalFK  = new ArrayList();
        attrX.NameForCode   = aNameForCode;
        attrX.FieldName     = aNameForCode;
        for(int i=0; i< aFKFields.Length; i++)
        {
            attrX.RelationalFK.Add(aFKFields[i]);
            aFKFields[i].RelationalAttrOwner = attrX;
        }
        
        _HasRelationals = true;
        this.RelationalFields.Add(attrX);
        attrX.NameUI = TheUser.GetResString("Attr_" + aModelID);
        attrX.ModelID       = aModelID;
        Fields.Add(attrX.FieldName.ToLower(), attrX);        
        
        return attrX;
    }
    
    protected TxpAttribute CreateAttribute(String aModelID, String aNameForCode, 
                        String aRealName, String aFieldName, String aUIName,
                        TiSmartType aSmartType, int aSize, String aValidValues,
                        TiRequired aRequired, TiAllowDuplicity aAllowDuplicity,
                        TiVisible aVisible,   TiReadOnly aReadOnly, TiNominal aNominal,
                        TiFastLookup aIsFastLookup)
    {
        return CreateAttribute(aModelID, aNameForCode, aRealName, aFieldName, aUIName, aSmartType, aSize, aValidValues,
                               aRequired, aAllowDuplicity, aVisible, aReadOnly, aNominal, aIsFastLookup, "", "", false);
    }
    
    protected TxpAttribute CreateAttribute(String aModelID, String aNameForCode, 
                        String aRealName, String aFieldName, String aUIName,
                        TiSmartType aSmartType, int aSize, String aValidValues,
                        TiRequired aRequired, TiAllowDuplicity aAllowDuplicity,
                        TiVisible aVisible,   TiReadOnly aReadOnly, TiNominal aNominal,
                        TiFastLookup aIsFastLookup,
                        String aBLOBDir, String aBLOBURL, bool aShowDocInWindow)
    {
        TxpAttribute attrX;
        
        attrX = new TxpAttribute(this, aFieldName);

        attrX.RealName      = aRealName;
        attrX.FieldName     = aFieldName;
        attrX.ModelID       = aModelID;
        attrX.NameForCode   = aNameForCode;

        attrX.NameUI        = TheUser.GetResString("Attr_" + aModelID);
        attrX.SmartType     = aSmartType;
        attrX.AttrType      = TiAttribute.Data;
        attrX.Size          = aSize;
        attrX.ValidVals     = aValidValues;
        attrX.Required      = aRequired == TiRequired.Yes;
        attrX.AllowDup      = aAllowDuplicity;
        attrX.Visible       = aVisible  == TiVisible.Yes;
        attrX.ReadOnly      = aReadOnly == TiReadOnly.Yes;
        attrX.IsNominal     = aNominal  == TiNominal.Yes;
        attrX.SetConfigBLOB(aBLOBDir, aBLOBURL);
        attrX.BLOBShowDocInWindow = aShowDocInWindow;
        attrX.IsFastLookup  = aIsFastLookup  == TiFastLookup.Yes;

        // When several attributes are marked, the last one created becomes AttrFastLookup.
        if (attrX.IsFastLookup) AttrFastLookup = attrX;

        // Autoinc attributes are read-only whatever aReadOnly says.
        if (attrX.SmartType == TiSmartType.Autoinc)
        {
            attrX.ReadOnly = true;
        }

        if (attrX.IsNominal)
        {
            this.NominalFields.Add(attrX);
        }

        if (attrX.SmartType == TiSmartType.PointedBLOB)
        {
            this.BLOBAttrs.Add(attrX);
        }
        else if (attrX.SmartType == TiSmartType.Text)
        {
            this.TextAttrs.Add(attrX);
        }
        else if (attrX.SmartType == TiSmartType.TextWithFormat)
        {
            this.TextWithFormatAttrs.Add(attrX);
        }
        
        return attrX;
    }

    protected TxpAttribute CreateAttributeCustomSQLField(String aRealName, String aFieldName, 
                        String aUIName, TiSmartType aSmartType)
    {
        TxpAttribute attrX;
        
        attrX = new TxpAttribute(this, aFieldName);

        attrX.RealName      = aRealName;
        attrX.FieldName     = aFieldName;
        attrX.NameUI        = aUIName;
        attrX.NameForCode   = aFieldName;
        attrX.IsManualAdded = true;
        attrX.SmartType     = aSmartType;
        attrX.AttrType      = TiAttribute.Data;
        attrX.Visible       = true;
        attrX.VisibleByDesign = true;
        attrX.ReadOnly      = true;

        this.CustomAttrsManualAdded.Add(attrX);
        
        return attrX;
    }
    
    protected TxpAttribute CreateTiAttribute(String aNameForCode, String aFieldName, int aClassifierID)
    {
        TxpAttribute attrX;

        attrX = new TxpAttribute(this, aFieldName);
        attrX.IsClassifier  = true;
        attrX.ClassifierID  = aClassifierID;
        attrX.RealName      = aFieldName;
        attrX.FieldName     = aFieldName;
        attrX.NameUI        = aFieldName;
        attrX.NameForCode   = aNameForCode;
        attrX.SmartType     = TiSmartType.Integer;
        attrX.AttrType      = TiAttribute.Classifier;
        attrX.Size          = 0;
        attrX.ValidVals     = "";
        attrX.Required      = false;
        attrX.AllowDup      = TiAllowDuplicity.Yes;
        attrX.Visible       = false;
        attrX.ReadOnly      = true;
        attrX.IsNominal     = false;
        // A classifier id other than -1 makes this the only main classifier; earlier classifiers
        // lose the flag. An id of -1 never makes a main classifier.
        if (aClassifierID != -1)
        {
        	foreach (TxpAttribute cA in this.ClassifiersFields)
        	{
	            cA.IsMainClassifier = false;
	        }
	        attrX.IsMainClassifier = true;
	    }
        else
        {
            attrX.IsMainClassifier = false;
        }
        this.ClassifiersFields.Add(attrX);
        
        return attrX;
    }

    protected TxpAttribute CreateSystemAttribute(String aNameForCode, String aFieldName, TiSystemAttribute aKind)
    {
        TxpAttribute attrX = new TxpAttribute(this, aFieldName);

        attrX.RealName      = aFieldName;
        attrX.FieldName     = aFieldName;
        attrX.NameUI        = aFieldName;
        attrX.NameForCode   = aNameForCode;
        // Only TimeStampC and UserC count as record creation. Every other kind, Tag and RowNo
        // included, is of the update type.
        if (aKind == TiSystemAttribute.TimeStampC ||
            aKind == TiSystemAttribute.UserC)
            attrX.AttrType = TiAttribute.SystemRecCreation;
        else
            attrX.AttrType = TiAttribute.SystemRecUpdate;
        attrX.SAType = aKind;

        if (aKind== TiSystemAttribute.TimeStampC ||
            aKind== TiSystemAttribute.TimeStampU )
        {
            attrX.SmartType     = TiSmartType.TimeStamp;
        }
        else if (aKind== TiSystemAttribute.UserC ||
                 aKind== TiSystemAttribute.UserU )
        {
            attrX.SmartType     = TiSmartType.CurrUser;
        }
        else if (aKind == TiSystemAttribute.Tag)
        {
            attrX.SmartType = TiSmartType.Tag;
        }
        else if (aKind == TiSystemAttribute.RowNo)
        {
            attrX.SmartType = TiSmartType.RowNo;
        }
        else
        {
            attrX.SmartType     = TiSmartType.Integer;
        }
        
        return attrX;
    }

    public void ClearCommandDefs()
    {
        Commands.Clear();
        CommandsSorted.Clear();
    }

    /// <summary>
    /// Commands is keyed by method name, so a duplicate name throws. CommandsSorted keeps insertion
    /// order until SortCommandsByPosIdx runs.
    /// </summary>
    public void AddCommandDef(String aModelID, String aNameUI, String aMethodName,
                              String aImageName,  bool aNeedConfirmation, bool aNeedRecords, TxpCommandDelegate aCmdDelegate)
    {
        TxpCommandDef cmd;

        cmd = new TxpCommandDef(this, aModelID, aNameUI, aMethodName,
                                aImageName, aNeedConfirmation, aNeedRecords, aCmdDelegate);
        Commands.Add(aMethodName, cmd);
        CommandsSorted.Add(cmd);
    }

    public void SortCommandsByPosIdx()
    {
        this.CommandsSorted.Sort(new CommandDefComparer());
    }

    /// <summary>
    /// Turns a raw database response into the text shown to the user. Any message containing
    /// "primary key" becomes the PrimaryKeyViolation text with the key column names.
    /// "valueexists:Field@Value" becomes "Field@" plus the DuplicatedValue text, so the UI knows
    /// which field to mark; Field must name an attribute. An empty response clears the error, and
    /// anything else is wrapped in SystemError.
    /// </summary>
    protected void SetLastOperResponse(String aMsg)
    {
        TxpAttribute attrX;
        String cstr;

        if (aMsg.ToLower().IndexOf("primary key") > -1)
        {
            this._LastOperResponse = String.Format(TheUser.GetResString("PrimaryKeyViolation"), this.PK.GetColIUNamesSepBy());
            return;
        }

        String[] strs = aMsg.Split(new char[]{':'});
        switch (strs[0])
        {
            case "valueexists":
                String[] strs2 = strs[1].Split(new char[]{'@'});
                attrX = this.FieldByName(strs2[0]);
                cstr = TheUser.GetResString("DuplicatedValue");
                this._LastOperResponse = attrX.FieldName + "@" +
                                         String.Format(cstr, strs2[1], attrX.NameUI);
                break;

            case "":
                this._LastOperResponse = "";
                break;

            default:
                cstr = TheUser.GetResString("SystemError");
                this._LastOperResponse = String.Format(cstr, aMsg);
                break;
        }
    }

    public void OpenCx()
    {
        DBCx.Open();
    }

    public void CloseCx()
    {
        DBCx.Close();
    }

    public void SetOrderByAttr(String aFieldName, String aSortIndicator)
    {
        TxpAttribute attr;

        attr = this[aFieldName];
        if (attr == null) return;
        this.SetOrderByAttr(attr, aSortIndicator);
    }

    /// <summary>
    /// Only the first character of the indicator is stored, so "DESC" becomes "D". An empty
    /// indicator removes the attribute from the sort list. SortedAttrs never holds an attribute
    /// twice.
    /// </summary>
    public void SetOrderByAttr(TxpAttribute aAttr, String aSortIndicator)
    {
        if (aAttr.SortIndicator != aSortIndicator)
        {
            aAttr.SortIndicator = aSortIndicator.Length > 0 ? aSortIndicator.Substring(0,1) : "";
            if (aSortIndicator.Length > 0)
            {
                if (this.SortedAttrs.IndexOf(aAttr) == -1)
                {
                    this.SortedAttrs.Add(aAttr);
                }
            }
            else
            {
                this.SortedAttrs.Remove(aAttr);
            }
            this.NeedToRepaginate = true;
        }
    }
    

    public void LoadDataSet() 
    {
        LoadDataSet(IdMasterActual, "", "");
    }

    public void LoadDataSet(String IdMaster) 
    {
        LoadDataSet(IdMaster, "", "");
    }

    /// <summary>
    /// The caller owns aDS. The SQL comes from the cached CreateSQL, and the connection is neither
    /// opened nor closed here.
    /// </summary>
    public void LoadDataSet(DataSet aDS)
    {
        if (aDS == null)
        {
            throw new Exception("XPC Framework: DataSet is null. Create it before call TxpClass.LoadDataSet(DataSet aDS) with DS = new DataSet()");
        }
        
        CreateSQL();
        
        DBCx.LoadDataSet(aDS, this.SQL);
    }

	/// <summary>
	/// The condition is appended to SQLCustomConditions and stays there for later loads.
	/// </summary>
	public void LoadDataSetWHERE(String aCondition)
	{
	    this.SQLCustomConditions.Add(aCondition);
	    LoadDataSet(IdMasterActual, "", "");
	}

    public void LoadDataSet (String aIdMaster, String aSortFieldName, String aSortIndicator)
    {
        // This flag is never cleared here. While it stays true, every load that reaches this
        // method returns without reading anything.
        if (DontLoadDataSetInNextCall)
        {
            return;
        }
        
        // An empty master id keeps the previous master condition in SQLConditionsMD; only a
        // non-empty id replaces it. MasterLink must be set whenever a master id is passed.
        if (aIdMaster != "")
        {
            SQLConditionsMD.Clear();
            String sqlCm = MasterLink.GetMasterCondition(aIdMaster);
            if (sqlCm.Length > 0)
            {
                SQLConditionsMD.Add(sqlCm);
            }
		}
        // The IdMasterActual setter marks the data for repagination whenever the master id
        // changes.
        IdMasterActual = aIdMaster;
        if (aSortFieldName != "") SetOrderByAttr(aSortFieldName, aSortIndicator);

        CreateSQL();
        OpenCx();
        try
        {
            // Once paginated, later loads only refresh the current page. RefreshActualPage itself
            // rebuilds when NeedToRepaginate is set.
            if (this.Paginate)
            {
            	this.RefreshActualPage();
            }
            else
            {
                // Without pagination the row count decides. Up to PageSize rows are loaded at once
                // and the paging counters go to 0. More rows switch to paged reading through
                // PreparePagination.
                TotalOfRecords = DBCx.ExecScalar(this.SQLCount);
                if (TotalOfRecords <= PageSize)
                {
                    this.TheDataSet = DBCx.LoadDataSet(SQL);
                    this.Paginate = false;
                    this.PageActual = 0;
                    this.TotalOfPages = 0;
                }
                else
                {
                	this.PreparePagination();
                }
            }
        }
        finally
        {
            CloseCx();
        }
    }


    private void RefreshActualPage()
    {
        int recno, division;
        String oid;

        // A pending repagination rebuilds from scratch. LoadDataSet with Paginate off recounts the
        // rows, and when there are more than PageSize it goes through PreparePagination, which
        // rebuilds the navigation table and calls back here. KeepActualPageOnRefresh stops
        // PreparePagination from resetting the start row. PreparePagination clears
        // NeedToRepaginate first, so the nested call takes the else branch and the recursion ends.
        if (this.NeedToRepaginate)
        {
            this.Paginate = false;
            this.KeepActualPageOnRefresh = true;
            this.LoadDataSet(this.IdMasterActual);
            this.KeepActualPageOnRefresh = false;
        }
        else
        {
            recno = 0;
            // IdActual is looked up only when it is set and holds no ";;". Its s_RowNo is then
            // turned into a position in the navigation table, so the page holding that record is
            // the one shown.
            if (this.IdActual.Length > 0 && this.IdActual.IndexOf(";;") == -1)
            {
                oid = xpString.ToString(GetData(IdActual, "s_RowNo"));
                if (oid.Length > 0)
                {
                	this.SQLNavCache = this.SQLBuilder.GetSELECTToGetIdFromRowNo(oid);
                    recno = DBCx.ExecScalar(this.SQLNavCache);
                    if (recno > 0)
                    {
                        // A position from 2 to PageSize - 1 starts the page at row 1. Any other
                        // position starts at the first row of its page: position 25 with PageSize
                        // 10 gives PageActual 3 and PageFirstRowNo 20. Position 1 takes the else
                        // branch and starts at row 0.
                        if (recno > 1 && recno < this.PageSize)
                        {
                            this.PageFirstRowNo = 1;
                        }
                        else
                        {
                            PageActual = recno / PageSize + 1;
                            PageFirstRowNo = (PageActual - 1) * PageSize;
                        }
                    }
                }
            }

            if (PageFirstRowNo >= 0)
            {
                // Steps the start back one page at a time until it lies within TotalOfRecords, for
                // instance after rows were removed from the last page.
                while(PageFirstRowNo > TotalOfRecords)
                {
                    PageFirstRowNo -= PageSize;
                }
                SQLNavCache = SQLBuilder.GetSELECTForNavCache(NameForCode, PageFirstRowNo, PageSize);
                TheDataSet = DBCx.LoadDataSet(SQLNavCache);
            }
            else
            {
                // A negative start loads nothing. TheDataSet keeps its previous rows and the start
                // becomes 0.
                PageFirstRowNo = 0;
            }
        }
        this.NeedToRepaginate = false;
        TotalOfPages = 1;
        // The page count is 1 plus ceil((TotalOfRecords - PageSize) / (PageSize - 1)). The first
        // page shows PageSize rows and each later page shows PageSize - 1 new ones, which matches
        // the steps NextPage takes. With 53 records and PageSize 10, division is 43 and 43 / 9 is
        // 4 with remainder 7, so TotalOfPages is 6. PageSize - 1 is a divisor, so PageSize must be
        // at least 2.
        division = TotalOfRecords - PageSize;
        int aux = division / (PageSize - 1);

        if(division % (PageSize - 1) > 0)
        {
            aux++;
        }
        TotalOfPages += aux;
        
        // Maps the start row back to a page number and rounds up on a remainder. With PageSize 10,
        // start rows 0, 10, 19 and 28 give pages 1, 2, 3 and 4.
        PageActual = PageFirstRowNo / PageSize + 1;

        if(PageFirstRowNo % PageSize > 0)
        {
            PageActual++;
        }
    }

    private void PreparePagination()
    {
        Paginate = true;
        NeedToRepaginate = false;
        
        // The navigation table is created on the server from the current SELECT. RefreshActualPage
        // then reads one page at a time from it.
        String sqlCreateTable = SQLBuilder.GetCREATENavTable(NameForCode);
        DBCx.ExecSQL(sqlCreateTable);

        // Only a rebuild started from RefreshActualPage keeps the current start row. Every other
        // pagination starts at row 0.
        if (!this.KeepActualPageOnRefresh)
        {
            PageFirstRowNo = 0;
        }
        RefreshActualPage();
    }
    
    public bool IsFirstPage
    {
        // True while the start row is still inside the first PageSize rows.
        get{ return (this.PageFirstRowNo < this.PageSize);}
    }

    public bool IsLastPage
    {
        get{ return (this.PageActual == this.TotalOfPages); }
    }
    
    public void FirstPage()
    {
        PageFirstRowNo = 0;
        IdActual = "";
        RefreshActualPage();
    }

    public void NextPage()
    {
        // The first page holds PageSize rows and later pages hold PageSize - 1, so the step
        // differs. With PageSize 10 the start goes 0, 10, 19, 28. LinearPagination moves the start
        // one row further.
        if (PageFirstRowNo == 0)
        {
            PageFirstRowNo += PageSize;
        }
        else
        {
            PageFirstRowNo += PageSize -1;
        }
        if (LinearPagination) PageFirstRowNo++;

        IdActual = "";
        RefreshActualPage();
    }

    public void PreviousPage()
    {
        // Undoes the NextPage step. From 19 the start goes to 9 and then to 10. From 10 it goes to
        // 0, which is not above 1, so it stays 0.
        PageFirstRowNo -= PageSize;
        
        if (PageFirstRowNo > 1)
        {
            PageFirstRowNo++;
        }

        if (LinearPagination) PageFirstRowNo--;
        IdActual = "";
        RefreshActualPage();
    }

    public void LastPage()
    {
        // Starts the last page at the last multiple of PageSize: 53 records with PageSize 10 start
        // at 50. RefreshActualPage pulls the start back if it lies past TotalOfRecords.
        if (LinearPagination)
            PageFirstRowNo = TotalOfRecords - (TotalOfRecords % PageSize) +1;
        else 
            PageFirstRowNo = TotalOfRecords - (TotalOfRecords % PageSize);
        IdActual = "";
        RefreshActualPage();
    }

    public void FillAttrsWithDataRow(DataSet aDataSet, DataRow aRow)
    {   
        string fieldName;
        TxpAttribute oAttr;

        for(int col=0; col < aDataSet.Tables[0].Columns.Count; col++)
        {
            fieldName = aDataSet.Tables[0].Columns[col].ColumnName;
            oAttr = FieldByName(fieldName);
            if (oAttr != null)
            {
                oAttr.Value = aRow[col];
                // OldValue takes the loaded value, so later changes can be compared with what was
                // read.
                oAttr.OldValue = oAttr.Value;
            }
        }
    }

    public TxpAttribute this[String aFieldName]
    {
        get
        {
            return FieldByName(aFieldName);
        }
    }

    /// <summary>
    /// Looks up Fields by the lowercased name first, then falls back to a case-insensitive match on
    /// NameUI over Attrs. Returns null when neither matches.
    /// </summary>
    public TxpAttribute FieldByName(String aFieldName)
    {
        aFieldName = aFieldName.ToLower();
        TxpAttribute attrX = Fields[aFieldName] as TxpAttribute;
        if (attrX != null)
        {
            return attrX;
        }
        foreach (TxpAttribute att in this.Attrs)
        {
            if (String.Compare(att.NameUI , aFieldName, true) == 0 ) return att;
        }
        return null;
    }
    
    private TxpAttribute FieldByUIName(String aUIName)
    {
        aUIName = aUIName.ToLower();
        foreach (TxpAttribute att in this.Attrs)
        {
            if (String.Compare(att.NameUI , aUIName, true) == 0 ) return att;
        }
        return null;
    }


    /// <summary>
    /// For a relational attribute whose related instance has aPropName, the value comes from that
    /// instance. Dates use "dd/MMM/yyyy" and money uses the "C" format of the current culture. Any
    /// other name is read by reflection as a property of the attribute, and an unknown name throws.
    /// </summary>
    public String FieldValue(String aFieldName, String aPropName)
    {
        TxpAttribute oAttr;
        String strRet;

        oAttr = this.FieldByName(aFieldName);
        if (oAttr != null)
        {
            if (oAttr.IsRelational)
            {
                TxpAttribute oAttrInRI = oAttr.RelationalInstance[aPropName];
                if (oAttrInRI != null)
                {
                    return oAttr.RelationalInstance.FieldValue(aPropName, "");
                }
            }
            if (aPropName.Length == 0 || aPropName == "AsString")
            {
                if ( oAttr.IsDate )
                {
                    if (oAttr.IsNull )
                        strRet = "";
                    else
                        strRet = oAttr.AsDateTime.ToString("dd/MMM/yyyy");                        
                }
                else
                {
                    strRet = oAttr.AsString;
                }
            }
            else if (aPropName == "AsMoneyStr")
            {
                if (oAttr.IsNull) strRet = "";
                else strRet = oAttr.AsFloat.ToString("C");                        
            }
            else
            {
                strRet = xpString.ToString(oAttr.GetType().InvokeMember(aPropName,System.Reflection.BindingFlags.GetProperty,null,oAttr,null));
            }
            return strRet;
        }
        return "";
    }

    /// <summary>
    /// Sets PK to the given values as a side effect. Returns true only when exactly one row
    /// matches.
    /// </summary>
    public bool RecordExists(params int[] aPKVals)
    {
        bool bRet;
		StringBuilder sb;

		sb = new StringBuilder("SELECT COUNT(*) FROM " +
                                this.TableName
                                + this.SQLBuilder.ReservedWordAfterATable
                                + " WHERE ");
        PK.SetValue(aPKVals);
        sb.Append(PK.GetIdentityWHEREConditionWithTableName());

        bRet = (this.DBCx.ExecScalar(sb.ToString()) == 1);

        return bRet;
    }

    public bool RecordExists(params String[] aPKVals)
    {
        StringBuilder sb;
        bool bRet;

        sb = new StringBuilder("SELECT COUNT(*) FROM " +
                                this.TableName
                                + this.SQLBuilder.ReservedWordAfterATable
                                + " WHERE ");
        PK.SetValue(aPKVals);
        sb.Append(PK.GetIdentityWHEREConditionWithTableName());

        bRet = (this.DBCx.ExecScalar(sb.ToString()) == 1);

        return bRet;
    }

    public bool RecordExists(String aCondition)
    {
        return (this.RecordCount(aCondition) > 0);
    }

    public int RecordCount(String aCondition)
    {
        StringBuilder sb = new StringBuilder("SELECT COUNT(*) FROM " +
                                this.TableName 
                                + this.SQLBuilder.ReservedWordAfterATable
                                + " WHERE " + aCondition);
        return DBCx.ExecScalar(sb.ToString());
    }


    public void UpdateRecordNoEvents()
    {
        StringBuilder sb;
        
        sb = new StringBuilder("UPDATE " + TableName + " SET \n");
        this.DBCx.PrepareSQLToExecute("");
        foreach (TxpAttribute att in this.Attrs)
        {
            if ((att.Value != null && att.IsIncludedInUPDATE()) || att.IsClassifier)
            {
	            sb.Append( att.FieldName + " = @"+att.FieldName+",\n");
	            DBCx.AddParam(att);
	        }
        }
        // Drops the trailing comma but keeps its newline, so "b = @b,\n" ends as "b = @b\n" before
        // WHERE.
        sb.Remove(sb.Length-2, 1);
        sb.Append( "WHERE " + PK.GetIdentityWHEREConditionWithTableName());

        DBCx.SetSQLText(sb.ToString());
        DBCx.ExecSQL();
    }

    /// <summary>
    /// aFields is raw SET text such as "s_Tag=NULL", applied to the current PK.
    /// </summary>
    public void UpdateRecordFast(String aFields)
    {
        StringBuilder sb;
        
        sb = new StringBuilder("UPDATE " + TableName + " SET \n");
        sb.Append(aFields);
        
        sb.Append( "\nWHERE " + PK.GetIdentityWHEREConditionWithTableName());

        DBCx.ExecSQL(sb.ToString());
    }

    public void UpdateRecordsFast(String aFields, String aCondition)
    {
        StringBuilder sb;
        
        sb = new StringBuilder("UPDATE " + TableName + " SET \n");
        sb.Append(aFields);
        // An empty condition leaves out WHERE, so every row of TableName is updated.
        if (aCondition != "")
        {
            sb.Append( "\nWHERE " + aCondition);
        }

        DBCx.ExecSQL(sb.ToString());
    }
    

    public virtual bool InsertRecordNoEvents()
    {
        return this.Post(true, false);
    }
    
    
    public virtual bool InsertRecord()
    {
        return this.Post(true, true);
    }

    public virtual bool UpdateRecord()
    {
        return this.Post(false, true);
    }

    public virtual bool Post(bool aIsInsert, bool aTriggerEvents)
    {
        Object value;
        bool res = false;
        
        // Clears the previous response, because success below is judged by _LastOperResponse being
        // empty.
        ResetErrorState();
        // The logger transaction is committed in the finally block on every path, including the
        // early return when CanSave refuses.
        TheUser.AppLogger.BeginTran();
        TheUser.AppLogger.LogCodeBlockStart("Start: " + NameForCode + ".Post();");

        OpenCx();
        try
        {
            if (aIsInsert)
            {
                CurrentOperation = TiOperation.Inserting;
            }
            else
            {
                CurrentOperation = TiOperation.Updating;
            }
            TheUser.AppLogger.LogInfo("Oper: " + CurrentOperation.ToString());
            
            // Check if record can be saved (PRE)
            string whyCantSave = "";
            // CanSave runs only with events. If it refuses, its reason becomes the response and
            // the method returns false before anything is written.
            if(aTriggerEvents && !CanSave(CurrentOperation, ref whyCantSave))
            {
                this._LastOperResponse = whyCantSave;
                return res;
            }
            
            if (aIsInsert)
            {
                if (aTriggerEvents)
                {
                    this.OnBeforeInsert();
                }
                // A new row changes the row count, so paging is rebuilt on the next read.
                this.NeedToRepaginate = true;
            }

            // Detail records take their foreign key values from IdMasterActual before the save
            // hooks and the parameter list see them.
            if (this.Master != null)
            {
                this.AssignMasterColsValues();
            }
            
            if(aTriggerEvents)
                OnBeforePost(CurrentOperation);
                
            // In test runs every saved row gets s_Tag cTagToMarkTestRecords, so the class needs an
            // s_Tag attribute there.
            if (xpApp.IsTesting)
            {
                this["s_Tag"].AsInt = cTagToMarkTestRecords;
            }
            
            this.DBCx.PrepareSPToExecute(spPOSTName);
            foreach (TxpAttribute att in Attrs)
            {
                if (att.IsIncludedInINSERT())
                {
                    value = att.GetValue4Insert();
                    // Attributes whose insert value is null are left out, so the stored procedure
                    // receives only columns that have values.
                    if (value != null)
                    {
                        this.DBCx.AddParam(att.FieldName, att.DBTypeAsStr,
                                            att.Size, value);
                        TheUser.AppLogger.LogInfo("Attr:"+att.FieldName+" = " + att.GetValue4Insert());
                    }
                }
            }

            // Key columns made by CreateAttributeInThePK have IsPK false. They also send their old
            // integer value as "<FieldName>_PK", so the procedure can find the row when such a key
            // column changed.
            foreach (TxpAttribute att in PK.Cols)
            {
                if (!att.IsPK)
                {
                    this.DBCx.AddParam(att.FieldName + "_PK", att.DBTypeAsStr,
                                            att.Size, att.OldAsInt);
                    TheUser.AppLogger.LogInfo("Attr Old_PK:"+att.FieldName+" = " + att.OldAsString);
                }
            }
            // The same procedure handles both insert and update. _IsInsert tells it which: 1 for
            // insert, 0 for update.
            if (aIsInsert)
                this.DBCx.AddParam("_IsInsert", "int", 1, 1);
            else
                this.DBCx.AddParam("_IsInsert", "int", 1, 0);
            
            if (PK.IdKey != null) 
            {
                // The identity key is an output parameter. It is seeded with cPKNull when null,
                // left unset for an insert, and sent as a plain input on update.
                if (PK.IdKey.IsNull)
                    DBCx.AddOutParam(PK.IdKey.FieldName, "int", 0, cPKNull);
                else if(aIsInsert)
                    DBCx.AddOutParam(PK.IdKey.FieldName, "int", 0, null);
                else
                    DBCx.AddParam(PK.IdKey.FieldName, "int", 0, PK.IdKey.Value);
            }
            // The procedure reports failure through _Response, which holds up to 150 characters.
            // An empty response means success; anything else is translated by SetLastOperResponse.
            this.DBCx.AddOutParam("_Response", "char", 150, "");
            
            DBCx.ExecSP(TheUser.AppLogger);
            SetLastOperResponse(DBCx.GetParamValue("_Response").ToString());

            res = (this._LastOperResponse == "");
            // The identity value is read back on every call, so after an insert PK.IdKey holds the
            // new id.
            if (PK.IdKey != null) 
            {
                PK.IdKey.Value = DBCx.GetParamValue(PK.IdKey.FieldName);
            }
            // Text and BLOB columns are written in a separate statement, and only after the row
            // itself saved. If that step fails, its message stays in _LastOperResponse and
            // OnAfterPost is skipped.
            if (res)
            {
                try
                {
                    SaveBLOBAttrs();
                    res = (this._LastOperResponse == "");
                    if(res && aTriggerEvents) OnAfterPost(CurrentOperation);
            	}
            	catch(Exception e)
            	{
            		throw e;
            	}
            }
            // Single-record browsing reloads its page at once so the saved row is shown.
            if (BrowseMode == TiBrowseMode.OneRecord)
            {
                this.NeedToRepaginate = true;
                RefreshActualPage();
            }
        }
        catch (Exception e)
        {
            // Any exception becomes the response text through CheckException, and the method
            // returns false instead of throwing.
            this.CheckException(e, "Err on " + NameForCode + ".Post(" + aIsInsert.ToString() + ") ");
            res = false;
        }
        finally
        {
            this.CloseCx();
            this.CurrentOperation = TiOperation.None;
            TheUser.AppLogger.LogCodeBlockEnd("End: " + NameForCode + ".Post();");
            TheUser.AppLogger.CommitTran();
        }
        return res;
    }
    
	public virtual bool CanSave(TiOperation aOper, ref string aWhyCantSave)
	{
		return true;
	}
	
    /// <summary>
    /// Splits IdMasterActual on ';' and assigns the parts to MasterLink.ColsDetail in order: "3;7"
    /// gives the first detail column 3 and the second 7. The id must have at least as many parts as
    /// there are detail columns. Links from navigation and an empty master id are left alone.
    /// </summary>
    private void AssignMasterColsValues()
    {
        if (MasterLink.IsFromNav) return;
        if (IdMasterActual == "") return;
        
        string[] WH = IdMasterActual.Split(new char[]{';'});
        int idx = 0;
        foreach(TxpAttribute attr in MasterLink.ColsDetail)
        {
            attr.AsString = WH[idx++];
        }
    }

    public virtual bool Delete()
    {
        return Delete(true);
    }
   
    public virtual bool Delete(bool aTriggerEvents)
    {
        ArrayList aBLOBsFiles = new ArrayList();
        bool res;
        String response;
        String rows;
        Object oRes;
        int c;
        String strTable;
        String strResponse;
        String[] tables;

        if (BLOBAttrs.Count > 0)
        {
            String BLOBPath = "";

            foreach (TxpAttribute attBLOB in BLOBAttrs)
                BLOBPath = xpString.ToString(attBLOB.Value);

            string[] Tokens = BLOBPath.Split(new char[] {'@'});
    
            if (Tokens.Length > 1)
            {
                aBLOBsFiles.Add(Tokens[1]);
            }
        }

        ResetErrorState();
        TheUser.LogCodeBlockBegin(NameForCode + ".Deleting record " + PK.GetPKValueForLog());

        res = false;
        response = "";
        rows = "0";
    	OpenCx();
    	// Everything from here runs inside a DBCx transaction. The finally block always commits or
    	// rolls back and closes the connection, even when CanDelete refuses.
    	this.DBCx.BeginTran();
        {
            try
            {
                if(aTriggerEvents)
                {
                    // With events, CanDelete may veto the delete. Its reason becomes the response
                    // and the transaction is rolled back.
                    if (!CanDelete(ref response))
                    {
                        this._LastOperResponse = response;
                        TheUser.LogInfo(NameForCode + ".Can't delete record: " + this._LastOperResponse);
                        return false;
                    }
                    OnBeforeDelete();
                }
    
                DBCx.PrepareSPToExecute(spDELETEName); 
            
                foreach (TxpAttribute att in PK.Cols)
                {
                    this.DBCx.AddParam(att.FieldName, "int", att.Value);
                }
                
                // The delete procedure reports through three outputs: the number of referencing
                // rows in _Num, the table names in _Tabla separated by ';', and any message in
                // _Response.
                this.DBCx.AddOutParam("_Tabla","char", 50);
                this.DBCx.AddOutParam("_Num","int");
                this.DBCx.AddOutParam("_Response","char", 150);
                
                try
                {
                    this.DBCx.ExecSP();
                    res = true;
                }
                catch (Exception e)
                {
                    CheckException(e, "Err on " + NameForCode + ".Delete() ");
                    res = false;
                }
            }
            finally
            {
                if (res)
                {
                    oRes = this.DBCx.GetParamValue("_Num");
                    if ((oRes != DBNull.Value) && (oRes != null))
                    {
                        rows = oRes.ToString();
                    }
                    else
                    {
                        rows = "0";
                    }
                    // The delete counts as done only when the procedure ran and _Num is 0 or null.
                    // Any other count means other rows still point at this record.
                    res = (rows == "0");
                }
                if (res)
                    this.DBCx.Commit();
                else
                    this.DBCx.Rollback();
                this.CloseCx();
            }
            
            if (res) 
            {
                if (aTriggerEvents)
                {
                    OnAfterDelete();
                }
                res = (_LastOperResponse == "");
                if (res)
                {
                    // Files are removed only after the commit succeeded. This runs under the
                    // full-permission login, which is undone in the finally block.
                    if (aBLOBsFiles.Count > 0)
                    {
                        TheUser.FullPermissionLogin.ImpersonateNow();
                        try
                        {
                            for (c= 0; c < aBLOBsFiles.Count; c++)
                            {
                                if (File.Exists(xpApp.PathBLOBs + aBLOBsFiles[c]))
                                {
                                    File.Delete(xpApp.PathBLOBs + aBLOBsFiles[c]);
                                }
                            }
                        }
                        finally
                        {
                            TheUser.FullPermissionLogin.Undo();
                        }
                    }

                    TheUser.LogCodeBlockEnd(NameForCode + ".Deleting record " + PK.GetPKValueForLog() + " OK.");
                    NeedToRepaginate = true;
                    // Keeps the current page on the next rebuild, so the list does not jump back
                    // to the first page after a delete.
                    KeepActualPageOnRefresh = true;
                    if (Master != null)
                        Master.RefreshActualRecordOnUI();

                    if (BrowseMode == TiBrowseMode.OneRecord)
                    {
                        RefreshActualPage();
                    }
                }
            }
            else if (rows != "0")
            {
                strTable = this.DBCx.GetParamValue("_Tabla").ToString();
                strResponse = this.DBCx.GetParamValue("_Response").ToString();
                tables = strTable.Split(new char[]{';'});
                // When the procedure gives no message, the text names the referencing row count
                // and the first table. One row uses the singular resource string.
                if (strResponse == "" && strTable != "")
                {
                    if (rows == "1")
                        strResponse = String.Format(TheUser.GetResString("1RecordOfTableReferencesThisRecord"), rows, tables[0]);
                    else
                        strResponse = String.Format(TheUser.GetResString("NRecordsOfTableReferencesThisRecord"), rows, tables[0]);
                }    
                this._LastOperResponse = strResponse;
            }
            if (!res) TheUser.LogCodeBlockEnd(NameForCode + ".Can't delete record: " + this._LastOperResponse);
            return res;
        }
    }   
    
	private void ResetErrorState()
	{
		this._LastOperResponse = "";
		TheUser.AppLogger.ResetErrorState();
	}
	
	public virtual bool CanDelete(ref string aWhyCantDelete)
	{
		return true;
	}

    public virtual void OnBeforeDelete()
    {
    }
    public virtual void OnBeforePost(TiOperation aOperation)
    {
    }
    public virtual void OnAfterPost(TiOperation aOperation)
    {
    }
    public virtual void OnBeforeInsert()
    {
    }
    public virtual void OnAfterDelete()
    {
    }

    public virtual void OnPreBatchUpdatesAndInserts()
    {
    }
    public virtual void OnPostBatchUpdatesAndInserts()
    {
    }
    
    public virtual void OnAfterConvertRecord(Type aOriType, Type aNewType)
    {
    }

    public virtual string OnCustomInsertOrEditARecord(TxpOpWData aOpW, TxpClass aCallerClass, bool aIsInserting)
    {
        return "";
    }
    
    
    
    /// <summary>
    /// DetailLinks is keyed by NameForCode, so Hashtable.Add throws on a second detail with the
    /// same NameForCode. Master and detail take their page sizes from the application settings. An
    /// OpW of any kind other than TopDown gives both the one-level size.
    /// </summary>
    public void ConnectDetail(TxpClass aDetail, String aConditions)
    {
        TxpMDLink link = new TxpMDLink(this, aDetail, aConditions);
        this.DetailLinks.Add(aDetail.NameForCode, link);
        aDetail.MasterLink = link;
        aDetail.Master = this;

        PageSize = xpApp.PageSizeForMaster;
        aDetail.PageSize = xpApp.PageSizeForDetail;
        if (OpW != null)
        {
            if (OpW.Kind != TiOpW.TopDown)
            {
                PageSize = xpApp.PageSizeForOneLevelView;
                aDetail.PageSize = xpApp.PageSizeForOneLevelView;
            }
        }
    }

    public void ClearIsMasterInGUIInDetails()
    {
        IDictionaryEnumerator enumerator = DetailLinks.GetEnumerator();
        while(enumerator.MoveNext())
        {
            (enumerator.Value as TxpMDLink).Detail.IsMasterInGUI = false;
            (enumerator.Value as TxpMDLink).Detail.ClearIsMasterInGUIInDetails();
        }
    }

	public bool HasDetail(Type aClassType)
	{
		IDictionaryEnumerator enumerator = DetailLinks.GetEnumerator();
        while(enumerator.MoveNext())
        {
            if ((enumerator.Value as TxpMDLink).Detail.GetType() == aClassType) return true;
        }
        return false;
    }

    /// <summary>
    /// The key is kept, so the record can still be written after the data values are cleared.
    /// </summary>
    public void ClearDataAttrValues()
    {
        foreach (TxpAttribute attr in this.Attrs)
        {
            if (!attr.IsInPK)
            {
                attr.Value = null;
                attr.IsSetToNULL = false;
            }
        }
    }

    public void ClearAttrValues()
    {
        foreach (TxpAttribute attr in this.Attrs)
        {
                attr.Value = null;
                attr.IsSetToNULL = false;
        }
    }

    public String LastOperResponse
    {
        get { return _LastOperResponse; }
    }
    
    public bool HasDetails
    {
        get { return (DetailLinks.Count > 0); }
    }

    public bool HasRelationals
    {
        get {return _HasRelationals; }
    }
    
    /// <summary>
    /// Field names are separated by ';'. The row is chosen by the PK values currently set.
    /// </summary>
    public object GetData(String aFieldNames)
    {
        String[] arrFields;
        TxpSQLBuilder sql;
        int c;
        String strSQL;
        
        arrFields = aFieldNames.Split(new char[1]{';'});
        sql = DBCx.GetSQLBuilder(TheUser.IdUser);
        sql.Reset(ClassID, TiSQLBuilderUseCache.No);
        for(c = 0; c < arrFields.Length; c++)
        {
            sql.AddField("##" + arrFields[c]);
        }
        sql.AddTable(TableName + "##");
        foreach(TxpAttribute oAttr in PK.Cols)
        {
            sql.AddWHERECondition(oAttr.FieldName + "=" + oAttr.ValueForSQLSentence);
        }
        strSQL = sql.GetSELECT();

        return DBCx.GetSingleSELECTResult(strSQL);
    }
    
    public object GetData(String aIdValue, String aFieldNames)
    {
        PK.SetValue(aIdValue);
        return GetData(aFieldNames);
    }

    public void RefreshActualRecordOnUI()
    {
        // The script key is per ClassID, so ASP.NET registers the refresh once per page request.
        xpApp.ThePage.RegisterStartupScript("Refresh_" + ClassID,
                   "\n<script>\n" +
                   " fxpApp.refreshActualRecordOfClassContainer("+ClassID+");\n" +
                   "</script>\n");
    }
    
    public bool LoadRecord(String aIdValues)
    {
        PK.SetValue(aIdValues);
        string strSQL = GetSQLForLoadActualRecord();
        
        return this.LoadRecordUsingSQL(strSQL);
    }

    public bool LoadRecord()
    {
        return LoadRecord(PK.GetPKValueSepBy());
    }
    
    public bool LoadRecordWHERE(String aCondition)
    {
        string strSQL;
        strSQL = GetSQLForLoadActualRecord(aCondition);
        return this.LoadRecordUsingSQL(strSQL);
    }

    public bool LoadRecordKeysWHERE(String aCondition)
    {
        string strSQL;
        strSQL = GetSQLForLoadActualRecordKeys(aCondition);
        return this.LoadRecordUsingSQL(strSQL);
    }

    public bool LoadRecordFieldsWHERE(String aCondition, params string[] aFieldNames)
    {
        string strSQL;
        strSQL = GetSQLForLoadActualRecordFields(aCondition, aFieldNames);
        return this.LoadRecordUsingSQL(strSQL);
    }
    
    /// <summary>
    /// With no rows the result is false and the attributes keep their values.
    /// </summary>
    private bool LoadRecordUsingSQL(String aSQL)
    {
        bool res = false;
        DataSet oDS;
        oDS = DBCx.LoadDataSet(aSQL);
        if (oDS.Tables[0].Rows.Count > 0)
        {
            this.FillAttrsWithDataRow(oDS, oDS.Tables[0].Rows[0]);
            res = true;
        }
        return res;
    }

    private String GetSQLForLoadActualRecord()
    {
        return GetSQLForLoadActualRecord(PK.GetIdentityWHEREConditionWithNameForCode());
    }

    /// <summary>
    /// Relational attributes are selected only when they have a SELECT name. Common macros in the
    /// condition are always replaced.
    /// </summary>
    private String GetSQLForLoadActualRecord(String aCustomCondition)
    {
        TxpSQLBuilder sql;
        String strField;

        sql = DBCx.GetSQLBuilder(TheUser.IdUser);
        sql.Reset(ClassID, TiSQLBuilderUseCache.No);
        foreach (TxpAttribute oAttr in this.Attrs)
        {
            if (!oAttr.HideInSelect)
            {
                strField = oAttr.RealNameForSELECT;
                if (oAttr.SmartType != TiSmartType.Relational || strField.Length > 0)
                {
                    sql.AddField((oAttr.GetAliasNameForSELECT()) + "#"
                                   + oAttr.RealNameForSELECT
                                   +"#"+oAttr.GetFieldNameForSELECT());
                }
            }
        }
        
        if (TableName != NameForCode) sql.AddTable(TableName + "#" + NameForCode + "#");
        else sql.AddTable(TableName + "##");

        foreach (TxpAttribute att2 in RelationalFields)
        {
            sql.AddTable(att2.RelationalTableDefinitionForSQLBuilder);
        }

        if (aCustomCondition != "")
        {
            aCustomCondition = TheUser.ReplaceCommonMacros(aCustomCondition);        
            sql.AddWHERECondition(aCustomCondition);
        }
		
		foreach (String cSpec in this.SQLCustomJOINSpec)
        {
            sql.AddJOINSpec(cSpec);
        }

        return sql.GetSELECT();
    }

    /// <summary>
    /// Selects only key and foreign key columns. Macros are replaced only when the condition holds
    /// "%%".
    /// </summary>
    private String GetSQLForLoadActualRecordKeys(String aCustomCondition)
    {
        TxpSQLBuilder sql;

        sql = DBCx.GetSQLBuilder(TheUser.IdUser);
        sql.Reset(ClassID, TiSQLBuilderUseCache.No);
        foreach (TxpAttribute oAttr in this.Attrs)
        {
            if (oAttr.IsInPK || oAttr.IsInFK)
            {
                sql.AddField((oAttr.GetAliasNameForSELECT()) + "#"
                               + oAttr.RealNameForSELECT
                               +"#"+oAttr.GetFieldNameForSELECT());
            }
        }
        
        if (TableName != NameForCode) sql.AddTable(TableName + "#" + NameForCode + "#");
        else sql.AddTable(TableName + "##");

        if (aCustomCondition != "")
        {
            if (aCustomCondition.IndexOf("%%") > -1)
            {
                aCustomCondition = TheUser.ReplaceCommonMacros(aCustomCondition);        
            }
            sql.AddWHERECondition(aCustomCondition);
        }

        return sql.GetSELECT();
    }

    private String GetSQLForLoadActualRecordFields(String aCustomCondition, string[] aFieldNames)
    {
        TxpSQLBuilder sql;
        String strField;

        sql = DBCx.GetSQLBuilder(TheUser.IdUser);
        sql.Reset(ClassID, TiSQLBuilderUseCache.No);
        foreach (TxpAttribute oAttr in this.Attrs)
        {
            if (IsInArray(oAttr.FieldName, aFieldNames))
            {
                strField = oAttr.RealNameForSELECT;
                if (oAttr.SmartType != TiSmartType.Relational || strField.Length > 0)
                {
                    sql.AddField((oAttr.GetAliasNameForSELECT()) + "#"
                                   + oAttr.RealNameForSELECT
                                   +"#"+oAttr.GetFieldNameForSELECT());
                }
            }
        }
        
        if (TableName != NameForCode) sql.AddTable(TableName + "#" + NameForCode + "#");
        else sql.AddTable(TableName + "##");

        foreach (TxpAttribute att2 in RelationalFields)
        {
            sql.AddTable(att2.RelationalTableDefinitionForSQLBuilder);
        }
		
		foreach (String cSpec in this.SQLCustomJOINSpec)
        {
            sql.AddJOINSpec(cSpec);
        }

        if (aCustomCondition != "")
        {
            if (aCustomCondition.IndexOf("%%") > -1)
            {
                aCustomCondition = TheUser.ReplaceCommonMacros(aCustomCondition);        
            }
            sql.AddWHERECondition(aCustomCondition);
        }

        return sql.GetSELECT();
    }

    private bool IsInArray(string aStr, string[] aArray)
    {
        for (int c = 0; c < aArray.Length; c++)
        {
            if (string.Compare(aStr, aArray[c], true) == 0) return true;
        }
        return false;
    }
    
	public int GetNumberOfRecordsInTable()
	{
    	return DBCx.ExecScalar("SELECT COUNT(*) FROM " + TableName + SQLBuilder.ReservedWordAfterATable);
    }
    
    public int GetNumberOfRecordsInTable(string aCondition)
    {
    	if (aCondition.Length > 0)
    	{
        	return DBCx.ExecScalar("SELECT COUNT(*) FROM " + TableName + SQLBuilder.ReservedWordAfterATable + " WHERE " + aCondition);
        }
        return GetNumberOfRecordsInTable();
    }

    public void LoadFilters()
    {
        if(xpApp.IsConsoleApp) return;   
            
        String strFilterFolder;
        TxpFilter oFilter;
        if (TheUser == null) return;
        ActiveFilter = null;
        Filters.Clear();

        // Filters are read from PathConfig\filters\<ClassID>\*.config. If the folder is missing,
        // there are no filters and no active filter.
        strFilterFolder = TheUser.PathConfig + "filters\\" + ClassID + "\\";
        if (!Directory.Exists(strFilterFolder)) return;
        DirectoryInfo dirInfo = new DirectoryInfo(strFilterFolder);
        FileInfo[] flsInfo = dirInfo.GetFiles("*.config");
        foreach (FileInfo file in flsInfo)
        {
            oFilter = new TxpFilter(this);
            oFilter.LoadFilterData(file.FullName);
        }
    }

    public String SaveFilter(String aFilterName, String aOldFilterName, String aFilterText)
    {
        String path;
        String data;

        // The file holds the filter name on its first line, then the filter text. The old file is
        // removed first, so a rename leaves no stale copy. Both names are made file-safe before
        // use.
        path = TheUser.PathConfig + "filters\\" + ClassID + "\\";
        data = aFilterName + "\n" + aFilterText;
        TheUser.FullPermissionLogin.ImpersonateNow();
        try
        {
            xpString.GetStrAsValidFileName(ref aOldFilterName);            
            if (File.Exists(path + aOldFilterName + ".config"))
                File.Delete(path + aOldFilterName + ".config");
            xpString.GetStrAsValidFileName(ref aFilterName);
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            xpString.WriteStringToFile(data, path + aFilterName + ".config" );
        }
        finally
        {
            TheUser.FullPermissionLogin.Undo();
        }
        return "";
    }
    
    public String DeleteFilter(String aFilterName)
    {
        String path;
        
        xpString.GetStrAsValidFileName(ref aFilterName);            
        path = TheUser.PathConfig + "filters\\" + ClassID + "\\" + aFilterName + ".config" ;
        if (File.Exists(path)) 
        {
            TheUser.FullPermissionLogin.ImpersonateNow();
            try
            {
                File.Delete(path);
                path = "";
            }
            finally
            {
                TheUser.FullPermissionLogin.Undo();
            }
        }
        return "";
    }

    /// <summary>
    /// Filters are reloaded from disk on every call. The name match is case-sensitive, and no match
    /// clears ActiveFilter.
    /// </summary>
    public void SetActiveFilter(String aFilterName)
    {
        LoadFilters();
        foreach (TxpFilter filter in Filters)
        {
            if (filter.Name.CompareTo(aFilterName) == 0)
            {
                ActiveFilter = filter;
                return;
            }
        }
        ActiveFilter = null;
    }
        

    public void SetRecordToPos(String aId)
    {
        this.IdRecordToPos = aId;
    }

    public String GetText(TxpAttribute aAttr)
    {
        String sql;
        String strVal;
        Object oVal;
        
        // Without a key value there is no row to read, so the result is "".
        if (PK.Value.Length == 0) return "";
        sql = SQLBuilder.CreateSQLToRetrieveText(this.TableName, PK.GetIdentityWHEREConditionWithTableName(), aAttr.FieldName);            
        oVal = DBCx.GetSingleSELECTResult(sql);
        strVal = xpString.ToString(oVal);
        return strVal;
    }
   
    public void SaveText(TxpAttribute aAttr, String aText)
    {
        String sql;
        
        sql = SQLBuilder.CreateSQLToSETText(this.TableName, 
                                            PK.GetIdentityWHEREConditionWithTableName(), 
                                            aAttr.FieldName, aText);
        DBCx.ExecSQL(sql);
    }

    public string ExecCommand(String aCmdName)
    {
        String[] strs;
        TxpCommandDef cDef;

        // Requests like "OnCustomInsertOrEditARecord|Ins=1" go to the hook; the value after '=' in
        // the part after '|' is "1" when inserting. Other names must match a Commands key exactly.
        // A command that throws returns its message as the response.
        if (aCmdName.IndexOf("OnCustomInsertOrEditARecord") > -1)
        {
            strs = aCmdName.Split(new char[1] {'|'});
            strs = strs[1].Split(new char[1] {'='});
            return OnCustomInsertOrEditARecord(OpW, this, (strs[1] == "1"));
        }
        cDef = (Commands[aCmdName] as TxpCommandDef);
        if (cDef != null)
        {
            String resp;
            try
            {
                resp = cDef.TheCommand();
                TheUser.AppLogger.LogInfo("Command response: " + resp);
                return resp;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
        else
        {
        	return "$/$&%:assert:No match for command:" + NameForCode + "." + aCmdName;
        }
    }

    /// <summary>
    /// Finds a record by the AttrFastLookup value, so AttrFastLookup must be set. The result is the
    /// nominal text followed by each key value, every segment ending in "//~//", for example
    /// "Smith//~//42//~//". A caller's RDFConfig for this class adds its conditions to this lookup
    /// only; they are cleared afterwards.
    /// </summary>
    public string DoFastLookup(String aValue, TxpClass aCallerClass)
    {
        int c;
        String finalSQL;
        DataSet oDS;
        String res;
        TxpRDFConfig oRDFConfig;
        TxpSQLBuilder sql = DBCx.GetSQLBuilder(TheUser.IdUser);

        sql.AddField(GetNominalFieldNamesAs1ForSQLBuilder());
        foreach(TxpAttribute oPK  in PK.Cols)
        {
        	sql.AddField(oPK.DefinitionForSQLBuilder);
        }
        sql.AddTable(this.GetTableDefinitionForSQLBuilder());
        sql.AddWHERECondition(this.AttrFastLookup.FieldName + " = " + AttrFastLookup.GetValue4SQLWHERE(aValue));

        if (aCallerClass!=null)
        {
        	oRDFConfig = (aCallerClass.RDFConfigs[ClassID] as TxpRDFConfig);
	        if (oRDFConfig != null)
	        {
	            oRDFConfig.SetClasses(aCallerClass, this);
                oRDFConfig.ConfigTheRelationalClass();
	            for(c = 0; c < SQLRDFConditions.Count; c++)
	            {
	                sql.AddWHERECondition(SQLRDFConditions[c].ToString());
	            }
	            SQLRDFConditions.Clear();
	        }
        }

        finalSQL = sql.GetSELECT();
        oDS = DBCx.LoadDataSet(finalSQL);
        if (oDS.Tables[0].Rows.Count > 0)
        {
        	res = xpString.ToString(oDS.Tables[0].Rows[0].ItemArray[0]) + "//~//";
	        for (c = 0; c < PK.Cols.Count; c++)
	        {
	            res += xpString.ToString(oDS.Tables[0].Rows[0].ItemArray[c+1]) + "//~//";
			}
			return res;
        }
        return string.Format(TheUser.GetResString("CantFindLookupValue"), aValue);
    }

    public String GetNominalFieldNamesAs1ForSQLBuilder()
    {
        return NameForCode + "#" + GetNominalFieldNamesForSELECT() + "#" + NameForCode;
    }

    public TxpClass GetRelationalInstanceOf(String aIdRelationalClass)
    {
        foreach (TxpAttribute aAttrX in RelationalFields)
        {
            if (aAttrX.RelationalInstance.ClassID == aIdRelationalClass) return aAttrX.RelationalInstance;
        }
        return null;
    }

    public TxpAttribute GetEMailAttr()
    {
        foreach(TxpAttribute att in Attrs)
        {
            if (att.SmartType == TiSmartType.EMail) return att;
        }
        return null;
    }

    public void SendEMail(String aSubject, String aMsg)
    {
        TxpAttribute oAttrEMail;
        
            oAttrEMail = GetEMailAttr();
            if (oAttrEMail != null && oAttrEMail.AsString != "")
            {
                xpMailer.ClearTo();
                xpMailer.AddTo(oAttrEMail.AsString);
                xpMailer.SendMail(TheUser, aSubject, aMsg);
            }
    }

    /// <summary>
    /// Text and PointedBLOB attributes that need saving are written in one statement on the current
    /// PK. An error goes to the response instead of being thrown, and success clears the response.
    /// </summary>
    public void SaveBLOBAttrs()
    {
        try
        {
            ArrayList atts = new ArrayList();
        
            for (int c = 0; c < this.TextAttrs.Count; c++)
            {
                if ((TextAttrs[c] as TxpAttribute).MustSaveBLOBValue())
                {
                    atts.Add(TextAttrs[c]);
                }
            }
            for (int c = 0; c < this.BLOBAttrs.Count; c++)
            {
                if ((this.BLOBAttrs[c] as TxpAttribute).MustSaveBLOBValue())
                {
                    atts.Add(this.BLOBAttrs[c]);
                }
            }
            if (atts.Count > 0)
            {
                String sql2 = SQLBuilder.CreateSQLToSETText(TableName, this.PK.GetIdentityWHEREConditionWithTableName(), atts);
                DBCx.ExecSQL(sql2);
                this.SetLastOperResponse("");
            }
        }
        catch (Exception e)
        {
            this.SetLastOperResponse(e.Message);
        }
    }

    public void ResetSortAttrs()
    {
        foreach (TxpAttribute ta in SortedAttrs)
        {
            ta.SortIndicator = "";
        }
        SortedAttrs.Clear();
    }


    /// <summary>
    /// Replaces all custom conditions with aCond. They stay in place for later CreateSQL calls.
    /// </summary>
    public bool dsOpenDataSetForRead(String aCond, bool aWithCond)
    {
        SQLCustomConditions.Clear();
        SQLCustomConditions.Add(aCond);
        return dsOpenDataSetForRead();
    }
    
    public bool dsOpenDataSetForRead()
    {
        CreateSQL();    
        return dsOpenDataSetForRead(this.SQL);
    }

    public int dsRowCount
    {
        get { return this.TheDataSet4Read.Tables[0].Rows.Count; }
    }

    public bool dsOpenDataSetForRead(String aSQL)
    {
        TheUser.AppLogger.LogCodeBlockStart("Begin " + this.NameForCode + ".dsOpenDataSetForRead");
        bool bRet = false;
        String msg;

        this.OpenCx();
        this.inavRowIdx = 0;
        this.inavCurrRecNo = 1;

        try
        {
            TheDataSet4Read = this.DBCx.LoadDataSet(aSQL, TheUser.AppLogger);
            bRet = TheDataSet4Read.Tables[0].Rows.Count > 0;
            if (bRet)
            {
                this.dsFirst();
            }
        }
        catch (Exception e)
        {
            TheUser.LogError("Error on " + NameForCode + ".dsOpenDataSetForRead(): " + e.Message);
            TheUser.LogError("Error SQL tried to exec: " + aSQL + "\n");
            msg = TheUser.GetResString("ShowInternalSystemErrorMsg", "60");
            TheUser.LogInfo(msg);
            this.SetLastOperResponse(msg);
        }
        this.CloseCx();
        TheUser.AppLogger.LogCodeBlockEnd("End " + this.NameForCode 
                                          + ".dsOpenDataSetForRead, res = " 
                                          + bRet.ToString());
        return bRet;
    }

    /// <summary>
    /// An empty table clears every attribute, key included. Unlike FillAttrsWithDataRow, this never
    /// touches OldValue.
    /// </summary>
    private void inavSetAttrsValuesWithDataSetRow(int aRowIdx, DataSet aDataSet)
    {
        if (aDataSet.Tables[0].Rows.Count == 0)
        {
            this.ClearAttrValues();
            return;
        }
        
        dsRow = aDataSet.Tables[0].Rows[aRowIdx];
        foreach(DataColumn aCol in aDataSet.Tables[0].Columns)
        {
            TxpAttribute attr = this[aCol.ColumnName];
            if (attr != null) attr.Value = dsRow[aCol.Ordinal];
        }
    }
    
    public void dsFirst()
    {
        this.inavRowIdx = 0;
        this.inavCurrRecNo = 1;
        this.inavSetAttrsValuesWithDataSetRow(this.inavRowIdx, this.TheDataSet4Read);
    }
    
    public void dsLast()
    {
        this.inavRowIdx = this.TheDataSet4Read.Tables[0].Rows.Count - 1;
        this.inavCurrRecNo = this.TheDataSet4Read.Tables[0].Rows.Count;
        this.inavSetAttrsValuesWithDataSetRow(this.inavRowIdx, this.TheDataSet4Read);
    }
    
    /// <summary>
    /// Moving past the last row sets the index to Rows.Count without loading values, which is
    /// exactly what dsEOF checks for.
    /// </summary>
    public void dsNext()
    {
        if (this.inavRowIdx < this.TheDataSet4Read.Tables[0].Rows.Count)
        {
            this.inavRowIdx++;
            this.inavCurrRecNo++;
            if (this.inavRowIdx < this.TheDataSet4Read.Tables[0].Rows.Count)
            {
                this.inavSetAttrsValuesWithDataSetRow(this.inavRowIdx, this.TheDataSet4Read);
            }
        }
    }
    
    public void dsPreviuos()
    {
        if (this.inavRowIdx > 0)
        {
            this.inavRowIdx--;
            this.inavCurrRecNo--;
            this.inavSetAttrsValuesWithDataSetRow(this.inavRowIdx, this.TheDataSet4Read);
        }
    }

    public bool dsBOF
    {
        get{ return (this.inavRowIdx == 0);}
    }

    public bool dsEOF
    {
        get{ return (this.inavRowIdx == this.TheDataSet4Read.Tables[0].Rows.Count);}
    }

    public bool dsEmpty
    {
        get{ return (this.TheDataSet4Read == null || this.TheDataSet4Read.Tables[0].Rows.Count == 0);}
    }

    /// <summary>
    /// Help exists when a .config or .swf file named after NameForCode is under help\content.
    /// </summary>
    public bool HaveHelp
    {
        get 
        {
            String aPath = xpApp.PathSite + "help\\content\\" + NameForCode;
            return (File.Exists(aPath + ".config") || File.Exists(aPath + ".swf"));
        }
    }


    private void FillAttributesWithTestData()
    {
        foreach(TxpAttribute attr in Attrs)
        {
            attr.SetValueToATestValue();
        }
    }
    
    /// <summary>
    /// Maps "~" and the localized operator names to like, between, !like and !between. Any other
    /// operator is returned unchanged.
    /// </summary>
    public string TranslateOper(string aOper)
    {
    	if (aOper == "~")
    	{
    		return "like";
    	}
    	if (aOper == TheUser.GetResString("FilterOperLIKE"))
        {
            return "like";                
        }
        if (aOper == TheUser.GetResString("FilterOperBETWEEN"))
        {
            return "between";
        }
        if (aOper == TheUser.GetResString("FilterOperNOTLIKE"))
        {
            return "!like";
        }
        if (aOper == TheUser.GetResString("FilterOperNOTBETWEEN"))
        {
            return "!between";
        }
        return aOper;
    }
    
    public bool Test_DoInsert()
    {
        String strTestDescription;
        bool res;

        strTestDescription = "Testing " + NameUI + ".Insert.";
		TheUser.AppLogger.LogCodeBlockStart(strTestDescription + " Start.");

        FillAttributesWithTestData();
        this.Test_BeforeTestInsert();
        // Test records are marked through s_UserU, so the class needs that attribute.
        this.FieldByName("s_UserU").AsInt = cIdUserToMarkTestRecords;
        if (this.InsertRecord())
        {
            TheUser.AppLogger.LogInfo(NameUI + ".Insert.OK.");            
            res = true;
        }
        else
        {
            this.Test_ErrorMessage = "App show to user: " + this.LastOperResponse;
            TheUser.AppLogger.LogError("App show to user: " + this.LastOperResponse);
            res = false;
        }
        this.Test_AfterTestInsert();
        
        TheUser.AppLogger.LogCodeBlockEnd(strTestDescription + " End.");
        return res;
    }

    public bool Test_DoUpdate()
    {
        String strTestDescription;
        String strPKTest;
        bool res;

        strTestDescription = "Testing " + NameUI + ".Update.";
        TheUser.AppLogger.LogCodeBlockStart(strTestDescription + " Start.");

        // FillAttributesWithTestData sets every attribute, so the key is saved before it and
        // restored after it.
        strPKTest = this.PK.GetPKValueSepBy();
        FillAttributesWithTestData();
        this.PK.SetValue(strPKTest);
        this.Test_BeforeTestUpdate();
        this.FieldByName("s_UserU").AsInt = cIdUserToMarkTestRecords;
        if (this.UpdateRecord())
        {
            TheUser.AppLogger.LogInfo(NameUI + ".Update.OK.");
            res = true;
        }
        else
        {
            this.Test_ErrorMessage = "App show to user: " + this.LastOperResponse;
            TheUser.AppLogger.LogError("App show to user: " + this.LastOperResponse);
            res = false;
        }
        this.Test_AfterTestUpdate();
        TheUser.AppLogger.LogCodeBlockEnd(strTestDescription + " End.");
        return res;
    }

    public bool Test_DoDelete()
    { 
        String strTestDescription;
        bool res;

        strTestDescription = "Testing " + NameUI + ".Delete. ";
        TheUser.AppLogger.LogCodeBlockStart(strTestDescription + " Start.");
        this.Test_BeforeTestDelete();
        if (this.Delete())
        {
            TheUser.AppLogger.LogInfo(NameUI + ".Delete.OK.");
            res = true;
        }
        else
        {
            this.Test_ErrorMessage = "App show to user: " + this.LastOperResponse;
            TheUser.AppLogger.LogError("App show to user: " + this.LastOperResponse);
            res = false;
        }
        this.Test_AfterTestDelete();
        TheUser.AppLogger.LogCodeBlockEnd(strTestDescription + " End.");
        return res;
    }

    public virtual void Test_BeforeTestInsert()
    {
    }
    public virtual void Test_BeforeTestUpdate()
    {
    }
    public virtual void Test_BeforeTestDelete()
    {
    }
    public virtual void Test_AfterTestInsert()
    {
    }
    public virtual void Test_AfterTestUpdate()
    {
    }
    public virtual void Test_AfterTestDelete()
    {
    }
    public virtual bool Test_CustomTest()
    {
        this.Test_ErrorMessage = "";
        return true;
    }
    
    public bool TestAux_InsertRecordForTest()
    {
        this["s_Tag"].AsInt = cTagToMarkTestRecords;
        return this.InsertRecordNoEvents();
    }
    
    public void TestAux_DeleteRecordsCreatedOnTests()
    {
        try
        {
            this.DBCx.ExecSQL(" EXEC xpDeleteTestRecords");
        }
        catch(Exception e)
        {
            TheUser.AppLogger.LogError("Err on delete records created on tests:" + e.Message);
        }
    }
    
    public void assert(bool aTrueCondition, string aMessage)
	{
		if(aTrueCondition == false)
		{
			throw new XPCAssertException(aMessage);
		}
	}
    
    /// <summary>
    /// Writes an HTML table under a .xls name into the web temp folder and returns its virtual
    /// path. Only visible attributes are written. SQL is built only when empty, so the export
    /// follows the current filters.
    /// </summary>
    public String ExportToXL()
    {
        String strFile = NameForCode + ".xls";
        String strPageToLoad;
        StringBuilder strPage = new StringBuilder(2048);
        
        strPage.Append("<table border=1>");
        strPage.Append("<tr>");

        foreach(TxpAttribute attr in Attrs )
        {
            if (attr.Visible)
            {
                strPage.Append("\t<th>");
                strPage.Append(attr.NameUI);
                strPage.Append("\t</th>");
            }
        }
        strPage.Append("</tr>");

        if (SQL.Length == 0) CreateSQL();
        if (dsOpenDataSetForRead(SQL))
        {
            while(!dsEOF)
            {
                strPage.Append("<tr>");
                foreach(TxpAttribute attr in Attrs )
                {
                    if (attr.Visible)
                    {
                        strPage.Append("\t<td>");
                        // String cells get a leading apostrophe, and Booleans are written as 'Yes
                        // or 'No.
                        if (attr.SmartType == TiSmartType.String)
                        {
                            strPage.Append("'" + attr.AsString);
                        }
                        else if (attr.SmartType == TiSmartType.Boolean)
                        {
                            if (attr.AsBoolean) 
                            {
                                strPage.Append("'Yes");
                            }
                            else
                            {
                                strPage.Append("'No");
                            }
                        }
                        else
                        {
                            strPage.Append(attr.AsString);
                        }
                        strPage.Append("\t</td>");
                    }
                }
                strPage.Append("</tr>");
                dsNext();        
            }
        }
        strPage.Append("</table>");
        TheUser.FullPermissionLogin.ImpersonateNow();
        try
        {
            xpString.WriteStringToFile(strPage.ToString(), TheUser.PathTempForWebAccess + strFile);
        }
        finally
        {
            TheUser.FullPermissionLogin.Undo();
        }
        strPageToLoad = TheUser.PathTempForWebAccessVirtual + strFile;
        return strPageToLoad;
    }

    /// <summary>
    /// Replaces both the initial filter and the fast filter. Keys must name attributes; others are
    /// ignored. Each non-empty value is split at '^' into an operator and a value.
    /// </summary>
    public void SetInitialFilter(Hashtable aData)
    {
        String cond;
        String oper;
        String val;
        
        this.SQLMasterFilterConditions.Clear();
        this.SQLMasterFilterConditionsCopy.Clear();
        this.ResetFastFilter();
        IDictionaryEnumerator enumerator = aData.GetEnumerator();
        while(enumerator.MoveNext())
        {
            TxpAttribute attrX = this[enumerator.Key.ToString()];
            if (attrX != null) 
            {
                val = xpString.ToString(enumerator.Value);
                if (val != "")
                {
                    oper = xpString.GetToken(ref val, "", "^") ;
                    cond = attrX.GetWHERECondition(oper, val);
                    TheUser.AppLogger.LogInfo("ApplyInitialFilterCond: " + cond);
                    this.AddInitialFilterSQLCondition(cond);
                }
            }
        }
        this.NeedToRepaginate = true;
    }

    public void CreateUIManager(Page aPage)
    {
        if (UIManager == null)
        {
            UIManager = new TxpClassUIManager(OpW, this);
        }
        UIManager.ThePage = aPage;
    }


    public void srFirst()
    {
        if (this.NeedToRepaginate || (this.Paginate && !this.IsFirstPage))
        {
            this.FirstPage();
        }
        this.inavRowIdx = 0;
        this.inavCurrRecNo = 1;
        this.inavSetAttrsValuesWithDataSetRow(this.inavRowIdx, this.TheDataSet);
    }
    
    public void srLast()
    {
        if (this.NeedToRepaginate || (this.Paginate && !this.IsLastPage))
        {
            this.LastPage();
        }
        this.inavRowIdx = this.TheDataSet.Tables[0].Rows.Count - 1;
        // The record number is TotalOfRecords, not the row index, because it counts across all
        // pages.
        this.inavCurrRecNo = TotalOfRecords;
        this.inavSetAttrsValuesWithDataSetRow(this.inavRowIdx, this.TheDataSet);
    }
    
    /// <summary>
    /// inavCurrRecNo counts across pages and drives srEOF. At the end of a page the next page is
    /// loaded. The index goes back to 0 only if the page number really changed.
    /// </summary>
    public void srNext()
    {
        this.inavCurrRecNo++;
        if (this.inavRowIdx < this.TheDataSet.Tables[0].Rows.Count-1)
        {
            this.inavRowIdx++;
        }
        else if (this.Paginate && !this.IsLastPage)
        {
            int pageNum = this.PageActual;
            this.NextPage();
            if (pageNum != this.PageActual) 
            {
                this.inavRowIdx = 0;
            }
        }
        if (this.inavRowIdx < this.TheDataSet.Tables[0].Rows.Count)
        {
            this.inavSetAttrsValuesWithDataSetRow(this.inavRowIdx, this.TheDataSet);
        }
    }

    public void srPrior()
    {
        // Mirror of srNext: at the top of a page the previous page is loaded, and the index moves
        // to its last row only if the page number changed.
        this.inavCurrRecNo--;
        if (this.inavRowIdx > 0)
        {
            this.inavRowIdx--;
        }
        else if (this.Paginate && !this.IsFirstPage)
        {
            int pageNum = this.PageActual;
            this.PreviousPage();
            if (pageNum != this.PageActual) 
            {
                this.inavRowIdx = this.TheDataSet.Tables[0].Rows.Count - 1;
            }
        }
        if (this.inavRowIdx > -1)
        {
            this.inavSetAttrsValuesWithDataSetRow(this.inavRowIdx, this.TheDataSet);
        }
    }

    public bool srEOF
    {
        get{ return (this.inavCurrRecNo >= this.TotalOfRecords + 1);}
    }

    /// <summary>
    /// A trailing ';' is stripped, so "5;" loads key "5".
    /// </summary>
    public void srGoTo(string aId)
    {
        if(aId.EndsWith(";"))
        {
            aId = aId.Remove( aId.Length -1,1);
        }
        this.LoadRecord(aId);
    } 
    
    /// <summary>
    /// Returns the listed fields per row, with '|' after each value and '\t' after each row, for
    /// example "A|1|\tB|2|\t". A trailing ';' in the list is ignored. An unknown field gives
    /// "attr:Name not found|". When no rows are read, the logger's last error text is returned.
    /// </summary>
    public String GetDataForClientSide(String aFieldsToReturn, String aCond)
    {
        String[] strFields;
        String res = "";
        TxpAttribute attrX;
        
        if(aFieldsToReturn.EndsWith(";"))
        {
            aFieldsToReturn = aFieldsToReturn.Remove( aFieldsToReturn.Length -1,1);
        }
        strFields = aFieldsToReturn.Split(new char[]{';'});
        if (this.dsOpenDataSetForRead(aCond, true))
        {
            while(!this.dsEOF)
            {
                foreach(String strField in strFields)
                {
                    attrX = this[strField];
                    if (attrX != null)
                    {
                        res += attrX.AsString + "|";
                    }
                    else
                    {
                        res += "attr:" + strField + " not found|";
                    }
                }
                res += "\t";
                this.dsNext();
            }
            return res;
        }
        return TheUser.AppLogger.LastError;
    }

    public string AcceptDraft()
    {
        return AcceptDraft("");
    }

    /// <summary>
    /// Clears s_Tag to accept a draft. With no master id or master condition this touches only the
    /// current record; otherwise it touches every row matching the master condition. Each detail
    /// link then accepts its own drafts. Errors become the response instead of being thrown.
    /// </summary>
    public string AcceptDraft(String aIdMaster)
    {
        _LastOperResponse = "";
        try
        {
            String sql2 = (this.MasterLink == null) ? "" : this.MasterLink.GetMasterCondition(aIdMaster);

            if (aIdMaster.Length == 0  || sql2.Length==0)
            {
                UpdateRecordFast("s_Tag=NULL");
            }
            else
            {
                UpdateRecordsFast("s_Tag=NULL", sql2);
            }
    
            if (DetailLinks.Count > 0)
            {
                TxpMDLink mdLink;
                IDictionaryEnumerator enumerator = DetailLinks.GetEnumerator();
                while(enumerator.MoveNext())
                {
                    mdLink = enumerator.Value as TxpMDLink;
                    mdLink.AcceptDraft();
                }
            }
        }
        catch(Exception e)
        {
            _LastOperResponse = e.Message;
        }
        return LastOperResponse;
    }
    
    public void ConvertRecordInto(Type aType)
    {
        ConvertRecordInto(aType, null);
    }
    
    /// <summary>
    /// aFieldValues holds name/value pairs, for example "Status", 2, "Kind", "B". Non-key values
    /// are cleared first, so the UPDATE below writes only the listed fields. Names this class knows
    /// are applied here and nulled in the array, so the second pass gives the new type only the
    /// remaining pairs.
    /// </summary>
    public void ConvertRecordInto(Type aType, params object[] aFieldValues)
    {
        Object[] paramsCreateInstance;
        TxpClass ocNew;
        TxpAttribute attrX;
        bool mustUpdate;
        int i;

        if(PK.IsEmpty) return;

        if (aFieldValues != null)
        {
            mustUpdate = false;
            ClearDataAttrValues(); //para hacer un update solo sobre los N attrs
                                //que se van a cambiar
            if ((aFieldValues).Length > 1)
            {
                for (i = 0; i < (aFieldValues).Length; i+= 2)
                {
                    attrX = this[xpString.ToString((aFieldValues)[i])];
                    if(attrX != null) 
                    {
                        attrX.Value = (aFieldValues)[i+1];
                        (aFieldValues)[i] = null;
                        mustUpdate = true;
                    }
                }
            }
            if(mustUpdate)
            {
                UpdateRecordNoEvents();
            }
        }
        
        paramsCreateInstance = new Object[1];
        paramsCreateInstance[0] = TheUser;
        
        // The target type needs a public constructor taking a TxpUser. The new instance loads the
        // same key, clears its non-key values and writes only the remaining pairs.
        ocNew  = System.Activator.CreateInstance(aType, paramsCreateInstance) as TxpClass;
        ocNew.LoadRecord(PK.GetPKValueSepBy());
        ocNew.ClearDataAttrValues();
        
        if (aFieldValues != null && aFieldValues.Length > 1)
        {
            for (i = 0; i < (aFieldValues).Length; i+= 2)
            {
                if ((aFieldValues)[i] != null)
                {
                    attrX = ocNew[xpString.ToString((aFieldValues)[i])];
                    if(attrX != null)
                    {
                        attrX.Value = (aFieldValues)[i+1];
                    }
                }
            }
        }
        
        ocNew.UpdateRecordNoEvents();
        OnAfterConvertRecord(this.GetType(),ocNew.GetType());
    }
    
    public void RestoreInitialFilter()
    {
        NeedToRepaginate = true;
        this.SQLMasterFilterConditions.Clear();
        this.SQLMasterFilterConditions.AddRange(this.SQLMasterFilterConditionsCopy);
    }
    
    public void LoadTextValues()
    {
        foreach(TxpAttribute attrX in TextAttrs)
        {
            attrX.GetValueFromDB();
        }
        foreach(TxpAttribute attrX in TextWithFormatAttrs)
        {
            attrX.GetValueFromDB();
        }
    }


    public void SetOrderForNominalAttrs(String aSortIndicator)
    {
        foreach (TxpAttribute ta in NominalFields)
        {
            SetOrderByAttr(ta, aSortIndicator);
        }
    }
	
	
	/// <summary>
	/// Copies query lists and paging state from aCls. TheDataSet is deep-copied, so aCls must
	/// already hold a loaded DataSet. The cache id is set to this user and class.
	/// </summary>
	public void CloneFrom(TxpClass aCls)
	{
	    this.SQLFields.Clear();
	    this.SQLFields.AddRange(aCls.SQLFields);
	    this.SQLTables.Clear();
	    this.SQLTables.AddRange(aCls.SQLTables);
        this.SQLConditions.Clear();
        this.SQLConditions.AddRange(aCls.SQLConditions);
        this.SQLConditionsMD.Clear();
        this.SQLConditionsMD.AddRange(aCls.SQLConditionsMD);
        this.SQLDesignConditions.Clear();
        this.SQLDesignConditions.AddRange(aCls.SQLDesignConditions);
        this.SQLCustomConditions.Clear();
        this.SQLCustomConditions.AddRange(aCls.SQLCustomConditions);
        this.SQLMasterVariableConditions.Clear();
        this.SQLMasterVariableConditions.AddRange(aCls.SQLMasterVariableConditions);
        this.SQLCustomJOINSpec.Clear();
        this.SQLCustomJOINSpec.AddRange(aCls.SQLCustomJOINSpec);
        this.SQLFastFilterConditions.Clear();
        this.SQLFastFilterConditions.AddRange(aCls.SQLFastFilterConditions);
        this.SQLCustomOrderBy.Clear();
        this.SQLCustomOrderBy.AddRange(aCls.SQLCustomOrderBy);
        this.SQLMasterFilterConditions.Clear();
        this.SQLMasterFilterConditions.AddRange(aCls.SQLMasterFilterConditions);        
        this.TheDataSet = aCls.TheDataSet.Copy();
        this.IdActual = aCls.PK.GetPKValueSepBy();
        this.PageActual = aCls.PageActual;
        this.TotalOfRecords = aCls.TotalOfRecords;
        this.TotalOfPages = aCls.TotalOfPages;
        this.PageFirstRowNo = aCls.PageFirstRowNo;
        this.PageSize = aCls.PageSize;
        this.Paginate = aCls.Paginate;
        this.SQLBuilder.CacheID = TheUser.IdUser + "." + ClassID;
	}
	
	public void DeleteTemporalBLOBs()
	{
	    foreach(TxpAttribute a in BLOBAttrs)
	    {
	        a.DeleteTemporalBLOBFile();
	    }
	}
	
	/// <summary>
	/// Writes "Field=value$_-_$" for each attribute; a newline ends the record.
	/// </summary>
	public string GetRecordForClientProcess()
	{
	    string rec = "";
	    foreach(TxpAttribute attr in Attrs)
	    {
	        rec = rec + attr.FieldName + "=" + attr.AsStringForJavaScript + "$_-_$";
	    }
	    rec = rec + "\n";
	    return rec;
	}
	
	public string GetRecordForRelationalDataSetInClient()
	{
	    string rec = "";
	    foreach(TxpAttribute attr in PK.Cols)
	    {
	        rec = rec + attr.FieldName + "=" + attr.AsStringForJavaScript + "$_-_$";
	    }
	    foreach(TxpAttribute attr in NominalFields)
	    {
	        rec = rec + attr.FieldName + "=" + attr.AsStringForJavaScript + "$_-_$";
	    }
	    rec = rec + "\n";
	    return rec;
	}
	
	public string GetNumOfRecordsOfSQLForClientProcess()
	{
	    return NumOfRowsOfSQL.ToString() + "\n";
	}
	
	/// <summary>
	/// Each read runs the SQLCount of the last CreateSQL and stores the result in TotalOfRecords.
	/// </summary>
	public int NumOfRowsOfSQL
	{
	    get
	    {
	        TotalOfRecords = DBCx.ExecScalar(SQLCount);
	        return TotalOfRecords;
	    }
	}
	
	
	/// <summary>
	/// Settings live in "InitialFilter_Cls_&lt;ClassID&gt;.config". The keys are field names, each
	/// saved with the value "1".
	/// </summary>
	public void LoadInitialFilterSettings()
	{
	    Hashtable hs = new Hashtable();
		TheUser.LoadSettings(hs, "InitialFilter_Cls_" + ClassID + ".config");
		IDictionaryEnumerator enumerator = hs.GetEnumerator();
		while(enumerator.MoveNext())
		{
			TxpAttribute attrX = this[enumerator.Key.ToString()];
	        if (attrX != null) 
	        {
				attrX.VisibleInInitialFilterSettings = true;
			}
		}
	}
	
	public void SaveInitialFilterSettings()
	{
	    Hashtable hs = new Hashtable();
		foreach(TxpAttribute attrX in Attrs)
		{
			if (attrX.VisibleInInitialFilterSettings)
			{
		        hs.Add(attrX.FieldName, "1");
			}
		}
		TheUser.SaveSettings(hs, "InitialFilter_Cls_" + ClassID + ".config");
	}

	public virtual void OnBeforePrepareIU()
	{
	}
	public virtual void OnCreateInstance()
	{
	}

    public virtual void OnOpenFastCatalogForLookup(TxpOpWData 	aOpW, 
                                                   TxpClass 	aCallerClass)
	{
	}
	
	public int NominalSizeForEdit
	{
	    get
	    {
	        int res = 0;
	        
	        foreach (TxpAttribute a in NominalFields)
	        {                                                                            
	            res += a.MaxLengthForEdit;
	        }
	        return res;
	    }
	}
	
	public TxpCommandDef GetCommandById(string aId)
	{
		IDictionaryEnumerator enumerator = Commands.GetEnumerator();
        while(enumerator.MoveNext())
        {
            TxpCommandDef cmd = ((TxpCommandDef)enumerator.Value);
            if (cmd.ModelID == aId) return cmd;
        }
        return null; 
	}

	public TxpCommandDef GetCommandByName(string aCmdName)
	{
		IDictionaryEnumerator enumerator = Commands.GetEnumerator();
        while(enumerator.MoveNext())
        {
            TxpCommandDef cmd = ((TxpCommandDef)enumerator.Value);
            if (String.Compare(cmd.MethodName,aCmdName,true)==0) return cmd;
        }
        return null; 
	}
	
	/// <summary>
	/// Hides every attribute, then shows only the listed ones, replacing any earlier choice.
	/// Unknown names are ignored.
	/// </summary>
	public void SetSELECTFields(params string[] aFieldsForSELECT)
	{
        int c;
	    TxpAttribute attr;

		for(c = 0; c < Attrs.Count; c++)
		{
            attr = Attrs[c] as TxpAttribute;
            attr.HideInSelect = true;
        }
        for(c = 0; c < aFieldsForSELECT.Length; c++)
        {
            attr = this[aFieldsForSELECT[c]];
            if (attr != null) attr.HideInSelect = false;
        }
	}
	
	/// <summary>
	/// The lists hold UI names separated by ';', and unknown names are dropped. dwTable01 is
	/// dropped and rebuilt for every query.
	/// </summary>
	public void dwGetDataForQuery(string aCols, string aRows, string aMedi) 
	{
        TxpAttribute attrX;
	    string[] strs;
	    int c;

        dwCols = new ArrayList();
        dwRows = new ArrayList();
        dwMedi = new ArrayList();
        dwRowsHeaders = null;
        
        strs = aRows.Split(new char[1]{';'}); //Rows
        for (c = 0; c < strs.Length; c++)
	    {
	        attrX = FieldByUIName(strs[c]);
	        if (attrX != null) dwRows.Add(attrX);
	    }

        strs = aCols.Split(new char[1]{';'}); //Cols
        for (c = 0; c < strs.Length; c++)
	    {
	        attrX = FieldByUIName(strs[c]);
	        if (attrX != null) dwCols.Add(attrX);
	    }
	    
        strs = aMedi.Split(new char[1]{';'}); //Medidas
        for (c = 0; c < strs.Length; c++)
	    {
	        attrX = FieldByUIName(strs[c]);
	        if (attrX != null) dwMedi.Add(attrX);
	    }
	    
        String sql;
        String sqlDrop;
        
        TxpSQLBuilder sb;
        sb = DBCx.GetSQLBuilder(TheUser.IdUser);
        
        //DROP TABLE si existe
        sqlDrop = sb.GetDROPTable("dwTable01");

        //Crear la tabla temporal para los datos de la consulta.
        sql = sb.CreateSQLForDWQueryTable(dwCols, dwRows, dwMedi);

        this.DBCx.Open();
        try
        {
            this.DBCx.ExecSQL(sqlDrop);
            this.DBCx.ExecSQL(sql);

            this.dwLoadDataForAttrs(dwRows);
            this.dwLoadDataForAttrs(dwCols);
            this.dwLoadDataForHeaders(this.dwRows, ref this.dwRowsHeaders);

            // dwLoadDataForAttrs also uses TheDataSet as scratch space, so the full table is
            // loaded last.
            sql = "SELECT * FROM dwTable01 (NOLOCK)";
            
            this.TheDataSet = DBCx.LoadDataSet(sql);
        }
        finally
        {
            DBCx.Close();
        }
    }

    /// <summary>
    /// With rows A and B this builds "SELECT DISTINCT A, \nB\nFROM dwTable01 (NOLOCK) \nWHERE A IS
    /// NOT NULL AND\nB IS NOT NULL\nORDER BY A, \nB\n".
    /// </summary>
    private void dwLoadDataForHeaders(ArrayList aRowsAttrs, ref DataSet aHeaders)
    {
        String sql;
        TxpAttribute attrX;
        String strConds, strOrd;
        int c;

        sql = "SELECT DISTINCT ";
        strConds = "WHERE ";
        strOrd = "ORDER BY ";
        for (c = 0; c < aRowsAttrs.Count; c++)
        {
            attrX = aRowsAttrs[c] as TxpAttribute;
            if (c < aRowsAttrs.Count-1)
            {
                sql = sql + attrX.FieldName + ", ";
                strConds = strConds + attrX.FieldName + " IS NOT NULL AND";
                strOrd = strOrd + attrX.FieldName + ", ";
            }
            else            
            {
                sql = sql + attrX.FieldName;
                strConds = strConds + attrX.FieldName + " IS NOT NULL";
                strOrd = strOrd + attrX.FieldName;
            }
            sql += "\n";
            strConds += "\n";
            strOrd += "\n";
        }
        sql = sql + "FROM dwTable01 (NOLOCK) \n" + strConds + strOrd;
        aHeaders = this.DBCx.LoadDataSet(sql);
    }

    private void dwLoadDataForAttrs(ArrayList aAttrs)
    {
        string sql;
        TxpAttribute oAttr;

        for (int c = 0; c < aAttrs.Count; c++)
        {
            oAttr = aAttrs[c] as TxpAttribute;
            sql = "SELECT DISTINCT " + oAttr.FieldName + " FROM dwTable01 (NOLOCK)";
            TheDataSet = DBCx.LoadDataSet(sql);
            oAttr.dwLoadDataFrom(TheDataSet);
        }
    }

    public void dwCreateMatrixWithTheDataSet()
    {
        dwMatrix= new TxpDWMatrix(this);
        dwMatrix.CreateMatrix();
    }
    
    /// <summary>
    /// The method is chosen by the exact runtime types of the arguments, so every argument must be
    /// non-null. Returns null when no method matches.
    /// </summary>
    public object ExecMethod(string aMethodName, params object[] aParams)
    {
        System.Type[] strs = new System.Type[aParams.Length];
        for(int c = 0; c < aParams.Length; c++)
        {
            strs.SetValue(aParams[c].GetType(), c);
        }
        System.Reflection.MethodInfo oMI = this.GetType().GetMethod(aMethodName, strs);
        if (oMI != null)
        {
            object[] oParams = new object[aParams.Length];
            for(int c = 0; c < aParams.Length; c++)
            {
                oParams.SetValue(aParams[c], c);
            }
            return oMI.Invoke(this, oParams);
        }
        return null;
    }

    /// <summary>
    /// Goes through the properties so the UIManager, if any, gets the same rights.
    /// </summary>
    public void ConfigureSecurityWith(TxpClass aClass)
    {
        CanUpdate = aClass.CanUpdate;
        CanInsert = aClass.CanInsert;
        CanDelRec = aClass.CanDelRec;
    }
	#endregion
}


}
