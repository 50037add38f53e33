using System;
using System.Data;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.IO;
using Brivivio.Foundation;

namespace Brivivio.BusinessMetaObjects
{
    /// <summary>
    /// Attributes of a TxpClass instance. ModelID keys across applications sharing same object model. 
    /// You can edit your translations with <see cref="TxpWebAdminUtil">TxpWebAdmin</see>, in the textboxes produced by pressing <b>Source text search</b>.
    /// </summary>
    /// <remarks>
    /// TxpAttribute is usually handled at the TxpClass level, for setting values and reading them. Example:
    /// <code lang="CSHARP">
    /// TxClient objClie = new TxpClient(User);
    /// objClie.SetValue("Name", "John");
    /// objClie.SetValue("Card", 12);
    /// objClie.SetValue("Birthday", DateTime.Parse("1925-3-22"));
    /// string strName = objClie.GetString("Name");
    /// </code>
    /// <para>And the TxpMasterDetail control uses manages attributes, thanks to its methods GetDatumFirstCol, GetDatumSecondCol, VisualCell and VisualControlData. </para>
    /// <para>TxpAttributes are stored in a collection of the associated TxpClass: TxpClass.Attrs.</para>
    /// 
    /// </remarks>
    public class TxpAttribute
    {
        #region " my members "
        /// <value>Key identifier for the cultural translations. It is retrieved from the TxpWebDataProvider.</value>
        public string _ModelID;
        /// <value>Associated TxpClass instance.</value>
        public TxpClass TheClass = null;
        public bool HideInSelect = false;
        /// <summary>
        /// When empty, BLOBPath uses the application-wide BLOB path.
        /// </summary>
        private string BLOBDir = "";
        /// <value>BLOB storage virtual URL</value>
        public string BLOBURL = "";
        /// <value>Valid values separated by commas</value>
        public string ValidVals = "";
        /// <value>List of valid values from database</value>
        public StringCollection dwData = null;
        /// <value>True when the attribute was added manually and has no column of its own</value>
        public bool IsManualAdded = false;
        /// <value>True when a document BLOB is shown in its own window</value>
        public bool BLOBShowDocInWindow = false;
        /// <value>Real name: column name</value>
        public string RealName = null;
        /// <value>Field name: name of the final alias in SQL result sentences</value>
        public string FieldName = null;
        private string _NameUI;
        /// <value>To use in your code, e.q. when finding the attribute in TxpClass</value>
        public string NameForCode;
        /// <value>A TiAttribute value</value>
        public TiAttribute AttrType;
        /// <value>Determines behavior in the UI, the user can choose between some values of this enum</value>
        public TiSmartType SmartType;
        /// <value>TiAllowDuplicity value: Sets duplicity allowance behavior while inserting or updating a TxpClass instance</value>
        public TiAllowDuplicity AllowDup;
        /// <value>Fast lookups accelerate queries by this column (BTree index)</value>
        public bool IsFastLookup = false;
        /// <value>Applies when SmartType is TiSmartType.String</value>
        public int Size;
        private bool _Visible;
        private bool _ReadOnly;
        /// <value>Meaning that the attribute always has a value and it cannot be NULL in DB</value>
        public bool _Required;
        private bool _IsNominal;
        /// <value>True if the attribute is the ID attribute of the TxpClass instance. DBMS-specific ID attributes, such as Sql Server AUTOINCREMENT, are not allowed as ID in an object model.</value>
        public bool IsPK;
        /// <value>Example of TxpAttribute.RelationalJoinCondition: "{0}.CountryCode = Country.Code"</value>
        public string RelationalJoinCondition;

        /// <value>If true, the attribute will be included in TxpClass.Classifiers list</value>
        public bool IsClassifier;

        /// <value>True for the main classifier attribute of its class</value>
        public bool IsMainClassifier;

        /// <value>Value of the TxpClass that this attribute points when playing a classifier role</value>
        public int ClassifierID;

        /// <value>The attribute might be a system attribute: the record's date of creation/update, the user and workspace of creation, the workspace where the record lives, etc.</value>
        public TiSystemAttribute SAType;

        /// <value>Determines if the attribute is visible otherwise in your code</value>
        public bool VisibleByDesign;
        /// <value>Index column number</value>
        public int PosIdx;
        /// <value>True if the user can see the attribute in the interface</value>
        protected bool IsVisibleFromSec;
        /// <value>True if the user can edit the attribute in the interface</value>
        protected bool IsEditableFromSec;
        /// <value>True if the user attribute can not be NULL, must be required in the interface</value>
        protected bool IsRequiredFromSec;
        /// <value>True if the attribute will be insert as NULL</value>
        public bool IsSetToNULL;

        /// <value>Hypertable specific directive.</value>
        public string SortIndicator;

        /// <value>Specific directive for filtering on GridView rows (used by the TxpGridView class and the FastFilter.aspx)</value>
        public string FastFilterValue;
        /// <value>Hypertable specific directive.</value>
        public bool VisibleInInitialFilterSettings;

        /// <summary>
        /// When nominal, this property is used for setting multiple PK in the target of a primary key
        /// </summary>
        public Hashtable AttrsPKRel;
        /// <summary>
        /// The C# class to use when AttrType is TiSmartType.Relational, Type.</summary>
        public Type RelationalClassType;
        /// <summary>
        /// The instance of the relational or classifier class of this attribute. Null if it is not a classifier or a Relational attribute.
        /// In the case of a classifier attribute, RelationalInstance will point to the object with the PK given by ClassifierID</summary>
        public TxpClass _RelationalInstance;
        /// <summary>
        /// The attribute of the Relational class instance who owns this attribute that I one of its FKs 
        /// </summary>
        public TxpAttribute RelationalAttrOwner;
        /// <summary>
        /// For Relationals, the collections of attributes that point as FK in the own class</summary>
        public ArrayList RelationalFK;

        /// <value>Just a can for hold temporal values</value>
        public object VisualControlData;

        /// <summary>
        /// May hold null, DBNull.Value, the text "null" or a typed value. The As* readers treat the
        /// first three as empty.
        /// </summary>
        private object _Value;
        /// <summary>
        /// Set when the record is loaded; ValueHasChanged and MustSaveBLOBValue compare against it.
        /// </summary>
        private object _OldValue;

        /// <summary>
        /// This will be created by a TxpVisualControl at its OnInit() method, for collecting insert/update values from an UI</summary>
        public CssStyleCollection TmpFormVisualControlStyle;

        /// <summary>Style of the label of the form visual control</summary>
        public CssStyleCollection TmpFormLabelStyle;

        /// <summary>
        /// This will be handled by the TxpVisualControl when generating an input HTML object on the current page</summary>
        public AttributeCollection TmpFormVisualControlAttrs;

        /// <summary>
        /// This will be handled by the TxpVisualControl when generating an input HTML object on the current page</summary>
        /// <value>Wraps any HTML removing the Control interface</value>
        public WebControl TmpFormVisualControl;

        /// <summary>
        /// History of models IDs indicating inheritance or other model extending relationships</summary>
        private ArrayList ParentsModelIDs;
        private string _InitialSort;
        #endregion
        #region " my properties "
        /// <value>Retrieved from TxpWebDataProvider tables or app.config </value>
        public string NameUI
        {
            get
            {
                return _NameUI;
            }
            set
            {
                // Single quotes are backslash-escaped on every set, e.g. "O'Brien" becomes
                // "O\'Brien". This lets the name sit inside a single-quoted script string. The
                // stored length includes the backslashes. A null value throws.
                _NameUI = value.Replace("'", "\\'"); ;
            }
        }

        /// <value>True if the attribute is going to be used in the user interface</value>
        public bool IsNominal
        {
            get
            {
                // Boolean, Text, TextWithFormat and PointedBLOB attributes are never nominal,
                // whatever was set.
                if (_IsNominal && SmartType != TiSmartType.Boolean && SmartType != TiSmartType.Text
                    &&
                    SmartType != TiSmartType.TextWithFormat &&
                    (SmartType != TiSmartType.PointedBLOB))
                    return true;
                else
                    return false;
            }
            set
            {
                _IsNominal = value;
            }
        }

