namespace Brivivio.BusinessMetaObjects
{
	/// <summary>
	/// Summary description for TxpRDFConfig.
	/// </summary>
	public class TxpRDFConfig
	{
		public string IdOpW;
		public TxpOpWData OpW;
		public TxpClass TheClass;
		public TxpClass TheRelationalClass;

		public TxpRDFConfig()
		{
		}
		/// <summary>
		/// Subclasses may override this to capture more than the two classes.
		/// </summary>
		public virtual void SetClasses(TxpClass aClass, TxpClass aRelationalClass)
		{
			TheClass=aClass;
			TheRelationalClass=aRelationalClass;
		}
		/// <summary>
		/// This hook is empty by default, for subclasses.
		/// </summary>
		public virtual void ConfigTheRelationalClass()
		{
		}
	}
}
