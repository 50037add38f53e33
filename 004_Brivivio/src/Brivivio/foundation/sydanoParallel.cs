/*
 * Starts a given action as a new task through Task.Factory.StartNew and returns that task to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Brivivio.foundation
{
	public class sydanoParallel
	{
		private static Dictionary<string, Action> deferedActions = new Dictionary<string,Action>();

		public static Task runTask(Action aAction)
		{
			return Task.Factory.StartNew(aAction);
		}
	}
}