        /// <summary>
        ///  Returns the absolute local path to this particular attribute storage, useful for BLOBS
        /// </summary>
        /// <returns>Path string</returns>
        public string BLOBPath
        {
            get
            {
                string aS;
                // An empty BLOBDir falls back to the application-wide path, which is returned as
                // configured.
                if (BLOBDir == "")
                    aS = Foundation.xpApp.PathBLOBs;
                else
                {
                    aS = BLOBDir;
                    // A custom directory always gets a trailing backslash so file names can be
                    // appended, e.g. "D:\files" becomes "D:\files\".
                    if (!aS.EndsWith("\\"))
                        aS = aS + "\\";
                }
                return aS;
            }
        }
        /// <summary>
        /// Returns the URL for use with &lt;img&gt; html tags
        /// </summary>
        public string BLOBURLForIMG
        {
            get
            {
                string aS;
                // BLOBValueExists reloads Value from the database, so reading this property
                // replaces any unsaved value. Without a stored file, the culture's default empty
                // icon is returned instead.
                if (BLOBValueExists())
                {
                    string aPath;
                    if (BLOBURL.Length == 0)
                        aPath = Foundation.xpApp.PathBLOBsVirtual;
                    else
                        aPath = BLOBURL;
                    aS = aPath + AsString;
                }
                else
                    aS = TheClass.TheUser.PathCultureResourcesVirtual + "icoEmptyDefault.gif"; ;

                return aS;
            }
        }
        /// <summary>
        /// NamePropertyDescriptorForRelationClass(). 
        /// Will be used when SmartType is TiSmartType.Relational
        /// </summary>
        public TxpClass RelationalInstance
        {
            get
            {
                if (_RelationalInstance == null)
                {
                    #region try
                    try
                    {
                        // Relational classes need a public constructor taking the owning user. The
                        // instance is built once and reused on later reads.
                        _RelationalInstance = Activator.CreateInstance(
							RelationalClassType, new object[]{TheClass.TheUser}) as TxpClass;

                        // This back-reference lets the related instance know which attribute owns
                        // it.
                        _RelationalInstance.AttrRelationalOwner = this;
                    }
                    #endregion
                    #region catch
                    catch (System.Reflection.TargetInvocationException aEx)
                    {
                        // Constructor failures arrive wrapped in TargetInvocationException, and
                        // only the inner message is kept. Other reflection failures, such as a
                        // missing constructor, are not caught here.
                        string aMsg  = "xpcframework: Exception in constructor of " +
                            RelationalClassType.Name + ": " + aEx.InnerException.Message;
                        TheClass.TheUser.AppLogger.LogError(aMsg);
                        // The log is committed before the throw so the entry is kept even though
                        // the caller's work fails.
                        TheClass.TheUser.AppLogger.CommitTran();
                        throw new Exception(aMsg);
                    }
                    #endregion
                }

                #region Reload RelationalInstance if needed:

                //I must reload the record if some value was loaded
                string aPKActual = _RelationalInstance.PK.GetPKValueSepBy();

                //Using the PK SetValue() because it sets the values in a preserved order
                _RelationalInstance.PK.SetValue(RelationalFK);
                // The PK is read before and after pushing the FK values in. The record is reloaded
                // only when the two differ, so repeated reads of this property do not query again.
                // RelationalFK must be set whenever this property is read.
                string aPKWouldBe = _RelationalInstance.PK.GetPKValueSepBy();

                // This stays true only when every FK attribute has a value. One empty FK means the
                // relation points nowhere, so the instance is cleared instead of loaded.
                bool aSetNullPK = true;
                //Checking if any NOT NULL
                //Then if there are not set value= false and I use ClearAttrValues()
                for (int i = 0; i < RelationalFK.Count; i++)
                {
                    if (((TxpAttribute)RelationalFK[i]).AsString.Length == 0)
                    {
                        aSetNullPK = false;
                        break;
                    }
                }

                if (aSetNullPK == true)
                {
                    // When the PK matches the one already loaded, the record in memory is reused.
                    if (aPKActual != aPKWouldBe)
                        _RelationalInstance.LoadRecord();
                }
                else
                    _RelationalInstance.ClearAttrValues();

                #endregion
                
                return _RelationalInstance;
            }
        }
        /// <value>True if the attribute type is not system or plain</value>
        public bool IsRelational
        {
            get
            {
                // This is decided by RelationalClassType alone, not by SmartType.
                if (RelationalClassType == null)
                    return false;
                else
                    return true;
            }
        }
        #endregion
        #region basic methods
        /// <summary>
        /// class constructor
        /// </summary>
        /// <param name="aClassOwner"> The TxpClass owner of this new attribute</param>
        /// <param name="aFieldName"> If aFieldName is specified the instance will be included in the TxpClass.Fields collection</param>
        public TxpAttribute(TxpClass aClassOwner, string aFieldName)
        {
            //This attribute might not belong to a containing record
            //It will be usefull elsewhere, as when using of
            //TxpAttribute within TxpMasterDetail or similars.
            TheClass = aClassOwner;
            // A null owner is allowed for attributes used outside a record, and such an attribute
            // is registered nowhere.
            if (TheClass != null)
            {
                // PosIdx is the index the attribute received in the owner's Attrs list. The Fields
                // key is the lower-cased field name, and an empty name skips that registration.
                // With an owner, a null field name throws at ToLower.
                PosIdx = TheClass.Attrs.Add(this);

                //add it to the class fields
                if (aFieldName != "")
                    TheClass.Fields[aFieldName.ToLower()] = this;
            }

            // This must exist before the first ModelID assignment, which appends to it.
            ParentsModelIDs = new ArrayList();
            FieldName = aFieldName;
            SAType = TiSystemAttribute.None;
            IsClassifier = false;
            IsSetToNULL = false;
            VisibleByDesign = true;
            SortIndicator = "";
        }

        /// <summary>
        /// class destructor
        /// </summary>
        ~TxpAttribute()
        {
            // When collected, the attribute removes itself from its owner's Attrs list.
            if (TheClass != null)
                //Checking that it was not removed before
                //in a big TxpClass.Dispose() for example
                TheClass.Attrs.Remove(this);
            _RelationalInstance = null;
        }
        #endregion
        #region Value handling
        /// <summary>
        /// Model identifier; setting it also reads the user's security directives for this attribute
        /// </summary>
        public string ModelID
        {
            get { return _ModelID; }
            set
            {
                _ModelID = value;
                // Every assignment is appended. Assigning a base model ID and then a derived one
                // builds the history that SearchYourResStrings scans newest first.
                ParentsModelIDs.Add(_ModelID);
                //TheClass could be null if this is a member-attribute
                //inside a calling method
                if (TheClass != null && TheClass.TheUser != null && !Foundation.xpApp.IsConsoleApp)
                {
                    //Read securities from GDB
                    IsVisibleFromSec = TheClass.TheUser.GetBoolDirectiveVal("AttrVisible_" + _ModelID);
                    // Directive keys are the prefix plus the model ID, e.g. "AttrCanEdit_" +
                    // ModelID.
                    IsEditableFromSec = TheClass.TheUser.GetBoolDirectiveVal("AttrCanEdit_" + _ModelID);
                    IsRequiredFromSec = TheClass.TheUser.GetBoolDirectiveVal("AttrRequired_" + _ModelID);
                }
                else
                {
                    // Without an owner or a user, or in a console app, all three security flags
                    // are false. Visible is then false unless IsManualAdded, ReadOnly is true, and
                    // Required depends on _Required alone.
                    IsVisibleFromSec = false;
                    IsEditableFromSec = false;
                    IsRequiredFromSec = false;
                }
            }

        }
        /// <summary>
        /// Generic value.
        /// </summary>
        public object Value
        {
            get
            {
                return _Value;
            }
            set
            {
                //When using calendar controls, dates from json calls as Value could be as string
                if (SmartType == TiSmartType.Date || SmartType == TiSmartType.DateTime)
                {
                    // Strings reaching a Date or DateTime attribute are parsed here. The literal
                    // "null" and any unparseable text both become DBNull.Value without raising.
                    // Time attributes and all other types store whatever is given.
                    if (value is string)
                    {
                        if (xpString.ToString(value) == "null")
                            _Value = DBNull.Value;
                        else
                        {
                            try
                            {
                                _Value = xpDate.StringToDate((string)value);
                            }
                            catch
                            {
                                _Value = DBNull.Value;
                            }
                        }
                    }
                    else
                        _Value = value;
                }
                else
                {
                    _Value = value;
                }
            }
        }
        /// <value>Value as a double value</value>
        public double AsDouble
        {
            get
            {
                // Non-numeric values, including null and DBNull, read as 0, so an empty value and
                // zero look the same here.
                if (xpString.IsNumber(_Value))
                    return Convert.ToDouble(_Value);
                else
                    return 0;
            }
            set
            {
                _Value = value;
            }
        }
        /// <value>Value as a float value</value>
        public double AsFloat
        {
            get
            {
                if (xpString.IsNumber(_Value))
                    return Convert.ToDouble(_Value);
                else
                    return 0;
            }
            set
            {
                _Value = value;
            }
        }
        /// <value>Value as an int value</value>
        public int AsInt
        {
            get
            {
                if (xpString.IsNumber(_Value))
                    return Convert.ToInt32(_Value);
                else
                    return 0;
            }
            set
            {
                _Value = value;
            }
        }
        /// <value>Value as a boolean value</value>
        public bool AsBoolean
        {
            get
            {
                // Only values whose string form is exactly "1" read as true. A stored bool true
                // converts to "True" and reads false, so booleans belong in this setter, which
                // writes 1 or 0.
                if (_Value != null && Convert.ToString(_Value) == "1")
                    return true;
                else
                    return false;
            }
            set
            {
                if (value)
                    _Value = 1;
                else
                    _Value = 0;
            }
        }

        /// <summary>
        /// Value as an STRING value
        /// </summary>
        public string AsString
        {
            get
            {
                // null, DBNull.Value and the text "null" all read as an empty string.
                if (_Value != null && _Value.ToString() != "null" && _Value != DBNull.Value)
                    return Convert.ToString(_Value);
                else
                    return string.Empty;
            }
            set
            {
                this.Value = value;
            }
        }

        /// <summary>
        /// Value as an string value, with ticks as ' if neccesary
        /// </summary>
        public string AsStringForSQL
        {
            get { return this.ValueForSQLSentence; }
        }
        /// <summary>
        /// Value as an STRING, to use in client side scripts through HTML HIDDEN attributes
        /// </summary>
        public string AsStringForJavaScript
        {
            get
            {
                if (_Value == null || _Value == DBNull.Value || _Value.ToString() == "null")
                    return "";
                else
                {
                    // Time is not IsDate, so it goes out as plain text.
                    if (IsDate)
                        return AsJavaScriptDateTime;
                    else
                        return AsString;
                }
            }
        }
        /// <value>Value as a DateTime instance</value>
        public DateTime AsDateTime
        {
            get
            {
                // Empty values read as DateTime.MinValue. OldAsDateTime does the same, so two
                // empty values compare equal in ValueHasChanged.
                if (_Value == null || _Value == DBNull.Value ||
                    _Value.ToString() == "null" || _Value.ToString() == "")
                    return System.DateTime.MinValue;
                else
                    return Convert.ToDateTime(_Value);
            }
            set
            {
                _Value = value;
            }
        }
        /// <value>Value as a JavaScript date, ready for use in javascript. Bugfixed to work with Safari</value>
        /// <remarks>This Safari bug was found on 5/27/2006: Convert DateTime to MM/dd/yyyy, not dd/MMM/yyyy</remarks>
        public string AsJavaScriptDateTime
        {
            get { return xpDate.ToStringForJavaScript(this.AsDateTime); }
        }
        /// <value>This is used for concurrency control reasons.</value>
        /// <remarks>This property will be assigned its real value when loading a TxpClass instance from a TxpRecordset 
        /// ReadRow method, through the TxpAttribute.LoadValueFrom method.</remarks>
        public object OldValue
        {
            get { return _OldValue; }
            set { _OldValue = value; }
        }
        /// <value>Value as an OLD double value</value>
        public double OldAsDouble
        {
            get
            {
                if (xpString.IsNumber(_OldValue))
                    return Convert.ToDouble(_OldValue);
                else
                    return 0;
            }
            set { _OldValue = value; }
        }
        /// <value>Value as an OLD float value</value>
        public double OldAsFloat
        {
            get
            {
                if (xpString.IsNumber(_OldValue))
                    return Convert.ToDouble(_OldValue);
                else
                    return 0;
            }
            set { _OldValue = value; }
        }
        /// <value>Value as an OLD integer value</value>
        public int OldAsInt
        {
            get
            {
                if (xpString.IsNumber(_OldValue))
                    return Convert.ToInt32(_OldValue);
                else
                    return 0;
            }
            set { _OldValue = value; }
        }
        /// <value>Value as an OLD boolean value</value>
        public bool OldAsBoolean
        {
            get
            {
                if (_OldValue != null && Convert.ToString(_OldValue) == "1")
                    return true;
                else
                    return false;
            }
            set
            {
                if (value)
                    _OldValue = 1;
                else
                    _OldValue = 0;
            }
        }
        /// <value>Value as an OLD STRING</value>
        public string OldAsString
        {
            get
            {
                return xpString.ToString(_OldValue);
            }
            set { _OldValue = value; }
        }
        /// <value>Value as an OLD DateTime instance</value>
        public DateTime OldAsDateTime
        {
            get
            {
                if (_OldValue == null || _OldValue == DBNull.Value ||
                    _OldValue.ToString() == "null" || _OldValue.ToString() == "")
                    return System.DateTime.MinValue;
                else
                    return Convert.ToDateTime(_OldValue);
            }
            set { _OldValue = value; }
        }

