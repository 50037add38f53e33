using System.Threading;
using Brivivio.foundation;

namespace Brivivio.foundation
{
	/// <summary>
	/// Same thread helpers as sydanoThreads, visible only inside this assembly.
	/// </summary>
	sealed class sydanoThreadsInt
	{
		public static Thread runAsync(ThreadStart aMethod2RunAsync, string aThreadName = null)
		{
			var thr = new Thread(aMethod2RunAsync) { Name = aThreadName };
			thr.Start();
			return thr;
		}

		public static Thread runAsync(ParameterizedThreadStart aMethod2RunAsync, object aParam, string aThreadName = null)
		{
			var thr = new Thread(aMethod2RunAsync) { Name = aThreadName };
			thr.Start(aParam);
			return thr;
		}

		public static Thread runAsyncAfter(ThreadStart aMethod2RunAsync, int aMilliSecs, string aThreadName = null)
		{
			return runAsync(() => {
				Thread.Sleep(aMilliSecs);
				runAsync(aMethod2RunAsync, aThreadName);
			});
		}
	}
	public sealed class sydanoThreads
	{
		/// <summary>
		/// Threads are created as foreground threads, so a pending one keeps the process alive.
		/// </summary>
		public static Thread runAsync(ThreadStart aMethod2RunAsync, string aThreadName = null)
		{
			var thr = new Thread(aMethod2RunAsync) { Name = aThreadName };
			thr.Start();
			return thr;
		}

		public static Thread runAsync(ParameterizedThreadStart aMethod2RunAsync, object aParam, string aThreadName = null)
		{
			var thr = new Thread(aMethod2RunAsync) { Name = aThreadName };
			thr.Start(aParam);
			return thr;
		}

		/// <summary>
		/// The returned thread is only the waiting one; the method runs on a second thread started
		/// after the delay, so joining the returned thread does not wait for it.
		/// </summary>
		public static Thread runAsyncAfter(ThreadStart aMethod2RunAsync, int aMilliSecs, string aThreadName = null)
		{
			return runAsync(() => {
				Thread.Sleep(aMilliSecs);
				runAsync(aMethod2RunAsync, aThreadName);
			});
		}

		public static Thread runAsyncAfter(ParameterizedThreadStart aMethod2RunAsync, object aParam, int aMilliSecs, string aThreadName = null)
		{
			return runAsync(() => {
				Thread.Sleep(aMilliSecs);
				runAsync(aMethod2RunAsync, aParam, aThreadName);
			});
		}
	}
}
