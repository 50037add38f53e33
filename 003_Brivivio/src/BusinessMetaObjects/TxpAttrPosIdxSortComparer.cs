using System;
using System.Collections;

namespace Brivivio.BusinessMetaObjects
{
	/// <summary>
	/// Compare for this sorting type. Then you can order a list of TxpAttribute by position index
	/// </summary>
	public class TxpAttrPosIdxSortComparer: IComparer  
	{
		int IComparer.Compare( Object x, Object y )  
		{
			TxpAttribute xa = (TxpAttribute)x;
			TxpAttribute ya = (TxpAttribute)y;
			// On equal PosIdx, a manually added attribute sorts ahead of one that is not; this is
			// checked on y first.
			if( xa.PosIdx == ya.PosIdx )
			{
				if (ya.IsManualAdded && !xa.IsManualAdded)
				{
					return 1;
				}
				else if(xa.IsManualAdded && !ya.IsManualAdded)
				{
					return -1;
				}
				else
				{
					return 0;
				}
			}
			else if( xa.PosIdx > ya.PosIdx )  
			{
				return  1;
			}
			else
			{
				return -1;
			}
		}
	}
}