        /// <summary>
        /// Assigns the AttribueClass.ClassifierID value to this attribute.
        /// The related instance will be obtained by calling AttributeClass.RelationalInstance() 
        /// </summary>
        /// <param name="aClassifierID">The real value the attribute will point to</param>
        public void SetClassifierID(int aClassifierID)
        {
            ClassifierID = aClassifierID;

            //Because it is possible to have more than one classifier attribute in a class; for a same Code, Descr, etc, 
            foreach (TxpAttribute aAttr in TheClass.ClassifiersFields)
                aAttr.IsMainClassifier = false;

            // All classifier attributes are cleared before this one is marked, so exactly one main
            // classifier remains. Reversing the two steps would clear this attribute as well when
            // it belongs to ClassifiersFields.
            IsMainClassifier = true;
        }
        #endregion
        #region MetaData
        /// <value>True if the Value matches certain criteria</value>
        public bool IsNull
        {
            get
            {
                if (SmartType == TiSmartType.PointedBLOB)
                {
                    string aValue = this.AsString;
                    // For PointedBLOB, a pending removal marker counts as null and a fresh temp
                    // upload counts as set without checking the disk. Anything else is checked on
                    // disk through BLOBValueExists, which reloads Value from the database after
                    // aValue was taken.
                    return (aValue.StartsWith("&&%$$remove%$$:") || !aValue.StartsWith("temp.") && !BLOBValueExists());
                }
                else
                {
                    string sValue = this.AsString;
                    // For other types, empty text, null, DBNull and "null" in any letter case all
                    // count as null.
                    return (sValue == "" || _Value == null || Value == DBNull.Value || string.Compare(sValue, "null", true) == 0);
                }
            }
        }

        /// <value>True when this attribute should be considered in the interface</value>
        public bool Visible
        {
            get
            {
                // IsManualAdded skips the security check and the PK, FK and system-record filters,
                // but _Visible and VisibleByDesign still apply.
                bool aVisible = _Visible && VisibleByDesign &&
                    (IsManualAdded ||
                    IsVisibleFromSec &&
                    AttrType != TiAttribute.PK &&
                    AttrType != TiAttribute.FK &&
                    AttrType != TiAttribute.SystemRecCreation &&
                    AttrType != TiAttribute.SystemRecUpdate);

                //To avoid recursive data retrieval from DB
                if (aVisible && AttrType == TiAttribute.Relational && TheClass.Master != null)
                {
                    // A relational attribute whose class is the master's type is hidden, so
                    // showing a detail does not fetch its master again.
                    if (TheClass.Master.GetType() == this.RelationalClassType)
                        return false;
                }
                return aVisible;
            }
            set { _Visible = value; }
        }
        /// <value>True when this attribute should be considered in the interface in read-only mode</value>
        public bool ReadOnly
        {
            get
            {
                // The attribute is read-only when set so, when security denies editing, or when
                // the class allows neither update nor insert. This getter needs TheClass.
                return _ReadOnly || !IsEditableFromSec || (!TheClass.CanUpdate && !TheClass.CanInsert);
            }
            set { _ReadOnly = value; }
        }

        /// <summary>
        /// Attribute is used during insert operations. Interface validation.
        /// </summary>
        public bool Required
        {
            // Security can make an attribute required but cannot make it optional.
            get { return _Required || IsRequiredFromSec; }
            set { _Required = value; }
        }

        /// <summary>
        /// Is a system attribute
        /// </summary>
        public bool IsSystemAttr
        {
            get
            {
                return (SAType != TiSystemAttribute.None);
            }
        }

        /// <summary>
        /// Just at INSERT/UPDATE operations: this attribute will be treated as a NULL when updating or inserting an object
        /// </summary>
        public void SetToNULL()
        {
            IsSetToNULL = true;
        }
        /// <summary>
        /// Checks if i should be included in the UPDATE sentence string
        /// </summary>
        /// <returns>True it passes certain criteria</returns>
        public bool IsIncludedInUPDATE()
        {
            // Only a null reference excludes a column here; DBNull.Value counts as a value and is
            // written. Classifiers and SystemRecUpdate columns are included even with a null
            // Value. The IdKey, Relational, Autoinc, Text and RowNo columns never are.
            return (this != TheClass.PK.IdKey &&
                SmartType != TiSmartType.Relational && AttrType != TiAttribute.SystemRecCreation &&
                SmartType != TiSmartType.Autoinc && SmartType != TiSmartType.Text && SmartType != TiSmartType.RowNo
                && (IsClassifier || Value != null || AttrType == TiAttribute.SystemRecCreation || AttrType == TiAttribute.SystemRecUpdate));
        }
        /// <summary>
        /// Checks if i should be included in the INSERT sentence string
        /// </summary>
        /// <returns>True it passes certain criteria</returns>
        public bool IsIncludedInINSERT()
        {
            // The IdKey, Relational, TimeStamp, Autoinc, RowNo, Text, TextWithFormat, PointedBLOB
            // and manual columns are left out of INSERT. Unlike UPDATE, a null Value does not
            // exclude a column here.
            return (this != TheClass.PK.IdKey && SmartType != TiSmartType.Relational &&
                SmartType != TiSmartType.TimeStamp &&
                //remove Text SmartType from inserts
                SmartType != TiSmartType.Autoinc && SAType != TiSystemAttribute.RowNo && SmartType != TiSmartType.Text &&
                SmartType != TiSmartType.TextWithFormat && SmartType != TiSmartType.PointedBLOB &&
                //remove manual columns
                !IsManualAdded
                );
        }
        #region prop. obtener campo Valor en un string para usarlo en la sentencia sql
        /// <summary>
        /// Returns the value of the attribute as a string, ready to use in an
        /// sql sentence, looking at the SmartType (Example: TiSmartType.DateTime
        /// will return the value whit ticks)
        /// </summary>
        public string ValueForSQLSentence
        {
            get
            {
                string s = "";
                string aDelim = TheClass.SQLBuilder.DelimForStrings;
                if (SmartType == TiSmartType.TimeStamp)
                {
                    s = TheClass.SQLBuilder.GetTIMESTAMPFunction4SQL();
                }
                else if (SmartType == TiSmartType.CurrUser)
                {
                    s = aDelim + TheClass.TheUser.IdUser + aDelim;
                }
                else if (SmartType == TiSmartType.CurrWorkSpace)
                {
                    // CurrWorkSpace always writes a delimited "0", whatever Value holds.
                    s = aDelim + "0" + aDelim;
                }
                else if (Value == null || Value == DBNull.Value)
                {
                    // This check comes after the generated types, so TimeStamp, CurrUser and
                    // CurrWorkSpace ignore Value entirely.
                    s = TheClass.SQLBuilder.GetNULL4SQL();
                }
                else
                {
                    switch (SmartType)
                    {
                        case TiSmartType.DateTime:
                            // Date types are cast directly, so Value must hold a DateTime here; a
                            // string throws InvalidCastException.
                            s = TheClass.SQLBuilder.GetDateTime4SQL((System.DateTime)Value);
                            break;
                        case TiSmartType.Date:
                            s = TheClass.SQLBuilder.GetDateTime4SQL((System.DateTime)Value);
                            break;
                        case TiSmartType.Time:
                            s = TheClass.SQLBuilder.GetDateTime4SQL((System.DateTime)Value);
                            break;
                        case TiSmartType.String:
                            // Quotes are doubled inside the builder's delimiters, e.g. O'Brien
                            // becomes 'O''Brien' with a single-quote delimiter.
                            s = aDelim + Value.ToString().Replace("'", "''") + aDelim;
                            break;
                        case TiSmartType.EMail:
                            s = aDelim + Value.ToString().Replace("'", "''") + aDelim;
                            break;
                        case TiSmartType.URL:
                            s = aDelim + Value.ToString().Replace("'", "''") + aDelim;
                            break;
                        case TiSmartType.Text:
                            s = aDelim + Value.ToString().Replace("'", "''") + aDelim;
                            break;
                        default:
                            // Every other type, numbers included, is written unquoted as AsString.
                            s = this.AsString;
                            break;
                    }
                }

                return s;
            }
        }
        #endregion
        /// <summary>
        /// Checks if this attribute holds a date or time value
        /// </summary>
        /// <returns>True if the smartype is a date or time type and the value is set</returns>
        public bool HaveDateTimeValues()
        {
            // DBNull.Value counts as a value here; only a null reference returns false.
            return ((this.SmartType == TiSmartType.Date ||
                this.SmartType == TiSmartType.DateTime ||
                this.SmartType == TiSmartType.Time)
                && this.Value != null);
        }
        /// <summary>
        /// True if this attrbute is In the class primary key
        /// </summary>
        /// <remarks>It will also return True if this is a classifier attribute pointing to a class with IdKeys (multiple PK), so i will show the values</remarks>
        public bool IsInPK
        {
            get { return (TheClass.PK.Cols.IndexOf(this) > -1); }
        }
        /// <summary>
        /// True if the attribute type is a foreign key
        /// </summary>
        public bool IsInFK
        {
            get
            {
                return (AttrType == TiAttribute.FK);
            }
        }
        #region prop. obtener tipo de datos en tipos de datos nativos SQL
        /// <value>Returns the type of data in string handling to be used when executing a SQL sentence</value>
        public string DBTypeAsStr
        {
            get
            {
                string aTypeAsStr;
                switch (SmartType)
                {
                    case TiSmartType.DateTime:
                        aTypeAsStr = "datetime";
                        break;
                    case TiSmartType.Date:
                        aTypeAsStr = "datetime";
                        break;
                    case TiSmartType.Time:
                        aTypeAsStr = "datetime";
                        break;
                    case TiSmartType.TimeStamp:
                        aTypeAsStr = "datetime";
                        break;
                    case TiSmartType.String:
                        aTypeAsStr = "varchar";
                        break;
                    case TiSmartType.EMail:
                        aTypeAsStr = "varchar";
                        break;
                    case TiSmartType.URL:
                        aTypeAsStr = "varchar";
                        break;
                    case TiSmartType.Text:
                        aTypeAsStr = "varchar";
                        break;
                    case TiSmartType.Integer:
                        aTypeAsStr = "int";
                        break;
                    case TiSmartType.Boolean:
                        aTypeAsStr = "int";
                        break;
                    case TiSmartType.Float:
                        aTypeAsStr = "float";
                        break;
                    case TiSmartType.Percentage:
                        aTypeAsStr = "float";
                        break;
                    case TiSmartType.Currency:
                        aTypeAsStr = "money";
                        break;
                    case TiSmartType.Tag:
                        aTypeAsStr = "int";
                        break;
                    case TiSmartType.Relational:
                        aTypeAsStr = "varchar";
                        break;
                    case TiSmartType.PointedBLOB:
                        aTypeAsStr = "varchar";
                        break;
                    case TiSmartType.CurrUser:
                        aTypeAsStr = "int";
                        break;
                    case TiSmartType.CurrWorkSpace:
                        aTypeAsStr = "int";
                        break;
                    case TiSmartType.Autoinc:
                        aTypeAsStr = "int";
                        break;
                    default:
                        // TextWithFormat, RowNo and any other unlisted type throw here.
                        throw new Exception("SmartType not included in DBTypeAsStr: " + SmartType.ToString());
                }
                return aTypeAsStr;
            }
        }
        #endregion

