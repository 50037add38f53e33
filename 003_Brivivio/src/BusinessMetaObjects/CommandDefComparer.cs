using System;
using System.Collections;

namespace Brivivio.BusinessMetaObjects
{
	/// <summary>
	/// A class to Sort definitions o commands. In Command definition class you can assign a posIdx property to order it.
	/// </summary>
	public sealed class CommandDefComparer : IComparer  
	{
		public int Compare( Object x, Object y )  
		{
			// Ascending PosIdx. Ties return 0, so the order of tied commands is left to the sort
			// routine.
			if( ((TxpCommandDef)x).PosIdx < ((TxpCommandDef)y).PosIdx )
			{
				return -1; 
			}
			else if( ((TxpCommandDef)x).PosIdx > ((TxpCommandDef)y).PosIdx )  
			{
				return  1;
			}
			else
			{
				return 0;
			}
		}
	}
}
