using System;
using System.Collections.Generic;

namespace Brivivio.foundation
{
	/// <summary>
	/// Esta clase es para guardar info de un usuario, en base a un registro de la tabla USERS
	/// </summary>
	public sealed class TbaxUserData : IClassThatCanReplaceMacros
	{
		readonly Dictionary<string, string> data;

		public TbaxUserData(string aData)
		{
			// Field names are looked up lowercased, so the dictionary is expected to hold
			// lowercase keys.
			data = sydanoCM.getDictStrStrFromString(aData, '|', true);	
		}

		public string get(string aFieldName)
		{
			string fldNameLower = aFieldName.ToLower();
			if (data.ContainsKey(fldNameLower))
			{
				return data[fldNameLower];
			}
			return null;
		}

		#region IClassThatCanReplaceMacros Members

		public string replaceMacro(object aSender, string aMacro, string aMacroOri, string[] aArgsLower = null, string[] aArgsOri = null)
		{
			// Handles only the "userd" macro, taking the field name from the second argument; null
			// means the macro is not handled here, empty means the field is unknown.
			if (aMacro == "userd")
			{
				string udKey = aArgsLower[1];
				if (data.ContainsKey(udKey))
				{
					return data[aArgsLower[1]];
				}
				return string.Empty;
			}
			return null;
		}

		#endregion
	}
}