        #region GetValue4SQLWHERE
        /// <summary>
        /// Returns the value of the attribute as string in a format mapped to the data source type
        /// </summary>
        /// <returns>The value ready to be used in a WHERE clause</returns>
        public string GetValue4SQLWHERE()
        {
            // IsSetToNULL wins over any Value and yields the bare NULL keyword.
            if (IsSetToNULL)
                return "NULL";

            string s;
            switch (SmartType)
            {
                case TiSmartType.DateTime:
                    // Empty dates reach the builder as DateTime.MinValue through AsDateTime.
                    s = TheClass.SQLBuilder.GetDateTime4SQL(AsDateTime);
                    break;
                case TiSmartType.Date:
                    s = TheClass.SQLBuilder.GetDateTime4SQL(AsDateTime);
                    break;
                case TiSmartType.Time:
                    s = TheClass.SQLBuilder.GetDateTime4SQL(AsDateTime);
                    break;
                default:
                    s = GetValue4SQLWHERE(AsString);
                    break;
            }

            return s;
        }
        /// <summary>
        /// Returns the value of the aValue parameter as string in a format mapped to the data source type
        /// </summary>
        /// <returns>The value ready to be used in a WHERE clause</returns>
        public string GetValue4SQLWHERE(string aValue)
        {
            string s = aValue;
            switch (SmartType)
            {
                case TiSmartType.DateTime:
                    try
                    {
                        // Unparseable date text becomes an empty string literal rather than an
                        // error.
                        DateTime aF = DateTime.Parse(aValue);
                        s = TheClass.SQLBuilder.GetDateTime4SQL(aF);
                    }//Test si es fecha
                    catch
                    {
                        s = "''";
                    }
                    break;
                case TiSmartType.Date:
                    try
                    {
                        DateTime aF = DateTime.Parse(aValue);
                        s = TheClass.SQLBuilder.GetDateTime4SQL(aF);
                    }//Test si es fecha
                    catch
                    {
                        s = "''";
                    }
                    break;
                case TiSmartType.Time:
                    try
                    {
                        DateTime aF = DateTime.Parse(aValue);
                        s = TheClass.SQLBuilder.GetDateTime4SQL(aF);
                    }//Test si es fecha
                    catch
                    {
                        s = "''";
                    }
                    break;
                case TiSmartType.String:
                    // Quotes that are already doubled are collapsed first, so escaping is
                    // idempotent: both O'Brien and O''Brien give 'O''Brien'. GetWHERECondition
                    // escapes before calling here and relies on this.
                    s = "'" + aValue.Replace("''", "'").Replace("'", "''") + "'";
                    break;
                case TiSmartType.PointedBLOB:
                    // PointedBLOB, EMail, URL, Text and TextWithFormat double quotes without
                    // collapsing first, so pre-escaped input is doubled again.
                    s = "'" + aValue.Replace("'", "''") + "'";
                    break;
                case TiSmartType.Relational:
                    s = "'" + aValue.Replace("''", "'").Replace("'", "''") + "'";
                    break;
                case TiSmartType.Integer:
                case TiSmartType.Autoinc:
                case TiSmartType.Float:
                case TiSmartType.Currency:
                    // Numbers pass through unquoted. Text reaching a numeric attribute is quoted
                    // like a string instead.
                    if (!xpString.IsNumber(aValue))
                        goto case TiSmartType.String;
                    break;
                case TiSmartType.EMail:
                    s = "'" + aValue.Replace("'", "''") + "'";
                    break;
                case TiSmartType.URL:
                    s = "'" + aValue.Replace("'", "''") + "'";
                    break;
                case TiSmartType.Text:
                    s = "'" + aValue.Replace("'", "''") + "'";
                    break;
                case TiSmartType.TextWithFormat:
                    s = "'" + aValue.Replace("'", "''") + "'";
                    break;
            }

            // Types not listed, such as Boolean, Percentage and Tag, return the input untouched.
            return s;
        }
        #endregion
        #region GetValue4CLR
        /// <summary>
        /// This method is called at the sal text execution time over the sqlcommand.
        /// </summary>
        /// <returns>Returns the value of the attribute as as an object</returns>
        public object GetValue4Insert()
        {
            string aAsString = this.AsString;
            // Branch order matters: the NULL flag comes first, then the generated user and
            // workspace values, before anything looks at Value.
            if (IsSetToNULL)
                return DBNull.Value;

            if (SmartType == TiSmartType.CurrUser)
            {
                // -9999 is written when no user ID is available.
                if (TheClass.TheUser != null && TheClass.TheUser.IdUser != "")
                    return TheClass.TheUser.IdUser;
                else
                    return -9999;
            }
            else if (SAType == TiSystemAttribute.WorkSpace)
            {
                // The workspace column takes the user's IdRol, or -9999 without one.
                if (TheClass.TheUser != null && TheClass.TheUser.IdRol != "")
                    return TheClass.TheUser.IdRol;
                else
                    return -9999;
            }
            else if (SmartType == TiSmartType.Date || SmartType == TiSmartType.DateTime ||
                SmartType == TiSmartType.Time)
            {
                if (aAsString == "")
                {
                    return DBNull.Value;
                }
                else
                {
                    if (Value is DateTime)
                    {
                        return Value;
                    }
                    else
                    {
                        // A non-DateTime value is split on - / space : and . and must give at
                        // least six numbers in year, month, day, hour, minute, second order. Fewer
                        // parts throw IndexOutOfRangeException.
                        string[] d = Value.ToString().Split(new char[] { '-', '/', ' ', ':', '.' });
                        return new DateTime(Convert.ToInt32(d[0]), Convert.ToInt32(d[1]), Convert.ToInt32(d[2]),
                            Convert.ToInt32(d[3]), Convert.ToInt32(d[4]), Convert.ToInt32(d[5]));
                    }
                }
            }
            else if (SmartType == TiSmartType.PointedBLOB)
            {
                // A PointedBLOB value containing "<br><br>" is written as an empty string.
                if (aAsString.IndexOf("<br><br>") > -1)
                    return "";
                else
                    return Value;
            }
            else if (IsClassifier)
            {
                //I don't use IsClassifierNOTMAIN because it is executed
                //in the main classifier
                return ClassifierID;
            }
            else if (SmartType == TiSmartType.Tag)
            {
                // Draft inserts get the draft marker tag instead of Value, except while testing.
                if (!Foundation.xpApp.IsTesting && TheClass.DraftMode && TheClass.CurrentOperation == TiOperation.Inserting)
                    return TxpClass.cTagToMarkDraftRecords;

                // An empty tag is also written back into Value as DBNull.Value.
                if (aAsString == "")
                    Value = DBNull.Value;
                return Value;
            }
            else if (SmartType != TiSmartType.String && xpString.ToString(Value) == "")
            {
                // An empty non-String value becomes DBNull, while an empty String stays "". This
                // runs before the Boolean branch, so an empty boolean is written as NULL.
                return DBNull.Value;
            }
            else if (SmartType == TiSmartType.Boolean)
            {
                // The match is case-sensitive. Anything other than "off", "false" or "0", such as
                // "on" or "False", yields "1".
                if (aAsString == "off" || aAsString == "false" || aAsString == "0")
                    return "0";
                else
                    return "1";
            }
            else
            {
                return Value;
            }
        }
        #endregion

        #region GetAliasNameForSELECT
        /// <summary>
        /// This method is used at HyperTextCommand.CompileSelectSQLBuilderUsingString(). 
        /// No real columns are taken into account
        /// </summary>
        /// <returns>The final name of the attribute to be included in an SQL SELECT command</returns>
        public string GetAliasNameForSELECT()
        {
            if (IsManualAdded)
                return "";


            if (SmartType == TiSmartType.Relational)
            {
                // A relation to the attribute's own class gets the "_R" suffix so the joined copy
                // of the table has an alias distinct from the owner.
                // RelationalTableDefinitionForSQLBuilder uses the same suffix, and the two must
                // stay in step.
                if (TheClass.GetType() == this.RelationalClassType)
                    return NameForCode + "_R";
                else
                    return NameForCode;
            }
            else
            {
                return "";
            }

        }
        #endregion

        #region getRealNameForSELECT()
        /// <summary>
        /// For use in the constructor section of an SQL SELECT command
        /// </summary>
        public string RealNameForSELECT
        {
            get
            {
                if (IsManualAdded)
                    return RealName;

                if (SmartType == TiSmartType.Relational)
                {
                    return RelationalInstance.GetNominalFieldNamesForSELECT();
                }
                else
                    return "";
            }
        }
        /// <summary>
        /// For use in the constructor section of an SQL ORDERBY command
        /// </summary>
        public string RealNameForORDERBY
        {
            get
            {
                if (IsManualAdded)
                    return RealName;

                if (SmartType != TiSmartType.Relational)
                {
                    // default to real name
                    return TheClass.NameForCode + "." + FieldName;
                }
                else
		        {
		            // Relational columns sort by the concatenation of the related class's nominal
		            // fields.
		            return TheClass.SQLBuilder.GetFieldsConcatenated(RelationalInstance.NameForCode, RelationalInstance.GetNominalFieldNamesForSELECT());
		        }
            }
        }
        #endregion

        /// <summary>
        /// This method is used at HyperTextCommand.CompileSelectSQLBuilderUsingString()
        /// </summary>
        /// <returns>Returns the name of the attribute as it should be retrieved from a 
        /// DataReader/Recordest Item[] property</returns>
        public string GetFieldNameForSELECT()
        {
            if (IsManualAdded)
                return FieldName;

            if (SmartType == TiSmartType.Relational)
            {
                //add it to the classifier side
                return RelationalInstance.NameForCode;
            }
            else
            {
                return TheClass.NameForCode + "." + FieldName;
            }
        }

