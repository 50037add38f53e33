/*
 * Declares the enumerations of the business meta-object layer: mostly two-valued No/Yes flags,
 * plus lists of attribute roles, smart data types, edit operations and window modes.
 */
namespace Brivivio.BusinessMetaObjects {

	using System;
	using Brivivio.Foundation;
	
	/// <summary>
	/// Definición de valores constantes
	/// </summary>
	public enum TiAttribute { PK, FK, SystemRecCreation, SystemRecUpdate, Data, Relational, Classifier};
	public enum TiRequired	{No, Yes}; 
	
	public enum TiBrowseMode	{MultipleRecord, OneRecord};

	
	/// <summary>
	/// Members take consecutive integer values in declaration order, so inserting one here shifts
	/// the value of every later member.
	/// </summary>
	public enum TiSmartType {Integer,Autoinc,Float,Currency,String,DateTime,Date,Time, Boolean, Relational, PointedBLOB, 
								EMail, URL, Text, TextWithFormat, Percentage, TimeStamp, CurrUser, CurrWorkSpace, RowNo, Tag}; 
	public enum TiNominal {No, Yes};
	public enum TiOperation {Inserting, Updating, Deleting, None};  
	public enum TiReadOnly	{No, Yes};
	public enum TiOpW	{OneLevelView, TopDown, Explorer, Form};
	public enum TiFastLookup {No, Yes};
	/// <summary>
	/// Unlike the plain No/Yes flags, this one adds a third option, NoInGroup.
	/// </summary>
	public enum TiAllowDuplicity {No, Yes, NoInGroup};
	public enum TiSQLBuilderUseCache {No, Yes};
	
}
