/*
 * Attribute carrying a command's display text, icon, confirmation and record-requirement messages,
 * and preconfiguration as public fields; ToString shows only the id and label.
 */
using System;

namespace Brivivio.foundation.annotations
{
	public class SydanoCommandAttribute : System.Attribute
	{
		public string id;
		public string label;
		public string hint;
		public string iconCls;
		public bool needConfirm;
		public string confirmMsg;
		public bool needRecordsToExec;
		public string needRecordsToExecMsg;
		public string cmdPreconfigParams;
		public string dhtmlElement;
		public TiPreconfigCommands cmdPreconfig;

		public override string  ToString()
		{
 			return "Cmd: "+id+" label:"+label;
		}
	}
}