        #region GetDataFromRelational
        /// <summary>
        /// Returns the requested field values for the instance of the 
        /// class that uses this attribute as a foreign key.
        /// </summary>
        /// <param name="aFieldNames">The FK names to be retrieved</param>
        /// <returns>Singular values or an object[] in an order according to the requested field names</returns>
        public object GetDataFromRelational(string aFieldNames)
        {
            string aPKValues = "";
            foreach (TxpAttribute aAttr in RelationalFK)
            {

                // FK values are taken in SQL literal form and joined by ";". For example, 12 and
                // 'AR' give "12;'AR'" once the trailing semicolon is removed.
                aPKValues += aAttr.ValueForSQLSentence + ";";
            }
            if (aPKValues != "")
                aPKValues = aPKValues.Remove(aPKValues.Length - 1, 1);
            // With no FK attributes there is no key to look up, so null is returned.
            if (aPKValues == "")
                return null;
            else
                return GetDataFromRelational(aPKValues, aFieldNames);
        }

        /// <summary>
        /// Returns the requested field values for the relational instance identified by the given PK values
        /// </summary>
        /// <param name="aPKValues">A string of PK values separated by semicolons.
        /// These are the ones that point to the instance RelationalInstance</param>
        /// <param name="aFieldNames">The FK names to be retrieved from DB</param>
        /// <returns>Singular values or an object[] in an order according to the requested field names</returns>
        public object GetDataFromRelational(string aPKValues, string aFieldNames)
        {
            if (!this.IsRelational)
                return null;

            // The shared relational instance's PK is overwritten before reading.
            RelationalInstance.PK.SetValue(aPKValues);
            return RelationalInstance.GetData(aFieldNames);
        }
        #endregion

        #region disk data methods
        public void CalcBLOBTempFileName(string aExtension)
        {
            Guid aGuid = Guid.NewGuid();
            // The "temp." prefix is what MustSaveBLOBValue, IsNull and ValueHasChanged use to
            // recognise a fresh upload, and the GUID keeps concurrent uploads apart. aExtension is
            // appended verbatim, so it must carry its dot, as in ".jpg".
            this.Value = "temp." + TheClass.ClassID + "." + this.ModelID + "." +
                aGuid.ToString() + aExtension;
        }
        private string CalcBLOBFileName()
        {
            // This gives class ID, model ID and PK values joined by commas, e.g. "12.Photo.7", or
            // "12.Photo.7,3" for a two-column PK. The caller appends the extension.
            return TheClass.ClassID + "." + this.ModelID + "." +
                TheClass.PK.GetPKValueSepBy(",");
        }

        /// <value>Definition of this attribute in the format expected by the SQLBuilder</value>
        public string DefinitionForSQLBuilder
        {
            get { return this.GetDefinitionForSQLBuilder(); }
        }
        /// <summary>
        /// This method is called at transaction deepfetch of objects as when fetch class-related objects
        /// </summary>
        /// <returns>Definition for using in the HyperTest.DefinitionForSQLBuilder() method</returns>
        public string GetDefinitionForSQLBuilder()
        {
            //this happens because RelationalJoinCondition is null when this class is used
            //in the context of a a MasterDetail or similars.
            if (this.SmartType == TiSmartType.Relational && RelationalInstance == null)
                return "";

            string aRealNameForSELECT = this.RealNameForSELECT;
            if ((this.SmartType == TiSmartType.Relational &&
                aRealNameForSELECT.Length > 0) || (this.SmartType != TiSmartType.Relational))
            {
                // The format is "alias#real name#field name". A plain column Name of class Client
                // gives "##Client.Name". A relational one is emitted only when its nominal field
                // list is not empty.
                return this.GetAliasNameForSELECT() + "#" + aRealNameForSELECT + "#" + this.GetFieldNameForSELECT();
            }
            else
            {
                return string.Empty;
            }
        }
        /// <value>Returns a string with the physical path of the files</value>
        public string GetBLOBPath()
        {
            return BLOBPath;
        }
        /// <value>Returns a string with the URL of the files</value>
        public string GetBLOBURL()
        {
            return BLOBURL;
        }
        /// <summary>
        /// Sends an email through the relational instance pointed by this attribute, using its EMail attribute.
        /// Does nothing when the attribute is not relational.
        /// </summary>
        /// <param name="aSubject">Subject of the email</param>
        /// <param name="aMsg">Body of the email</param>
        public void SendEMail(string aSubject, string aMsg)
        {
            if (!IsRelational)
                return;

            string aPKValues = "";
            foreach (TxpAttribute aAttr in RelationalFK)
            {
                aPKValues += aAttr.ValueForSQLSentence + ";";
            }
            if (aPKValues != "")
                aPKValues = aPKValues.Remove(aPKValues.Length - 1, 1);
            RelationalInstance.PK.SetValue(aPKValues);

            // Only the first EMail-typed attribute of the related class is loaded before sending.
            foreach (TxpAttribute aAttrEMail in RelationalInstance.Attrs)
            {
                if (aAttrEMail.SmartType == TiSmartType.EMail)
                {
                    aAttrEMail.Value = RelationalInstance.GetData(aAttrEMail.FieldName);
                    break;
                }
            }

            RelationalInstance.SendEMail(aSubject, aMsg);
        }
        #region MustSaveBLOBValue() (called from TxpClass.Save() and InfoOperation())
        /// <value>True if the storage type is disk-based and not database-based</value>
        public bool IsBLOB
        {
            get
            {
                return (SmartType == TiSmartType.PointedBLOB || SmartType == TiSmartType.Text ||
                    SmartType == TiSmartType.TextWithFormat);
            }
        }
        /// <value>True when SmartType is TiSmartType.Text</value>
        public bool IsText
        {
            get
            {
                return (SmartType == TiSmartType.Text || SmartType == TiSmartType.TextWithFormat);
            }
        }

