/*
 * Models named states, each bound to a map and a Type, linked as a directed graph whose every link
 * is recorded on both ends for forward and backward walks.
 */
using System;
using System.Collections;

namespace Brivivio.BusinessMetaObjects
{
	//--------------------------------------------------------------------------
	//Brivivio MetaData Object Definition 
	//	TxpState
	//--------------------------------------------------------------------------
	public sealed class TxpState
	{
		TxpStatesMap Map;
		private string Name;
		private Type ClassType;
		private ArrayList StatesOri;
		private ArrayList StatesTarget;
		//-------------------------------------------------------------------


		public TxpState(TxpStatesMap aMap, string aName, Type aType)
		{
			this.Map = aMap;
			this.Name = aName;
			this.ClassType = aType;
			this.StatesOri = new ArrayList();
			this.StatesTarget = new ArrayList();
		}

		public TxpState AddTargetState(string aName, Type aType)
		{
			// The new state shares this state's map but is not added to the map's state list.
			TxpState c = new TxpState(this.Map, aName, aType);
			c.StatesOri.Add(this);
			this.StatesTarget.Add(c);
			return c;
		}

		public void AddTargetState(TxpState aState)
		{
			// Repeating a link adds duplicate entries to both lists, since ArrayList does not
			// check.
			aState.StatesOri.Add(this);
			this.StatesTarget.Add(aState);
		}

	}
}
