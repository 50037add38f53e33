using System;
using System.Data;
using System.Collections;
using System.Text;
using Brivivio.DTS;

namespace Brivivio.BusinessMetaObjects
{
    #region Signatures

    /// <summary>
    /// All SmartType types
    /// </summary>
    public enum TiSmartTypeJavaScript
    {
        /// <summary>
        /// The numbers are set explicitly, so each name keeps its integer value even if entries are
        /// reordered. Changing a number changes how any stored or passed integer is read back.
        /// </summary>
        cxpst_Integer = 0,
        cxpst_Autoinc = 1,
        cxpst_Float = 2,
        cxpst_Currency = 3,
        cxpst_String = 4,
        cxpst_DateTime = 5,
        cxpst_Date = 6,
        cxpst_Time = 7,
        cxpst_Boolean = 8,
        cxpst_Relational = 9,
        cxpst_PointedBLOB = 10,
        cxpst_EMail = 11,
        cxpst_URL = 12,
        cxpst_Text = 13,
        cxpst_TextWithFormat = 14,
        cxpst_Percentage = 15
    }

    public enum TiSystemAttribute
    {
        None = 0,
        TimeStampC = 1,
        TimeStampU = 2,
        UserC = 3,
        UserU = 4,
        WorkSpace = 5,
        Tag = 6,
        RowNo = 7
    }

    /// <summary>
    /// Delegate describing method to create the class inventory
    /// </summary>
    public delegate void TxpCreateClassInventory();

    /// <summary>
    /// DelegateMethod to find out whether startup action has been done
    /// </summary>
    public delegate void TxpFindStartupActionDelegate();

    /// <summary>
    /// Delegate method to check if a user has the permissions to view the passed menu
    /// </summary>
    public delegate bool TxpCanSeeTheManuDelegate(string aMenuID);

    /// <summary>
    /// returns a string representing what it has to show !!!
    /// </summary>
    public delegate string TxpCommandDelegate();

    /// <summary>
    /// No and Yes take the implicit values 0 and 1. Reordering these members would swap the meaning
    /// of any stored value.
    /// </summary>
    public enum TiVisible
    {
        No,
        Yes
    }

    /// <summary>
    /// Both parameters are passed by ref, so a handler can replace the menu and script that the
    /// caller sees after the call returns.
    /// </summary>
    public delegate void TxpOnSessionStart(ref string aMenuToAutoExec, ref string aScriptToAutoExec);

    #endregion
}

namespace Brivivio.Internet
{
    public enum TiPostMode
    {
        URL = 0,
        FormMultipart = 1,
        XML = 2
    }
}

namespace Brivivio.Patterns.QuestionAnswer
{
    public enum TypeOfQAPattern
    {
        Exam = 0,
        Survey = 1,
        Test = 2
    }

    public enum TypeOfQuestion
    {
        None = 0,
        MultipleOption = 1,
        Open = 2,
        CheckMany = 3,
        Exercise = 4
    }
}

namespace Brivivio.UI
{
    public enum TiVisualControl
    {
        Memo = 0,
        CheckList = 1
    }

    public delegate string TxpResponseMethodDelegate(Hashtable aArgs);
}

namespace Brivivio.Foundation
{
    #region xPressO


    /// <summary>
    /// The order of the values runs from no authentication to self-registration. The numbers are
    /// explicit, so any persisted setting keeps its meaning.
    /// </summary>
    public enum TiLoginOptions
    { 
        NoAuthentication = 0,
        UserMustExistsInDirectives = 1,
        UserCanExistsInUsersTable = 2,
        UserCanRegisterOnLogin = 3
    }

    /// <summary>
    /// Whether an external string (which is not &lt;mergeID&gt; and &lt;related.row&gt; related)
    /// must be replaced by something. I.e. tabular results, need to replace the
    /// external string &lt;rowcount&gt;
    /// </summary>
    public delegate string MethodToGetAStringToReplaceAMacro(object aSender, string aMacro);

    /// <summary>
    /// The handler writes into the caller's StringBuilder instead of returning a string. aPageNum
    /// lets the header vary by page.
    /// </summary>
    public delegate void MethodToGetPageHeader(StringBuilder aSB, int aPageNum);

    public delegate void MethodToGetGridHeader(StringBuilder aSB);
    
    /// <summary>
    /// The row is handed over as a DataRow, so the handler reads the columns by name or index and
    /// writes the output into aSB.
    /// </summary>
    public delegate void MethodToGetRowData(StringBuilder aSB, DataRow aRow);
        
    public delegate void MethodToGetGridFooter(StringBuilder aSB);

    public delegate void OnDTSStart(TxpXLLoader aDTSLoader, string aFileName);
    
    public delegate void OnDTSFinish(TxpXLLoader aDTSLoader, string aFileName);

    public delegate string SearchForRegUserDelegate(TxpUser aUser);
    #endregion
}
