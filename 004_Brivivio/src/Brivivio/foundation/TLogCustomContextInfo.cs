namespace Brivivio.foundation
{	/// <summary>
	/// Esta clase provee info de contexto en base a los parámetros IdOpWN, OpWNameForCode
	/// </summary>
	public   class TLogCustomContextInfo : ILogContextProvider
	{
		string idOpW;
		string opWNameForCode;

		public TLogCustomContextInfo(string aIdOpW, string aOpWNameForCode)
		{
			idOpW = aIdOpW;
			opWNameForCode = aOpWNameForCode;
		}

		public virtual string getLogContextInfo()
		{
			// Fields are separated by "¬" and each one is ended by it.
			return string.Format("IdOpW={0}¬OpW={1}¬", idOpW, opWNameForCode);
		}
	}
}
