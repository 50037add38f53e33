/*
 * Starts external programs with stdout and stderr redirected, in four ways: wait for exit, start
 * and return, start with a visible window, or wait and return the combined output. Each variant
 * builds its Process through getProcess, which fills in the start info, so they differ only in the
 * calls that follow Start. Alongside these, killProc ends running processes by name, and openDoc
 * starts a path if it exists on disk and logs a warning otherwise.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Brivivio.foundation
{
	public sealed class sydanoOSExternalProcess
	{
		/// <summary>
		/// Asynchronous reads are begun on both pipes so the child is not blocked on a full buffer
		/// while this thread waits for exit.
		/// </summary>
		public static void execAndWait(string aFileName, string aArguments = null, string aWorkingDir = null)
		{

			Process aProcess = getProcess(aFileName, aArguments, aWorkingDir);
			aProcess.StartInfo.UseShellExecute = false;
			aProcess.Start();
			aProcess.BeginOutputReadLine();
			aProcess.BeginErrorReadLine();
			aProcess.WaitForExit();
			aProcess.Close();

		}
		/// <summary>
		/// Returns right after the start without waiting, and the Process object is not kept, so
		/// the caller cannot wait on or stop the child.
		/// </summary>
		public static void exec(string aFileName, string aArguments = null, string aWorkingDir = null)
		{
			Process aProcess = getProcess(aFileName, aArguments, aWorkingDir);
			aProcess.Start();
			aProcess.BeginOutputReadLine();
			aProcess.BeginErrorReadLine();
		}

		public static void execAndShow(string aFileName, string aArguments = null, string aWorkingDir = null)
		{
			Process aProcess = getProcess(aFileName, aArguments, aWorkingDir, true);
			aProcess.Start();
			aProcess.BeginOutputReadLine();
			aProcess.BeginErrorReadLine();
		}

		/// <summary>
		/// The returned text holds all stdout lines first, then all stderr lines, each ending with
		/// a line break, not in the order the child wrote them.
		/// </summary>
		public static string execAndWaitAndCaptureOutput(string aFileName, string aArguments = null, string aWorkingDir = null)
		{

			Process aProcess = getProcess(aFileName, aArguments, aWorkingDir);
			aProcess.Start();
			// Stderr is read in the background while stdout is drained, so neither pipe can fill
			// and stall the child.
			Task<string> errTask = aProcess.StandardError.ReadToEndAsync();
			StreamReader sr = aProcess.StandardOutput;
			StringBuilder sb = new StringBuilder();
			string strInfo = null;
			while ((strInfo = sr.ReadLine()) != null)
			{
				sb.AppendLine(strInfo);
			}
			StringReader errReader = new StringReader(errTask.Result);
			while ((strInfo = errReader.ReadLine()) != null)
			{
				sb.AppendLine(strInfo);
			}
			sr.Close();
			aProcess.Close();
			return sb.ToString();
		}

		private static Process getProcess(string aFileName, string aArguments, string aWorkingDir, bool aShowGUI = false)
		{
			Process aProcess = new Process();
			if (aArguments == null)
			{
				aArguments = String.Empty;
			}
			// With no working directory given, the folder part of aFileName is used, e.g.
			// C:\tools\a.exe runs in C:\tools.
			string aWD = string.IsNullOrEmpty(aWorkingDir) ? Path.GetDirectoryName(aFileName) : aWorkingDir;
			aProcess.StartInfo.WorkingDirectory = aWD;
			aProcess.StartInfo.RedirectStandardError = true;
			aProcess.StartInfo.RedirectStandardOutput = true;
			aProcess.StartInfo.UseShellExecute = false;
			aProcess.StartInfo.FileName = aFileName;
			aProcess.StartInfo.Arguments = aArguments;
			aProcess.StartInfo.CreateNoWindow = !aShowGUI;
			aProcess.StartInfo.WindowStyle = aShowGUI ? ProcessWindowStyle.Normal : ProcessWindowStyle.Hidden;
			return aProcess;
		}

		public static void killProc(string aProcName)
		{
			Process[] aLst = Process.GetProcessesByName(aProcName);
			foreach (Process p in aLst)
			{
				p.Kill();
			}
		}

		public static void openDoc(string aDoc)
		{
			if (File.Exists(aDoc) || Directory.Exists(aDoc))
			{
				Process.Start(aDoc);
			}
			else
			{
				sydanoAppCfg.logWarning("El archivo que se intentaba abrir: \"" + aDoc + "\" no fue encontrado.");
			}
		}
	}
}