        /// <summary>
        /// Checks if the text information should be saved to disk
        /// </summary>
        /// <returns>True if the file is saved to disk</returns>
        public bool MustSaveBLOBValue()
        {
            bool aSaveValue = false;
            string aValue = this.AsString;

            // This marker means the edit form left the BLOB untouched. Nothing is saved and the
            // current value stays as it is.
            if (aValue == "-$$%NOCHANGE%$$$-")
                return false;


            string aPathForSaving = GetBLOBPath();

            //1. REMOVING THE BLOB (User chose delete option present in some cases):
            if (aValue.StartsWith("&&%$$remove%$$:"))
            {
                // The file name is the text after the first colon of the removal marker, up to any
                // further colon.
                string[] aS = aValue.Split(new char[] { ':' });
                string aCompleteFileName = aPathForSaving + aS[1];
                // The file is deleted only when its name resolves inside the BLOB directory and
                // exists. The column is cleared either way.
                if (IsInBLOBDir(aPathForSaving, aS[1]) && System.IO.File.Exists(aCompleteFileName))
                {
                    // File operations run under the impersonated full-permission login. Undo sits
                    // in finally so an IO exception cannot leave the thread impersonating.
                    TheClass.TheUser.FullPermissionLogin.ImpersonateNow();
                    try
                    {
                        System.IO.File.Delete(aCompleteFileName);
                    }
                    finally
                    {
                        TheClass.TheUser.FullPermissionLogin.Undo();
                    }
                }
                // Clearing the value and flagging it NULL makes the following INSERT or UPDATE
                // write NULL into the column.
                this.Value = "";
                SetToNULL();
                aSaveValue = true;
            }
            //2. TEMP FILE SAVING/REPLACING/ALLREADY NEW TEMP
            else if (aValue.StartsWith("temp."))
            {
                // The source name is taken before Value is overwritten with the permanent name.
                string aFromFileName = aPathForSaving + this.Value;
                // A temp upload is promoted only when it resolves inside the BLOB directory and
                // exists. Its permanent name is class ID, model ID and PK plus the upload's
                // extension. For example, ClassID 12, ModelID "Photo", PK 7 and a ".jpg" temp file
                // give "12.Photo.7.jpg".
                if (IsInBLOBDir(aPathForSaving, aValue) && System.IO.File.Exists(aFromFileName))
                {
                    //2.1 Change the temp extension for the real one
                    this.Value = CalcBLOBFileName() +
                        System.IO.Path.GetExtension(this.Value.ToString());
                    aSaveValue = true;

                    TheClass.TheUser.FullPermissionLogin.ImpersonateNow();
                    try
                    {
                        //2.2 Overwriting previous file
                        //Erasing the file with the same name if it already exist, prior to
                        //change the name, this will let me change the file name to the same as
                        //the allready created.
                        if (OldAsString.StartsWith("temp.") == false && System.IO.File.Exists(aPathForSaving + OldAsString))
                        {
                            // The previous permanent file is removed first. A previous temp name
                            // is left alone.
                            System.IO.File.Delete(aPathForSaving + OldAsString);
                        }
                        // File.Move throws when the destination exists, so a file already holding
                        // the permanent name, as with a re-upload for the same record, is deleted
                        // before the move.
                        if (System.IO.File.Exists(aPathForSaving + this.Value.ToString()))
                        {
                            System.IO.File.Delete(aPathForSaving + this.Value.ToString());
                        }
                        string aToFileName = aPathForSaving + this.Value.ToString();
                        // After the move, when a replication folder is configured, the moved
                        // file's path is written to a .config file in that folder named by the
                        // current tick count.
                        System.IO.File.Move(aFromFileName, aToFileName);

                        //Write tiny file in a ready to go folder, the file name
                        //has to be a long-integer representing the MTime of the file
                        if (Foundation.xpApp.PathReplicationService.Length > 0)
                            Foundation.xpString.WriteStringToANSIFile(aToFileName, Foundation.xpApp.PathReplicationService +
                                @"\" + System.DateTime.Now.Ticks.ToString() + ".config");
                    }
                    finally
                    {
                        TheClass.TheUser.FullPermissionLogin.Undo();
                    }
                }
                else
                {
                    // A temp value whose file is missing or outside the directory cannot be
                    // promoted, so the column is written as NULL.
                    SetToNULL();
                    aSaveValue = true;
                }
            }
            //3. OVERWRITE A PREVIOUS SAVED FILE
            else if (System.IO.File.Exists(aPathForSaving + this.Value) && OldValue != this.Value
                && xpString.ToString(OldValue) != TheClass.TheUser.GetResString("ClickToEdit"))
            {
                // A different file name that already exists on disk is kept as it is. The
                // "ClickToEdit" resource text is a placeholder, not a file name, so it is not
                // treated as a change.
                aSaveValue = true;
            }
            //Called from upload control
            else if (aValue.StartsWith("&&%$$newval%$$:"))
            {
                // The upload control prefixes a ready file name with this marker; only the marker
                // is stripped.
                Value = aValue.Replace("&&%$$newval%$$:", "");
                aSaveValue = true;
            }
            else if (SmartType == TiSmartType.Text)
            {
                // Text values are always reported as needing a save.
                aSaveValue = true;
            }

            return aSaveValue;
        }

        /// <summary>
        /// Erases the temporal file that was uploaded to the server but was not saved to disk
        /// </summary>
        public void DeleteTemporalBLOBFile()
        {
            string aPathForSaving = GetBLOBPath();
            if (IsInBLOBDir(aPathForSaving, this.AsString) && System.IO.File.Exists(aPathForSaving + this.Value))
            {
                TheClass.TheUser.FullPermissionLogin.ImpersonateNow();
                try
                {
                    System.IO.File.Delete(aPathForSaving + this.Value);
                }
                finally
                {
                    TheClass.TheUser.FullPermissionLogin.Undo();
                }
            }
        }

        private bool IsInBLOBDir(string aBaseDir, string aFileName)
        {
            try
            {
                // Appending "x" and taking its directory normalises the base the same way
                // GetFullPath normalises the file, whether or not the base has a trailing
                // separator. For example, "C:\blobs" and "C:\blobs\" both give "C:\blobs\".
                string aBase = Path.GetDirectoryName(Path.GetFullPath(aBaseDir + "x"));
                if (!aBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    aBase = aBase + Path.DirectorySeparatorChar;
                string aFull = Path.GetFullPath(aBaseDir + aFileName);
                // The resolved file must lie strictly below the base. A name like "..\other.txt"
                // resolves outside it, and an empty name resolves to the base itself, so both
                // return false. The comparison ignores case. Any path that GetFullPath rejects
                // lands in the catch and also returns false.
                return aFull.Length > aBase.Length && aFull.ToLower().StartsWith(aBase.ToLower());
            }
            catch
            {
                return false;
            }
        }
        #endregion
        /// <summary>
        /// Getter: returns a string with +, - or <blank> 
        /// Setter: sets the OrderBy clause for the supplied attribute name:
        /// aField can be a FieldName or empty. By default, the OrderBy clause includes 
        /// only this class and dependences (a recursive call to the same method of the
        /// TxpAttribute class that has this attribute as a classifier attribute. There all 
        /// OrderBy clause additions are made sorted by ColSort)
        /// </summary>
        /// <remarks>When sorting some classes please specify all the order by clauses
        /// with a semicolon separator using this method.</remarks>
        public string InitialSort
        {
            get { return _InitialSort; }
            set
            {
                _InitialSort = value;
                // The sort is also pushed to the owner's order-by, so TheClass must be set.
                TheClass.SetOrderByAttr(FieldName, value);
            }
        }
        #endregion
        #region SetValueToATestValue()
        /// <summary>
        /// Creates a random value for this attribute based on its SmartType property
        /// </summary>
        public void SetValueToATestValue()
        {
            try
            {
                // The seed is the current millisecond, so calls within the same millisecond
                // produce the same values.
                Random aRandom = new Random(DateTime.Now.Millisecond);
                switch (SmartType)
                {
                    case TiSmartType.DateTime:
                        this.AsDateTime = DateTime.Now.AddDays(aRandom.Next(1, 100));
                        break;
                    case TiSmartType.Date:
                        this.AsDateTime = DateTime.Now.AddDays(aRandom.Next(1, 100));
                        break;
                    case TiSmartType.Time:
                        this.AsDateTime = DateTime.Now.AddDays(aRandom.Next(1, 100));
                        break;
                    case TiSmartType.EMail:
                        this.AsString = String.Format("t{0}@test.com", aRandom.Next().ToString("0000000"));
                        break;
                    case TiSmartType.URL:
                        this.AsString = String.Format("http://www.t{0}.com", aRandom.Next().ToString("0000000"));
                        break;
                    case TiSmartType.String:
                        this.AsString = xpString.GetRandomString(this.Size);
                        break;
                    case TiSmartType.Text:
                        this.AsString = xpString.GetRandomLines(10, 250);
                        break;
                    case TiSmartType.Boolean:
                        if (aRandom.Next() % 2 == 0)
                        {
                            this.AsBoolean = true;
                        }
                        else
                        {
                            this.AsBoolean = false;
                        }
                        break;
                    case TiSmartType.Integer:
                        this.AsInt = aRandom.Next();
                        break;
                    case TiSmartType.Float:
                        this.AsFloat = (double)aRandom.Next(1, 10000000) + aRandom.NextDouble();
                        break;
                    case TiSmartType.Currency:
                        this.AsFloat = (double)aRandom.Next(1, 10000000) + aRandom.NextDouble();
                        break;
                    case TiSmartType.PointedBLOB:
                        this.AsString = this.AsString = xpString.GetRandomString(150);
                        break;
                    case TiSmartType.CurrUser:
                        this.AsString = TheClass.TheUser.IdUser;
                        break;
                    case TiSmartType.CurrWorkSpace:
                        this.AsString = TheClass.TheUser.IdRol;
                        break;
                    case TiSmartType.TimeStamp:
                        this.AsDateTime = DateTime.Now;
                        break;
                    case TiSmartType.RowNo:
                        this.AsInt = 0;
                        break;
                    case TiSmartType.Autoinc:
                        //Don't do nothing
                        break;
                    case TiSmartType.Relational:
                        //Don't do nothing
                        break;
                    case TiSmartType.Tag:
                        //Don't do nothing
                        break;
                    default:
                        // Unlisted types throw here and land in the catch. Failures are logged and
                        // never raised to the caller.
                        throw new Exception("SmartType not included in DBTypeAsStr: " + SmartType.ToString());
                }
            }
            catch (Exception aEx)
            {
                string aMsg = "Error in " + this.NameForCode +
                    ".SetValueToATestValue():" + aEx.Message;
                TheClass.TheUser.AppLogger.LogError(aMsg);
            }
        }

        #endregion
        #region GetWHERECondition()
        /// <summary>
        /// Appends the condition to the WHERE clause when using TxpClause for get, delete or count command
        /// </summary>
        /// <param name="aOper">Operator used in the right-hand side condition. For example: "=" or "Equals"</param>
        /// <param name="aValue">The value to ask</param>
        /// <returns>Returns a left-right-hand string with column names and values</returns>
        public string GetWHERECondition(string aOper, string aValue)
        {
            //Step 1: Cleanup, formats, etc. ---------------------
            aValue = aValue.Trim().Replace("''", "'").Replace("'", "''");
            string aRes = "";
            string aOperResolved = TheClass.TranslateOper(aOper);
            //by default this would be the finl operator, except when it is a multiple PK relational
            //When doing relational filtering by texts valued classifiers (r_r) should start FilterOperEquals (Like)

            //If i should filter it as a string as an integer (as a FK by a TiSmartType String (ex. "South Africa")),
            //i should issue = operator
            if (aOperResolved == "like" && this.SmartType != TiSmartType.String && SmartType != TiSmartType.EMail &&
                SmartType != TiSmartType.URL && SmartType != TiSmartType.Relational)
            {
                // "like" applies only to text columns. Other types compare with "=" and lose the *
                // and % wildcards, e.g. "12*" becomes "12".
                aOperResolved = "=";
                //quitar los comodines de SQL
                aValue = aValue.Replace("%", "");
                aValue = aValue.Replace("*", "");
            }

            string aLHSide = "";
            string aRHSide = "";
            // A "!" inside the translated operator means negation. It is removed here and re-added
            // as a NOT prefix in Step 3.
            bool aDoBrk = (aOperResolved.IndexOf("!") > -1);
            //Voy a retirar el operador complementario !
            if (aDoBrk)
                aOperResolved = aOperResolved.Replace("!", "");
            //asi tengo SQL
            aValue = aValue.Trim().Replace("%", "%%");
            // Literal % signs are doubled first, then * becomes the SQL wildcard %, e.g. "ab*"
            // becomes "ab%". When aOper is the localised FilterOperLIKE text, the value is then
            // wrapped as "%text%" with its other % removed, e.g. "john" becomes "%john%".
            aValue = aValue.Trim().Replace("*", "%");


            //Se acocha el %%valor%% cuando uso el = equals en la UI, ya que en los operadores condensados de la UI
            //el equals es implicito
            if (aOper == TheClass.TheUser.GetResString("FilterOperLIKE"))
            {
                //%user%
                aValue = "%" + aValue.Trim().Replace("%", "") + "%";
            }

            //Step 2: Either complex criteria, compare to DB values or just a value  ---------------------
            if (aValue.IndexOf("//$$NV~~") > -1)
            {
                //Step 1.1: Manage "no value condition" exceptions
                aRes = TheClass.SQLBuilder.GetNoValueCondition(this, aOper) + "\n";
                // This result is returned without the outer parentheses added in Step 3.
                return aRes;
            }

            if (!this.IsRelational)
            {
                //normal columns
                aLHSide = FieldNameForCondition;
                // Text containing the "//$$~~" range separator is left raw here and split into two
                // formatted values in Step 3.
                if (aValue.IndexOf("//$$~~") == -1)
                {
                    aRHSide = GetValue4SQLWHERE(aValue);
                }
                else
                {
                    aRHSide = aValue;
                }
            }
            else
            {
                //Step 1.2: if aValue is equal to the combo textvalue, asume value as PK without producing
                //FK string style resolution
                if ((aOperResolved == "=" || aOperResolved == "<>") && aValue == this.AsString.Trim())
                {
                    // When the filter equals the attribute's current text, the FK columns are
                    // compared directly instead of searching the related class's nominal fields.
                    foreach (TxpAttribute aAttr in this.RelationalFK)
                    {
                        aRes += TheClass.NameForCode + "." + aAttr.FieldName + aOperResolved +
                                aAttr.GetValue4SQLWHERE(aAttr.AsString);
                    }
                }
                else
                {
                    //Step 1.3: It is a relational, so i'm going to include the WHERE condition
                    string aNoms = this.RelationalInstance.GetNominalFieldNamesAs1ForSQLBuilder();
                    // Nominal names arrive as "table#fields" and the fields part becomes the
                    // left-hand expression. An empty fields part leaves the left-hand side empty.
                    string[] aTableIdName = aNoms.Split(new char[] { '#' });
                    if (aTableIdName[1] != "")
                    {
                        if (aTableIdName[1].IndexOf(";") != 0)
                            aTableIdName[1] = TheClass.SQLBuilder.GetFieldsConcatenated(aTableIdName[0], aTableIdName[1]);
                        else
                            aTableIdName[1] = aTableIdName[0] + "." + aTableIdName[1];

                        aLHSide = aTableIdName[1];
                        if (aValue.IndexOf("//$$~~") == -1)
                        {
                            aRHSide = GetValue4SQLWHERE(aValue);
                        }
                        else
                        {
                            aRHSide = aValue;
                        }
                    }
                }
            }

            //Step 3: Compose and return  ---------------------
            if (aRes == "")
            {
                if (aOperResolved == "between")
                {
                    //2004-5-8//$$~~2004-5-29
                    string[] aBVal = xpString.Split(aRHSide, "//$$~~");
                    // With "between", "d1//$$~~d2" gives "<d1> AND <d2>", each formatted for the
                    // column type.
                    aRHSide = GetValue4SQLWHERE(aBVal[0]) + " AND " + GetValue4SQLWHERE(aBVal[1]);
                }

                string aNOT = "";
                if (aDoBrk)
                    aNOT = "NOT ";

                //If its a datetime we'll remove de HH:mm:ss
                string aLHSideFunc;
                if (this.IsDate)
                {
                    // Date attributes compare only the date part of the column, so stored times do
                    // not make equality miss.
                    aLHSideFunc = TheClass.SQLBuilder.GetFunctionForJustDate(aLHSide);
                }
                else
                {
                    aLHSideFunc = aLHSide;
                }

                aRes = aNOT + aLHSideFunc + " " + aOperResolved + " " + aRHSide;
            }

            // The condition is always wrapped in parentheses with a trailing newline, e.g. "(NOT
            // Client.Name like '%jo%') \n".
            return "(" + aRes + ") \n";
        }
        #endregion

        /// <value>Name after source and table qualification</value>
        public string FieldNameForCondition
        {
            get
            {
                // Manual columns have no table of their own, so RealName is used verbatim.
                if (IsManualAdded)
                    return RealName;

                return TheClass.NameForCode + "." + FieldName;
            }
        }

        /// <value>Indicates if the attribute is sortable in the current user context</value>
        public bool CanSort
        {
            get
            {
                //BLOBS cannot be sorted
                return (SmartType != TiSmartType.PointedBLOB && SmartType != TiSmartType.Text &&
                    SmartType != TiSmartType.TextWithFormat);
            }
        }

        /// <value>Indicates if the attribute can be put ona master filter</value>
        public bool CanBeOnMasterFilter
        {
            get
            {
                //BLOBS cannot be filtered
                return (SmartType != TiSmartType.PointedBLOB && SmartType != TiSmartType.Text &&
                    SmartType != TiSmartType.TextWithFormat);
            }
        }

        /// <summary>
        /// Reads the value of this attribute from DB. Very common with Text attribute smart type.
        /// </summary>
        public void GetValueFromDB()
        {
            //Two ways of handle BLOBS:
            //When handling BLOBS as plain files, I will nominate BLOB_URL
            //as the real name of the attribute.
            //In this case, the database is a record of the file.
            //When handling BLOBS as native or database text type
            //I will nominate BLOB_NATIVE as the real name, and the database
            //holds here the complete read/writeable value of the TEXT
            //It is pretty obvious to not support blobs as promarykeys

            this.Value = this.TheClass.GetText(this);
        }

        /// <value>Returns true when value is a datetime like</value>
        public bool IsDate
        {
            get {
                return (SmartType == TiSmartType.Date || SmartType == TiSmartType.DateTime);
            }
        }
        /// <value>Returns true when value is a numeric like</value>
        public bool IsNumeric
        {
            get { return (SmartType == TiSmartType.Integer || SmartType == TiSmartType.Percentage ||
                SmartType == TiSmartType.Float || SmartType == TiSmartType.Autoinc ||
                SmartType == TiSmartType.Currency); }
        }

        /// <value>Returns a string smartype code ready to be used in client script widgets</value>
        public string JavaScriptSmartType
        {
            get
            {
                switch (SmartType)
                {
                    case TiSmartType.Integer:
                        // These codes are read by client widgets. Server-filled types share "-2"
                        // and unlisted types get "".
                        return "0";
                    case TiSmartType.Autoinc:
                        return "11";
                    case TiSmartType.Float:
                        return "1";
                    case TiSmartType.Currency:
                        return "5";
                    case TiSmartType.String:
                        return "2";
                    case TiSmartType.DateTime:
                        return "3";
                    case TiSmartType.Date:
                        return "3";
                    case TiSmartType.Time:
                        return "4";
                    case TiSmartType.Boolean:
                        return "6";
                    case TiSmartType.Relational:
                        return "-1";
                    case TiSmartType.PointedBLOB:
                        return "9";
                    case TiSmartType.EMail:
                        return "7";
                    case TiSmartType.URL:
                        return "8";
                    case TiSmartType.Text:
                        return "10";
                    case TiSmartType.TextWithFormat:
                        return "12";
                    case TiSmartType.Percentage:
                        return "13";
                    case TiSmartType.TimeStamp:
                        return "-2";
                    case TiSmartType.CurrUser:
                        return "-2";
                    case TiSmartType.CurrWorkSpace:
                        return "-2";
                    case TiSmartType.RowNo:
                        return "-2";
                    default:
                        return "";
                }
            }
        }
        /// <summary>Called by TxpClassViewer.FieldGetValue(string) and by pages that use TxpClass instances</summary>
        /// <param name="aPropName">A valid property name, as AsString, AsCurrencyStr, TheClass.NameForCode, True, False, etc</param>
        /// <param name="aDefault">Used when the reflected attribute is empty</param>
        public string FieldValue(string aPropName, string aDefault)
        {
            string aVal;

            if (aPropName == "AsString")
            {
                // Dates are formatted as dd/MMM/yyyy. "AsMoneyStr" uses the current culture's
                // currency format.
                if (IsDate)
                    aVal = AsDateTime.ToString("dd/MMM/yyyy");
                else
                    aVal = AsString;
            }
            else if (aPropName == "AsMoneyStr")
            {
                //With my currency
                aVal = (AsFloat).ToString("C");
            }
            else
                //Reflection
                aVal = xpString.ToString(this.GetType().InvokeMember(aPropName,
                    System.Reflection.BindingFlags.GetProperty,
                    null, this, null));

            // Any other name is read through reflection as a public property, and an unknown name
            // throws. An empty result falls back to aDefault.
            if (aVal == "")
                aVal = aDefault;

            return aVal;
        }
        /// <summary>
        /// Called by  DataABM.InitMapBinding
        /// </summary>
        /// <param name="aType">This is a type, usually checked as typeof(System.DateTime)</param>
        public void SetSmartTypeWith(Type aType)
        {
            // Types not listed leave SmartType unchanged.
            if (aType == typeof(System.DateTime))
                this.SmartType = TiSmartType.DateTime;
            else if (aType == typeof(int))
                this.SmartType = TiSmartType.Integer;
            else if (aType == typeof(string))
                this.SmartType = TiSmartType.String;
            else if (aType == typeof(double))
                this.SmartType = TiSmartType.Float;
        }

        /// <summary>
        /// Used for Upload controls
        /// </summary>
        /// <param name="aFileName">Only extension is checked</param>
        /// <returns>doc or graphic (TiSmartType/TxpVisualControlInput)</returns>
        public string GetBLOBKind(string aFileName)
        {
            // The extension is compared case-insensitively. Anything not in the image list,
            // including no extension, is "doc".
            string aExt = System.IO.Path.GetExtension(aFileName).ToLower();
            if (aExt == ".")
                return "none";
            if (aExt == ".gif" || aExt == ".jpg" || aExt == ".jpeg" ||
                aExt == ".png" || aExt == ".wmf" || aExt == ".ico" || aExt == ".bmp")
                return "graphic";
            else
                return "doc";
        }

        /// <summary>
        /// Returns the physical dimensions of the image passed in
        /// </summary>
        /// <param name="aMaxWidth">Max x values</param>
        /// <param name="aMaxHeight">Max y value</param>
        /// <remarks>This useful because when it is resized to max values it might be smaller or not in both dims if it keeps aspect ratio</remarks>
        public string GetIMGDimsWithSameAspectRatio(float aMaxWidth, float aMaxHeight)
        {
            return Foundation.xpGraphics.GetIMGDimsWithSameAspectRatio(this.BLOBPhysicalFileName,
                aMaxWidth, aMaxHeight);
        }

        /// <summary>
        /// Returns the physical dimensions of the image passed in
        /// </summary>
        /// <param name="aWidth">Null from outside</param>
        /// <param name="aHeight">Null from outside</param>
        public void GetBLOBDims(ref float aWidth, ref float aHeight)
        {
            GetBLOBDims(this.BLOBPhysicalFileName, ref aWidth, ref aHeight);
        }
        /// <summary>
        /// Returns the physical dimensions of the image passed in
        /// </summary>
        /// <param name="aFileName">Gets the complete path to this file</param>
        /// <param name="aWidth">Null from outside</param>
        /// <param name="aHeight">Null from outside</param>
        public void GetBLOBDims(string aFileName, ref float aWidth, ref float aHeight)
        {
            switch (GetBLOBKind(aFileName))
            {
                case "graphic":
                    // Image.FromFile keeps the file open until disposed. The finally releases it
                    // so the BLOB can later be moved or deleted.
                    System.Drawing.Image aImg = System.Drawing.Image.FromFile(aFileName);
                    try
                    {
                        SizeF aSizeF = aImg.PhysicalDimension;
                        aWidth = aSizeF.Width;
                        aHeight = aSizeF.Height;
                    }
                    finally
                    {
                        if (aImg != null)
                            aImg.Dispose();
                    }
                    break;
                default:
                    //non image BLOB
                    break;
            }
        }
        /// <summary>
        /// Returns the dimensions of a file in pixels
        /// </summary>
        /// <param name="aFileName">File name inside the BLOB directory</param>
        /// <remarks>
        /// <para>For files inside the BLOB directory in your site (see <b>app.config → path variables</b> section</para>
        /// <para>Used for images, not text</para>
        /// </remarks>
        /// <returns>Width and height separated by a comma, or an empty string</returns>
        public string GetBLOBDims(string aFileName)
        {
            float aWidth = 0;
            float aHeight = 0;
            GetBLOBDims(GetBLOBPath() + aFileName, ref aWidth, ref aHeight);

            // This returns "width,height", or an empty string when the file is not an image.
            if (aWidth > 0)
                return aWidth.ToString() + "," + aHeight.ToString();
            else
                return "";
        }

        #region RelationalTableDefinitionForSQLBuilder
        /// <value>Returns the format expected by the SQLBuilder class</value>
        public string RelationalTableDefinitionForSQLBuilder
        {
            get
            {
                string aRes;

                if (TheClass.GetType() == this.RelationalClassType)
                {
                    // For a self-relation the alias is NameForCode + "_R", matching
                    // GetAliasNameForSELECT. The result reads "table#alias#join".
                    // RelationalJoinCondition's {0} receives the owner's NameForCode, so
                    // "{0}.CountryCode = Country.Code" with owner Client gives "Client.CountryCode
                    // = Country.Code".
                    aRes = RelationalInstance.TableName + "#" + RelationalInstance.NameForCode + "_R#" + String.Format(RelationalJoinCondition, TheClass.NameForCode);
                }
                else 
                {
                    aRes = RelationalInstance.TableName + "#" + RelationalInstance.NameForCode + "#" + String.Format(RelationalJoinCondition, TheClass.NameForCode);
                }

                return aRes;
            }
        }

        #endregion

        #region Form value handling helpers
        /// <value>Needed for making the right form behavior and interface</value>
        public int MaxLengthForEdit
        {
            get
            {
                switch (SmartType)
                {
                    case TiSmartType.Integer:
                        return 15;
                    case TiSmartType.Autoinc:
                        return 15;
                    case TiSmartType.Float:
                        return 15;
                    case TiSmartType.Currency:
                        return 15;
                    case TiSmartType.String:
                        return Size;
                    case TiSmartType.DateTime:
                        return 14;
                    case TiSmartType.Date:
                        return 14;
                    case TiSmartType.Time:
                        return 14;
                    case TiSmartType.Relational:
                        return RelationalInstance.NominalSizeForEdit;
                    case TiSmartType.Boolean:
                        // For Boolean this is the label length plus 8, e.g. "Active" gives 14.
                        // Escaped quotes in NameUI count toward the length.
                        return NameUI.Length + 8;
                    case TiSmartType.PointedBLOB:
                        // PointedBLOB attributes get 0.
                        return 0;
                    case TiSmartType.EMail:
                        return Size;
                    case TiSmartType.URL:
                        return Size;
                    case TiSmartType.Text:
                        return 50;
                    case TiSmartType.TextWithFormat:
                        return 50;
                    case TiSmartType.Percentage:
                        return 6;
                    default:
                        return 15;
                }
            }
        }

        /// <value>Needed for saving time in TxpClass.AtSave()</value>
        public bool ValueHasChanged
        {
            get
            {
                switch (SmartType)
                {
                    case TiSmartType.Integer:
                        // null and 0 both read as 0, so a change between empty and zero is not
                        // reported.
                        return (this.AsInt != this.OldAsInt);
                    case TiSmartType.Autoinc:
                        return (this.AsInt != this.OldAsInt);
                    case TiSmartType.Float:
                        return (this.AsFloat != this.OldAsFloat);
                    case TiSmartType.Currency:
                        return (this.AsFloat != this.OldAsFloat);
                    case TiSmartType.Percentage:
                        return (this.AsFloat != this.OldAsFloat);
                    case TiSmartType.String:
                        // Text comparisons ignore case, so a case-only edit reports no change.
                        return (String.Compare(this.AsString, this.OldAsString, true) != 0);
                    case TiSmartType.EMail:
                        return (String.Compare(this.AsString, this.OldAsString, true) != 0);
                    case TiSmartType.URL:
                        return (String.Compare(this.AsString, this.OldAsString, true) != 0);
                    case TiSmartType.Text:
                        return (String.Compare(this.AsString, this.OldAsString, true) != 0);
                    case TiSmartType.TextWithFormat:
                        return (String.Compare(this.AsString, this.OldAsString, true) != 0);
                    case TiSmartType.DateTime:
                        return (this.AsDateTime != this.OldAsDateTime);
                    case TiSmartType.Date:
                        return (this.AsDateTime != OldAsDateTime);
                    case TiSmartType.Time:
                        return (this.AsDateTime != this.OldAsDateTime);
                    case TiSmartType.Relational:
                        return (string.Compare(AsString, OldAsString, true) != 0);
                    case TiSmartType.Boolean:
                        return (this.AsBoolean != this.OldAsBoolean);
                    case TiSmartType.PointedBLOB:
                        string aValue = this.AsString;
                        if (aValue == "-$$%NOCHANGE%$$$-")
                            return false;

                        // A PointedBLOB counts as changed only with a fresh temp upload.
                        if (aValue.StartsWith("temp."))
                            return true;
                        else
                            return false;
                    default:
                        return false;
                }
            }
        }
        #endregion

        /// <summary>
        /// Includes this attribute textual name from the GDB using an user Role
        /// </summary>
        public void SearchYourResStrings()
        {
            string aStr;
            //Looking for ResStrings, first level override
            for (int aIdx = ParentsModelIDs.Count - 1; aIdx > -1; aIdx--)
            {
                // The first pass tries keys "Attr_" + model ID + "_" + OpW.Id, newest model ID
                // first, so a derived model's text overrides its base.
                aStr = TheClass.TheUser.GetResString("Attr_" + ParentsModelIDs[aIdx] +
                    "_" + TheClass.OpW.Id);
                if (aStr.Length > 0)
                {
                    NameUI = aStr;
                    return;
                }
            }
            //Looking for ResStrings, second level override
            for (int aIdx = ParentsModelIDs.Count - 1; aIdx > -1; aIdx--)
            {
                // The second pass drops the OpW suffix. If neither pass finds text, NameUI keeps
                // its current value.
                aStr = TheClass.TheUser.GetResString("Attr_" + xpString.ToString(ParentsModelIDs[aIdx]));
                if (aStr.Length > 0)
                {
                    NameUI = aStr;
                    return;
                }
            }
        }


        /// <summary>
        /// Returns the BLOB file name followed by its existence flag, kind and dimensions, separated by semicolons
        /// </summary>
        /// <param name="aIdValue">PK value of the record that holds the BLOB</param>
        /// <param name="aTempFileName">Temporal file name, checked first</param>
        public string GetBLOBInfo(string aIdValue, string aTempFileName)
        {
            string aReturn;
            if (IsText)
            {
                GetValueFromDB();
                // Text attributes report ";0" when empty and ";1;doc;;" otherwise, without a file
                // name.
                if (this.AsString == "")
                    aReturn = ";0";
                else
                    aReturn = ";1;doc;;";
            }
            else
            {
                string aPathForSaving = GetBLOBPath();

                // A temp file present on disk takes precedence over the name stored for aIdValue.
                aReturn = xpString.ToString(aTempFileName);
                if (!File.Exists(aPathForSaving + aReturn))
                    aReturn = xpString.ToString(this.TheClass.GetData(aIdValue, this.FieldName));

                if (File.Exists(aPathForSaving + aReturn))
                {
                    // The result looks like "12.Photo.7.jpg;1;graphic;640,480". A missing file
                    // gives "name;0".
                    aReturn = aReturn + ";1;" + GetBLOBKind(aReturn) + ";" +
                        GetBLOBDims(aReturn);
                }
                else
                {
                    aReturn = aReturn + ";0";
                }
            }
            TheClass.TheUser.AppLogger.LogInfo(TheClass.NameForCode + ".GetBLOBData = " + aReturn);

            return aReturn;
        }

        /// <summary>
        /// Returns the complete filename for this particular attribute
        /// </summary>
        public string BLOBPhysicalFileName
        {
            get
            {
                string aGetTextFromDB = string.Empty;
                // Text types have no file, so the name is empty for them.
                if (!this.IsText)
                {
                    string aDir = GetBLOBPath();
                    aDir = aDir + AsString;
                    aGetTextFromDB = aDir;
                }
                return aGetTextFromDB;
            }
        }

        /// <summary>
        /// Checks if a file associated to an attribute exists in disk
        /// </summary>
        /// <returns>True if the BLOB value exists</returns>
        public bool BLOBValueExists()
        {
            bool aReturn;
            if (this.IsText)
            {
                // Both branches reload Value from the database first and replace any unsaved
                // value. Callers such as IsNull and BLOBURLForIMG see the stored value afterwards.
                GetValueFromDB();
                aReturn = (this.AsString != "");
            }
            else
            {
                GetValueFromDB();
                aReturn = System.IO.File.Exists(BLOBPhysicalFileName);
            }
            return aReturn;
        }

        /// <summary>
        /// Copies the results of the DataSession to an internal StringCollection
        /// </summary>
        /// <param name="aDataSet">A table with just distinct files</param>
        public void dwLoadDataFrom(DataSet aDataSet)
        {
            // An existing collection is reused and cleared rather than replaced.
            if (dwData != null)
                dwData.Clear();
            else
                dwData = new StringCollection();

            string aV;
            foreach (DataRow aRow in aDataSet.Tables[0].Rows)
            {
                // Only the first column of the first table is read. Values are trimmed and blanks
                // skipped.
                aV = xpString.ToString(aRow[0]).Trim();
                if (aV != "")
                    dwData.Add(aV);
            }
        }

        /// <summary>
        /// Sets the BLOB storage location
        /// </summary>
        /// <param name="aDir">From configuration files</param>
        public void SetBLOBDir(string aDir)
        {
            BLOBDir = aDir;
        }
        /// <summary>
        /// Sets the BLOB virtual URL location
        /// </summary>
        /// <param name="aBLOBURL">From configuration files</param>
        public void SetBLOBURL(string aBLOBURL)
        {
            BLOBURL = aBLOBURL;
        }

        /// <summary>
        /// Sets the default location for this attribute BLOBs. The configuration file is created with
        /// the given values when it does not exist yet; otherwise its values are used.
        /// </summary>
        /// <param name="aBLOBDir">Local directory for BLOB storage</param>
        /// <param name="aBLOBURL">Virtual URL for BLOBs</param>
        public void SetConfigBLOB(string aBLOBDir, string aBLOBURL)
        {
            if (!IsBLOB)
                return;

            // Only PointedBLOB attributes get a config file.
            if (IsText)
                return;

            string aPath = Foundation.xpApp.PathAppConfigLocal + "ConfigBLOBS\\";
            if (!Directory.Exists(aPath))
                Directory.CreateDirectory(aPath);

            // There is one file per class and attribute, named "<class>-<attribute>.config" under
            // ConfigBLOBS.
            string aFile = aPath + TheClass.NameForCode + "-" + NameForCode + ".config";
            string aDefaultConfigData = "";

            if (!File.Exists(aFile))
            {
                // The first run writes the given values and returns without applying them. From
                // then on the file's Path and URL win over the arguments.
                aDefaultConfigData = ";" + TheClass.NameForCode + "-" + NameForCode +
                    "\r\nPath=" + aBLOBDir + "\r\nURL=" + aBLOBURL;
                xpString.WriteStringToFile(aDefaultConfigData, aFile);
                return;
            }

            aDefaultConfigData = xpString.ReadStringFromFile(aFile);
            // The file's lines are "Path=..." and "URL=...", after a first line that starts with
            // ";" and names the file.
            System.Collections.Hashtable aHash = xpString.ToHashtable(aDefaultConfigData, "\r\n");
            SetBLOBDir(xpString.ToString(aHash["Path"]));
            SetBLOBURL(xpString.ToString(aHash["URL"]));
        }

        #endregion
    }
}
