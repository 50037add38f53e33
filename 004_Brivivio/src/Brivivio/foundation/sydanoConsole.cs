namespace Brivivio.foundation {
	using System;


	public sealed class sydanoConsole {

		public static void WriteLine(string msg) {
			// The message goes to the app log before the console.
			sydanoAppCfg.logConsoleMsg(msg, Array.Empty<ILogContextProvider>());
			Console.WriteLine(msg);
		}

		public static void Write(string msg) {
			sydanoAppCfg.logConsoleMsg(msg, Array.Empty<ILogContextProvider>());
			Console.Write(msg);
		}
	}
}
