using System;
using System.Collections;
using System.Text;

namespace Brivivio.BusinessMetaObjects
{
	/// <summary>
	/// Primary key of a class
	/// </summary>
	public class TxpPK
	{
		/// <summary>
		/// Class container
		/// </summary>
		public TxpClass xClass;
		/// <summary>
		/// List of columns conforming PK
		/// </summary>
		public ArrayList Cols;
		/// <summary>
		/// Reference to the attr conform a single PK, if the PK is conform by several cols this var is null
		/// </summary>
		public TxpAttribute IdKey;
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="aXClassOwner"></param>
		public TxpPK(TxpClass aXClassOwner)
		{
			this.xClass = aXClassOwner;
			// The new PK registers itself on its owner and replaces any PK the class already had.
			xClass.PK = this;
			Cols = new ArrayList();
		}
		~TxpPK()
		{
			// This clears the owner's PK only if it still points here, so a PK created later is
			// left attached.
			if (xClass != null && xClass.PK == this)
			{
				xClass.PK = null;
			}
			xClass = null;
		}
		/// <summary>
		/// Returns e.g.: "table1.attr1 = 2 and table1.attr2 = 3"
		/// </summary>
		/// <returns></returns>
		public string GetIdentityWHEREConditionWithTableName()
		{
			return GetIdentityWHERECondition(false);
		}
		/// <summary>
		/// Returns a WHERE condition using NameForCode instead of TableName
		/// </summary>
		/// <returns></returns>
		public string GetIdentityWHEREConditionWithNameForCode()
		{
			return GetIdentityWHERECondition(true);
		}
		/// <summary>
		/// Returns a WHERE condition
		/// </summary>
		/// <param name="aUseNameForCode">If is true, this method uses the NameForCode instead of TableName</param>
		/// <returns></returns>
		private string GetIdentityWHERECondition(bool aUseNameForCode)
		{
			IEnumerator lEnum;
			TxpAttribute lAttr;
			StringBuilder lSB;
			lSB = new StringBuilder();
			//
			lEnum = Cols.GetEnumerator();
			while (lEnum.MoveNext())
			{
				lAttr = (TxpAttribute)lEnum.Current;
				if (aUseNameForCode)
				{
					lSB.AppendFormat(" ({0}.{1} = {2}) AND", xClass.NameForCode, lAttr.RealName, lAttr.GetValue4SQLWHERE());
				}
				else
				{
					lSB.AppendFormat(" ({0}.{1} = {2}) AND",  xClass.TableName, lAttr.RealName, lAttr.GetValue4SQLWHERE());
				}
			}
			// Each column appends " (...) AND", and the last four characters " AND" are cut, e.g.
			// " (T.a = 1) AND (T.b = 2)". Cols must not be empty, or Remove gets a negative index
			// and throws.
			int lDim = lSB.Length - 4;
			lSB = lSB.Remove(lDim, 4);
			return lSB.ToString();
		}
		/// <summary>
		/// Setup a Value in each Column of this PK
		/// </summary>
		/// <param name="aPKVals">Array of values</param>
		public void SetValue(params int[] aPKVals)
		{
			int i = 0;
			IEnumerator lEnum = Cols.GetEnumerator();
			while (lEnum.MoveNext())
			{
				TxpAttribute lAttr = (TxpAttribute)lEnum.Current;
				// Values are assigned in Cols order. Fewer values than columns throws
				// IndexOutOfRangeException, and extra values are ignored.
				lAttr.Value = aPKVals[i++];
			}
		}
		/// <summary>
		/// Setup a Value in each Column of this PK
		/// </summary>
		/// <param name="aPKVals">Array of values</param>
		public void SetValue(params string[] aPKVals)
		{
			int i = 0;
			IEnumerator lEnum = Cols.GetEnumerator();
			while (lEnum.MoveNext())
			{
				TxpAttribute lAttr = (TxpAttribute)lEnum.Current;
				lAttr.AsString = aPKVals[i++];
			}
		}
		/// <summary>
		/// Set Values in each Column of this PK
		/// Each value are setup to each column, in order that they are in the array
		/// </summary>
		/// <param name="aPKVals"></param>
		/// <returns></returns>
		public void SetValue(ArrayList aPKVals)
		{
			int i = 0;
			IEnumerator lEnum = Cols.GetEnumerator();
			while (lEnum.MoveNext())
			{
				TxpAttribute lAttr = (TxpAttribute)lEnum.Current;
				// aPKVals holds TxpAttribute objects, and only their Value is copied.
				lAttr.Value = ((TxpAttribute)aPKVals[i++]).Value;
			}
		}
		/// <summary>
		/// Setup values using a String
		/// </summary>
		/// <param name="aVal"></param>
		public void SetValue(string aVal)
		{
			// ';' is the same separator GetPKValueSepBy uses, so the Value property reads and
			// writes one format.
			SetValue(aVal, ';');
		}
		public void SetValue(string aVal, string aSep)
		{
			if (aSep.Length > 0)
			{
				// Only the first character of aSep is used, e.g. "||" splits on '|'.
				SetValue(aVal, aSep[0]);
			}
			else
			{
				throw new Exception("SYDANO Framework: Param aSep is empty.");
			}
		}
		/// <summary>
		/// Setup values using a String containing: pk value1(sep)pk value2(sep)pk value3 (and so one...)
		/// </summary>
		/// <param name="aVal">A string with the values to setup</param>
		/// <param name="aSep">Separator</param>
		public void SetValue(string aVal, char aSep)
		{
			string[] lArrPKVal = aVal.Split(aSep);
			int i = 0;
			IEnumerator lEnum = Cols.GetEnumerator();
			while (lEnum.MoveNext())
			{
				TxpAttribute lAttr = (TxpAttribute)lEnum.Current;
				// Missing trailing parts null the remaining columns, e.g. "7" on a two-column PK
				// gives "7" and null. Extra parts are ignored.
				if (lArrPKVal.Length > i)
				{
					lAttr.Value = lArrPKVal[i++];
				}
				else
				{
					lAttr.Value = null;
				}
			}
		}
		/// <summary>
		/// Return a string with each value of PK
		/// </summary>
		public string Value
		{
			get { return GetPKValueSepBy(); }
			set { SetValue(value); }
		}
		/// <summary>
		/// Returns if the PK if is Empty, in this way: this evalues the values of these columns
		/// </summary>
		public bool IsEmpty
		{
			// This is empty when every column renders empty, because GetPKValueSepBy collapses a
			// separators-only result to "".
			get { return (GetPKValueSepBy().Length == 0); }
		}
		/// <summary>
		/// Returns a string with each PKVal separated by ';'
		/// </summary>
		/// <returns></returns>
		public string GetPKValueSepBy()
		{
			return GetPKValueSepBy(";");
		}
		/// <summary>
		/// Returns a string with each PKVal separated by the parameter
		/// </summary>
		/// <param name="aSep"></param>
		/// <returns></returns>
		public string GetPKValueSepBy(string aSep)
		{
			int i = 0;
			string lVal = "";
			IEnumerator lEnum = Cols.GetEnumerator();
			while (lEnum.MoveNext())
			{
				TxpAttribute lAttr = (TxpAttribute)lEnum.Current;
				// A separator goes after every column except the last.
				if (i++ < Cols.Count - 1)
				{
					lVal = lVal + lAttr.Value + aSep;
				}
				else
				{
					lVal += lAttr.Value;
				}
			}
			// Only ';' is stripped here. Two empty columns give ";" which becomes "", but with
			// aSep "," the result stays ",".
			if (lVal.Replace(";", "") == "")
			{
				lVal = "";
			}
			return lVal;
		}
		/// <summary>
		/// Returns a string with each PK FieldName separated by ';'
		/// </summary>
		/// <returns></returns>
		public string GetColNamesSepBy()
		{
			return GetColNamesSepBy(";");
		}
		/// <summary>
		/// Returns a string with each PK FieldName separated by the parameter
		/// </summary>
		public string GetColNamesSepBy(string aSep)
		{
			int i = 0;
			string lVal = "";
			foreach (TxpAttribute lAttr in Cols)
			{
				if (i++ < Cols.Count - 1)
				{
					lVal = lVal + lAttr.FieldName + aSep;
				}
				else
				{
					lVal = lVal + lAttr.FieldName;
				}
			}
			return lVal;
		}
		/// <summary>
		/// Returns a string with each IU Col Name separated by ', '
		/// </summary>
		/// <returns></returns>
		public string GetColIUNamesSepBy()
		{
			return GetColIUNamesSepBy(", ");
		}
		/// <summary>
		/// Returns a string with each IU Col Name separated by the parameter
		/// </summary>
		public string GetColIUNamesSepBy(string aSep)
		{
			int i = 0;
			string lVal = "";
			string lIUName;
			foreach (TxpAttribute lAttr in Cols)
			{
				lIUName = lAttr.RelationalAttrOwner.NameUI;
				// A name already contained in the result, even as a substring, is skipped, so
				// attributes of the same owner appear once.
				if (lVal.IndexOf(lIUName) == -1)
				{
					if (i++ < Cols.Count - 1)
					{
						lVal = lVal + lIUName + aSep;
					}
					else
					{
						lVal = lVal + lIUName;
					}
				}
			}
			return lVal;
		}
		/// <summary>
		/// This returns the string of primary key value for logging
		/// </summary>
		/// <returns></returns>
		public string GetPKValueForLog()
		{
			IEnumerator lEnum = Cols.GetEnumerator();
			string lVal = "";
			while (lEnum.MoveNext())
			{
				TxpAttribute lAttr = (TxpAttribute)lEnum.Current;
				// Example: "Id=3/Line=1/ (nominal value)".
				lVal = lVal + lAttr.FieldName + "=" + lAttr.AsString + "/";
			}
			return lVal + " (" + xClass.NominalValue + ")";
		}
		/// <summary>
		/// This methos created the condition needed to access the pk of class with the actual values
		/// </summary>
		public void CreateCustomSQLConditionForPKValues()
		{
			foreach (TxpAttribute lAttr in Cols)
			{
				// Null columns add no condition, so a partly filled PK filters only on the set
				// columns.
				if (!lAttr.IsNull)
				{
					xClass.AddCustomSQLCondition(lAttr.FieldNameForCondition + " = " + lAttr.GetValue4SQLWHERE());
				}
			}
		}
	}
}
