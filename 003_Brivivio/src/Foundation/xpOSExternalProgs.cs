/*
 * Starts external programs in one of two ways. One waits for the program to exit and logs its
 * file, arguments and folder through the user. The other starts the program in its own folder and
 * returns at once. A second type pairs a model id with a path.
 */
namespace Brivivio.Foundation
{
    using System.Diagnostics;
    using System.Security;
    using System.IO;

    /// <summary>
    /// Permite ejecutar aplicaciones
    /// </summary>
    public sealed class xpOSExternalProgs
    {
        static xpOSExternalProgs()
        {
        }

        private xpOSExternalProgs(){}

        public static void ExecAndWait(TxpUser aUser, string aFileName, string aWorkingDir, string aArguments)
        {
            aUser.LogInfo("About to execute: " + aFileName);
            aUser.LogInfo("            Args: " + aArguments);
            aUser.LogInfo("     Working dir: " + aWorkingDir);

            Process TheProcess = new Process();
            TheProcess.StartInfo.FileName = aFileName;
            TheProcess.StartInfo.Arguments = aArguments;
            TheProcess.StartInfo.WorkingDirectory = aWorkingDir;
            // With shell execution off, the file is started directly as an executable.
            TheProcess.StartInfo.UseShellExecute = false;
            TheProcess.Start();
            // Blocks the calling thread until the program exits; Close then releases the process
            // resources.
            TheProcess.WaitForExit();
            TheProcess.Close();
            aUser.LogInfo("App ends.");
        }

        public static void Exec(string aFileName)
        {
            Exec(aFileName, "");
        }

        public static void Exec(string aFileName, string aArguments)
        {
            // The working directory is the file's own folder; UseShellExecute keeps its default,
            // and the started process is not waited for.
            string aDataDir = System.IO.Path.GetDirectoryName(aFileName);
            Process aProcess = new Process();
            aProcess.StartInfo.FileName = aFileName;
            aProcess.StartInfo.Arguments = aArguments;
            aProcess.StartInfo.WorkingDirectory = aDataDir;
            aProcess.Start();
        }
    }

    /// <summary>
    /// Contiene la meta data de un modelo y su path
    /// </summary>
    public sealed class TOpWMetaData
    {
        public TOpWMetaData(string aId, string aPath)
        {
            ModelId = aId;
            Path = aPath;
        }
        public string ModelId;
        public string Path;
    }
}
