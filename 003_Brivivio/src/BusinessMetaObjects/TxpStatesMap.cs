/*
 * Holds the states defined for one class, creating each through AddState so it is bound to this
 * map and kept in its list.
 */
using System;
using System.Collections;

namespace Brivivio.BusinessMetaObjects
{

	//--------------------------------------------------------------------------
	//Brivivio MetaData Object Definition 
	//	TxpStatesMap
	//--------------------------------------------------------------------------
	public sealed class TxpStatesMap
	{
		private TxpClass TheClass;
		private ArrayList States;
		//----------------------------------------------------------------
		public TxpStatesMap(TxpClass aClass)
		{
			this.TheClass = aClass;
			this.States = new ArrayList();
		}
		//----------------------------------------------------------------
		public TxpState AddState(string aName, Type aType)
		{
			// Names are not checked, so adding the same name twice yields two separate states.
			TxpState c = new TxpState(this, aName, aType);
			this.States.Add(c);
			return c; 
		}
	}
}
