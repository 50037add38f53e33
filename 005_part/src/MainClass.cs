/*
 * Console entry point that loads a model from XML and feeds it, with a template directory and an
 * output directory, to TTemplateProcessor. Main starts configuration first, then runs a DLL
 * self-test and stops when there are no arguments or the first one is "test". Otherwise it
 * validates the four required paths, sends the log to a file, loads the model and processes the
 * templates, and then deletes the configured temp directory. validateArgs reports each failure
 * both on the console and in a warning message box, and Main then returns without doing anything
 * else.
 */
using System;
using System.Windows.Forms;
using System.IO;
using Brivivio.foundation;
using macroTempProcesessor;


class MainClass
{
    /// <summary>
    /// Positions of the command-line arguments: the first four are required and checked by
    /// validateArgs, and the fifth is optional.
    /// </summary>
    const int cIdxPathToModel = 0;
    const int cIdxPathToTemplates = 1;
    const int cIdxPathToGenApp = 2;
    const int cIdxPathToOutLog = 3;
    const int cIdxMultiapp  = 4;
    static bool multiApp;

    static void Main(string[] args)
    {
        // Configuration is started before anything else, since the test branch and the logger
        // below both go through sydanoAppCfg.
        sydanoAppCfg.startUpForConsoleApp(null, null);
        if(args.Length == 0 || args[0] == "test")
        {
            TTemplateProcessor uSydanoMP = new TTemplateProcessor(false);
            uSydanoMP.testDLLs();
            return;
        }

        if(!validateArgs(args))
        {
            return;
        } 

        string pathToModel = args[cIdxPathToModel];
        string pathToTemplates = args[cIdxPathToTemplates];
        string pathToGenApp = args[cIdxPathToGenApp];
        string pathToOutLog = args[cIdxPathToOutLog];

        // Multi-app mode needs a fifth argument equal, case-sensitively, to
        // theDefaults.cstrMultiAppMode; any other value, or no fifth argument, leaves it off.
        multiApp = (args.Length > cIdxMultiapp) && (args[cIdxMultiapp]==theDefaults.cstrMultiAppMode);

        // The log is redirected to the given file before the model is loaded, so messages from
        // loading and processing go there.
        sydanoAppCfg.getLogger().setLogMethod(LogMethod.LogFile, false, pathToOutLog, null);

        TModel model = new TModel();

        Console.WriteLine("Rutas donde trabajar");
        Console.WriteLine(pathToModel);
        Console.WriteLine(pathToTemplates);
        Console.WriteLine(pathToGenApp);
        model.loadModelFromXML(pathToModel);
        TTemplateProcessor uSydanoMPAux = new TTemplateProcessor(multiApp);
        uSydanoMPAux.procesa(pathToTemplates, pathToGenApp, model);
        // Cleanup of the configured temp directory runs only after procesa returns; an exception
        // earlier skips it.
        sydanoOSFiles.fastDeleteDir(sydanoAppCfg.pathTemp);

        // The model file itself is deleted when the model node's id attribute starts with the
        // given prefix; a missing attribute leaves the file in place.
        var modelId = model.model.Attributes["id"];
        if(modelId!=null && modelId.Value.StartsWith("FA33B"))
        {
            File.Delete(pathToModel);
        }   
    }

    private static bool validateArgs(string[] aArgs)
    {
        string errMsg = string.Empty;
        // Fewer than four arguments prints the usage line; a fifth argument is allowed but not
        // checked here.
        if(aArgs.Length < 4)
        {
            string fmt = "Formato: marcoTempProcessor \"Path to Model.xml\" \"DirTemplates\" \"DirOut\" \"DirOutLog\" [\"multiapp\"]";
            Console.WriteLine(fmt);
            showMsg(fmt);
            return false;
        }

        if(!File.Exists(aArgs[cIdxPathToModel]))
        {
            string fmt = "Model file: {0} not found.";
            string msg = string.Format(fmt, aArgs[cIdxPathToModel]);
            Console.WriteLine(msg);
            showMsg(msg);
            return false;
        }

        if(!Directory.Exists(aArgs[cIdxPathToTemplates]))
        {
            string fmt = "Template path: {0} not found.";
            string msg = string.Format(fmt, aArgs[cIdxPathToTemplates]);
            Console.WriteLine(msg);
            showMsg(msg);
            return false;
        
        }

        string path = aArgs[cIdxPathToGenApp];
        // Only the drive is checked: the text before the colon plus ":\" (for example, D:\out\app
        // gives D:\) must exist, while the output directory itself may be missing.
        string unit = sydanoString.getToken(ref path, string.Empty, ":", false, false)+":\\";
        if(!Directory.Exists(unit))
        {
            string fmt = "No existe la unidad de disco donde intentas colocar el resultado: \"{0}\" not found.";
            string msg = string.Format(fmt, unit);
            Console.WriteLine(msg);
            showMsg(msg);
            return false;
        }

        return true;
    }

    private static void showMsg(string aMsg)
    {
        MessageBox.Show(aMsg, "SYDANO 75", MessageBoxButtons.OK, MessageBoxIcon.Warning);
    }

}
