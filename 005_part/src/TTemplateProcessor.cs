/*
 * Generates a project tree from a template folder and a model, writing every output into a
 * temporary "_gen~" folder under the root and then swapping it in for the "act" folder. procesa
 * sets the order: set up paths and parser, start a zip backup on another thread, stop w3svc, save
 * files marked ".preserve" to a temp folder, expand templates, copy extra dirs, restore the saved
 * files over the new output, swap folders, then put back .svn data and libs. Templates whose names
 * begin with an @foreach- directive are written once per model item. Before each pass, fields hold
 * the current class, OpW, relation or connection node, and replaceMacro reads them. Custom code
 * blocks found in the previous output file are carried into the new file in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using Brivivio.foundation;
using Brivivio.compress;
using macroTempProcesessor;

/// <summary>
/// Implements IClassThatCanReplaceMacros and passes itself to the TbaxMacroParser as that object,
/// so macro names are resolved by replaceMacro against the per-item fields below.
/// </summary>
sealed class TTemplateProcessor : IClassThatCanReplaceMacros
{
 	TModel model;

	readonly Regex regexFindCustomCode = new Regex(@"/\* Custom code starts(.+?)\*/(.+?)/\* Custom code ends(.+?)\*/"
        																, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Singleline);

	/// <summary>
	/// Current class node, set by prepareClassDataForReplaceMacros; the class macros read it, so
	/// they return data for whichever class was prepared last.
	/// </summary>
	XmlNode laClase;
	/// <summary>
	/// Current OpW node, set by prepareOpWDataForReplaceMacros and read by the OpW macros.
	/// </summary>
	XmlNode laOpW;
	/// <summary>
	/// Current connection node, set per pass by doForEachCxADBMS; the cxdbmsdbname macro falls back
	/// to the first connection when this is still null.
	/// </summary>
	XmlNode cxadbms;

	XmlNodeList pkAttrs;
	XmlNodeList fkAttrs;
	XmlNodeList dataAttrs;
	XmlNodeList methods;
	XmlNodeList events;
	XmlNodeList commands;
	XmlNodeList systemAttrs;
	XmlNodeList relationalAttrs;

	/// <summary>
	/// Parent folder of the given target, with a trailing backslash; in multi-app mode each model
	/// gets its own folder under it.
	/// </summary>
	string dirMainRoot;
	/// <summary>
	/// Root of the generated project; "act\", "_gen~\", "libs\" and the sibling "_backups" folder
	/// are all placed relative to it.
	/// </summary>
	string dirRoot;
	string dirTemplates;
	/// <summary>
	/// Final output folder, dirRoot plus "act\"; it is replaced wholesale at the end of procesa.
	/// </summary>
	string dirTarget;
	string backupZipFileName;
	/// <summary>
	/// Scratch folder under the system temp path holding preserved files and dirs under flattened
	/// names plus the "svntmp" copy of .svn data; deleted at the end of procesa.
	/// </summary>
	string dirTemp;
	/// <summary>
	/// dirRoot plus "_gen~\"; every generated file is written here first, and restorePreservedFiles
	/// maps "\act\" paths onto it.
	/// </summary>
	string dirTargetTemp;
	/// <summary>
	/// The act folder of the previous run, read for custom code blocks before it is replaced.
	/// </summary>
	string dirTargetOldVersion;
	string dirDefFiles;

	TbaxMacroParser mp;
	/// <summary>
	/// Loaded in initProcess from the entry assembly's .config file and handed to the parser.
	/// </summary>
	TbaxSettings settings;

	/// <summary>
	/// Set by background threads and polled with sleeps: backupPrevVersion waits on
	/// backupSVNDataDone, and doSimpleInitialDelete waits on backupPrevVersionDone before deleting
	/// anything.
	/// </summary>
	bool backupPrevVersionDone = false;
	bool backupSVNDataDone = false;

	XmlNode actualRel;

	/// <summary>
	/// Static so the static helpers can log; it is null until initProcess runs, so logInfo throws
	/// if called earlier.
	/// </summary>
	static TbaxLogger logger;
	/// <summary>
	/// Set only when the old target has a .svn folder; while null, the Directory.Exists check in
	/// procesa is false and nothing is restored.
	/// </summary>
	string svnSavedDir;

	/// <summary>
	/// True when the app attribute processCodeOnGen is "Si"; it makes custom blocks and method code
	/// pass through ProcDeCodigo compat processing.
	/// </summary>
	bool processLinesOfCode4Compat = false;
	bool firstGeneration = false;
    readonly bool multiApp;

	/// <summary>
	/// Custom code state for the file being written: the block list, the index of the next block
	/// the customcodeblock macro hands out, and a flag meaning the list still holds only defaults
	/// and must be reloaded from the old version file on first use.
	/// </summary>
	int actualCustomCodeIdx;
	List<string> customCodeList;
	bool customCodeListWithDefaults;

    /// <summary>
    /// multiApp decides the folder layout in procesa and the "app" to "app_&lt;exename&gt;"
    /// renaming in several places.
    /// </summary>
    public TTemplateProcessor(bool aMultiApp)
    {
        multiApp = aMultiApp;
    }

    bool isMultiAppMode()
    {
        return multiApp;
    }

    /// <summary>
    /// For a target of C:\w\proj\, dirMainRoot becomes C:\w\. In single-app mode dirTarget is
    /// C:\w\proj\act\; in multi-app mode both root and target move to C:\w\&lt;modelName&gt;\ and
    /// C:\w\&lt;modelName&gt;\act\. The steps below run in a fixed order: preserved files must be
    /// saved from act before the swap deletes it, and restored into _gen~ after templates are
    /// written so they overwrite generated versions.
    /// </summary>
    public void procesa(string aDirTemplates, string aDirTarget, TModel aModelo)
	{
		dirRoot = sydanoDQA.assurePath(aDirTarget);

		dirMainRoot = Path.GetDirectoryName(dirRoot.TrimEnd('\\')) + "\\";
		if (isMultiAppMode())
		{
			dirTarget = dirMainRoot + aModelo.modelName + "\\act\\";
			dirRoot = dirMainRoot + aModelo.modelName + "\\";
		}
		else
		{
			dirTarget = dirRoot + "act\\";
		}

		// Checked before anything is deleted, so it reflects whether a previous generation exists.
		firstGeneration = !Directory.Exists(dirTarget + "logic");
        
        // Backups sit beside the root: for C:\w\proj\ the folder is C:\w\proj\..\proj_backups\.
        string dirRootBackups = dirRoot + @"..\" + Path.GetFileName(dirRoot.TrimEnd('\\')) + "_backups\\"; ;
		sydanoOSFiles.assureDirExists(dirRootBackups);
		// Name is "v_" plus the app's oldVersion attribute plus a timestamp, e.g.
		// v_3_24_05_01_13_45_09.zip for oldVersion "3".
		backupZipFileName = dirRootBackups + "v_" + aModelo.app.Attributes["oldVersion"].Value
										 + DateTime.Now.ToString("_yy_MM_dd_HH_mm_ss")
										 + ".zip";

		// Must run before anything below, since it creates the logger, the parser, dirTemp and
		// dirTargetTemp.
		initProcess(dirRoot, aDirTemplates, aModelo);

		processLinesOfCode4Compat = aModelo.app.Attributes["processCodeOnGen"].Value == "Si";

		// The zip backup runs on another thread while generation continues; the old act folder
		// stays untouched until doSimpleInitialDelete sees backupPrevVersionDone.
		sydanoThreads.runAsync(backupPrevVersion, dirTarget, "Backup Prev Version");
        		
        // Each listed process is killed by name before files are touched; failures are only
        // logged.
        killProblemTasks();

        // The w3svc service stays stopped while the target is rebuilt and is started again further
        // down this method.
        sydanoOSExternalProcess.execAndWaitAndCaptureOutput("net", "stop \"w3svc\"");

        logInfo("Preserving files that can be changed...");
		// Reads the current act folder into dirTemp, so it must happen before copyTempToTargetDir
		// deletes act.
		preserveChangedFiles();
		logInfo("Preserving files DONE.");
        
		// Clears leftovers of an earlier run so only this run's output reaches the target.
		sydanoOSFiles.fastEmptyDir(dirTargetTemp);

		logInfo("Processing files in template dir...");
		processFiles(aDirTemplates, dirTargetTemp);
		logInfo("Processing files DONE.");

		logInfo("Copying direct dirs...");
		// Runs after template processing, so copied dirs overwrite generated files with the same
		// names.
		copyDirsToCopy();
		logInfo("Copying direct DONE.");

		logInfo("Restoring preserved files...");
		restorePreservedFiles();
		logInfo("Restoring DONE.");

		logInfo("Generando archivos a nivel de root...");
		generaArchivosANivelDeRoot();
		logInfo("Generando archivos a nivel de root DONE.");

		logInfo("Copying tmp to target...");
		// After this, act holds the new output and _gen~ is gone or renamed.
		copyTempToTargetDir(dirTarget, dirTargetTemp);
		logInfo("Copying DONE.");

		// The .svn data saved by backupSVNData is copied back into the new act folder, since the
		// swap removed it.
		if (Directory.Exists(this.svnSavedDir))
		{
			sydanoOSFiles.copyDir(svnSavedDir, dirTarget + ".svn\\", true);
		}

		//a de copiar siempre pues la versión nueva pudo haber agregado algunas dlls
		if (Directory.Exists(dirRoot + "\\libs\\"))
		{
			// The same libs go both to app\bin and logic\bin\Debug, overwriting, matching the
			// ".\bin\Debug\" paths built for referenced DLLs.
			sydanoOSFiles.copyFiles(dirRoot + "\\libs\\", "*.*", dirTarget + "\\app\\bin\\", true);
			sydanoOSFiles.copyFiles(dirRoot + "\\libs\\", "*.*", dirTarget + "\\logic\\bin\\Debug\\", true);
		}

		sydanoOSExternalProcess.execAndWaitAndCaptureOutput("net", "start \"w3svc\"");

		logInfo("Deleting dirTemp: " + dirTemp);
		// Removes preserved copies and svntmp, which are no longer needed once restored.
		sydanoOSFiles.fastDeleteDir(dirTemp);

		logInfo("End.");
	}

	void generaArchivosANivelDeRoot()
	{
	}

	/// <summary>
	/// Each process name gets its own try, so one failure does not stop the others.
	/// </summary>
	void killProblemTasks()
	{
		string[] taskList = { "WebDev.WebServer40", "installAppInIIS", "VisualNunitRunner32" };
		foreach (string tarea in taskList)
		{
			logInfo("Trying to kill " + tarea);
			try
			{
				sydanoOSExternalProcess.killProc(tarea);
				logInfo("Killed: " + tarea);
			}
			catch (Exception ex)
			{
				sydanoAppCfg.logError(ex, "Exception trying to kill " + tarea);
			}
		}
	}

	/// <summary>
	/// aDirTarget here is dirRoot as chosen by procesa, so dirTargetOldVersion equals dirTarget.
	/// </summary>
	void initProcess(string aDirTarget, string aDirTemplates, TModel aModelo)
	{
		dirTargetTemp = sydanoDQA.assurePath(aDirTarget) + "_gen~\\";
		dirTargetOldVersion = sydanoDQA.assurePath(aDirTarget) + "act\\";

		logger = sydanoAppCfg.getLogger();

		logInfo("Starts.");

		// Prepara motor de macros
		string fileNameSetings = Path.ChangeExtension(System.Reflection.Assembly.GetEntryAssembly().Location, ".config");

		settings = new TbaxSettings();
		settings.loadFromFile(fileNameSetings);

		// The parser receives this object, its settings, and indentation capture, which the macros
		// later read through mp.currentIndentation.
		mp = new TbaxMacroParser(this);
		mp.setCaptureIndentation(true);
		mp.setSettingsObj(settings);

		model = aModelo;

		dirTemplates = sydanoDQA.assurePath(aDirTemplates);

		// Se genera en %temp%
		dirTemp = Path.GetTempPath() + "g" + DateTime.Now.Second;
		if (File.Exists(dirTemp))
		{
			sydanoOSFiles.deleteFile(dirTemp);
		}

		dirTemp += "\\";
		Directory.CreateDirectory(dirTemp);

		logInfo("Dir Temp = " + dirTemp);

		// Folders starting with "#" are skipped by canProcessDir, so these definition files are
		// never copied to the output and are only read for default code blocks.
		dirDefFiles = dirTemplates + "#definitionFiles\\";

		ProcDeCodigo.startUp(mp, dirDefFiles);
	}

	/// <summary>
	/// Starts the .svn copy on a further thread, then zips the old target. A zip failure is only
	/// logged. backupPrevVersionDone is set only after the .svn copy has also finished, so the
	/// deletion waits for both.
	/// </summary>
	void backupPrevVersion(object aDirTarget)
	{
		string dirTarget = aDirTarget as string;
		sydanoThreads.runAsync(backupSVNData, dirTarget);
		logInfo("Backing up prev version: " + dirTarget + " to " + backupZipFileName);
		try
		{
			// Backup Old Version in zip format
			if (Directory.Exists(dirTarget))
			{
				// Runs only when an old target exists; on a first generation nothing is zipped,
				// but the flag is still set.
				sydanoCompress.zipDirectory(backupZipFileName, dirTarget, "act\\");
			}
		}
		catch (Exception ex)
		{
			logger.logError(ex);
		}

		// Esperar respaldo de SVN
		while (!backupSVNDataDone)
		{
			Thread.Sleep(1500);
			logInfo("Waiting backup of SVN Data to end...");
		}

		logInfo("Backing up DONE in: " + backupZipFileName);
		backupPrevVersionDone = true;
	}

	/// <summary>
	/// The flag is cleared first and set at the end, and backupPrevVersion waits for it.
	/// </summary>
	void backupSVNData(object aDirTrgt)
	{
		logInfo("Start backing up SVN Data ...");
		backupSVNDataDone = false;

		// Relies on the target ending with a backslash, as dirTarget does, giving e.g.
		// C:\w\proj\act\.svn.
		string dirTrgt = (string)aDirTrgt + ".svn";
		if (Directory.Exists(dirTrgt))
		{
			// Placed inside dirTemp, which is why restorePreservedFiles skips any entry named
			// svntmp.
			svnSavedDir = dirTemp + "svntmp\\";
			logInfo("Copying svn info to: " + svnSavedDir);
			sydanoOSFiles.copyDir(dirTrgt, svnSavedDir, true);
		}

		backupSVNDataDone = true;
		logInfo("DONE Back up SVN Data.");
	}

	/// <summary>
	/// Retries until the new output replaces the target. The simple delete is tried first; if the
	/// folder still exists, files are deleted one by one and the temp tree is copied over. A
	/// missing target is filled by renaming _gen~. Each exception waits half a second and tries
	/// again.
	/// </summary>
	void copyTempToTargetDir(string aDirTarget, string aDirTargetTemp)
	{
		int cntr = 0;
		bool procesa = true;
		do
		{
			try
			{
				if (doSimpleInitialDelete(aDirTarget) == false)
				{
					if (Directory.Exists(aDirTarget))
					{
						// Esperar que termine la tarea anterior
						Thread.Sleep(1000);
					}
				}

				if (Directory.Exists(aDirTarget))
				{
					doExtendedDeleteAndReplace(aDirTarget, aDirTargetTemp);
				}
				else
				{
					logInfo("Target dir does not exists. Just renaming temp directory.");
					// A rename instead of a copy, so _gen~ no longer exists afterward.
					Directory.Move(aDirTargetTemp, aDirTarget);
					logInfo("Renaming temp directory OK.");
				}

				logInfo("New version on target directory, all work done.");

				// procesa is cleared before the special paths are moved, so an exception from that
				// move is logged and the loop then ends.
				procesa = false;
				moveFilesOfSpecialPaths(aDirTarget);
			}
			catch (Exception ex)
			{
				logger.logError(ex);
				cntr++;
				if (cntr > 2)
				{
					// Reached on the third consecutive failure. Yes resets the counter for three
					// more tries; No shows a second message and leaves the loop with the target
					// possibly half replaced.
					if (MessageBox.Show("Un programa está bloqueando el directorio y no se pueden borrar lo archivos previos a ésta generación. Puede ser Visual Studio, Cubic Explorer, un antivirus, etc. Cierra el programa, desbloquea los archivos y directorios y da Click en Si para intentarlo de nuevo. ¿Quieres intentarlo de nuevo? ",
													"SYDANO 75. Archivos bloqueados.",
													MessageBoxButtons.YesNo,
													MessageBoxIcon.Warning) == DialogResult.Yes)
					{
						cntr = 0;
					}
					else
					{
						MessageBox.Show("La generación NO concluyó. Restaura el respaldo más reciente ANTES de intentar generar de nuevo para no perdercódigo, diseño o configuraciones.");
						break;
					}
				}

				logger.logInfo("Waiting 0.5 secs...");
				Thread.Sleep(500);
				logger.logInfo("Trying again " + cntr + " times.");
			}
		}
		while (procesa);
	}

	void moveFilesOfSpecialPaths(string aDirTarget)
	{
		foreach (string dir in Directory.GetDirectories(aDirTarget, "@*.*"))
		{
			if (dir.IndexOf("@rootFiles") > -1)
			{
				sydanoOSFiles.moveAllFilesInDir(dir, "*.*", this.dirRoot);
            }
			else if (dir.IndexOf("@copyFirstTimeOnly") > -1 && firstGeneration)
			{
				sydanoOSFiles.moveAllFilesInDir(dir, "*.*", dirRoot);
			}

			sydanoOSFiles.deleteDir(dir);
		}
	}

	/// <summary>
	/// Files that cannot be deleted are collected and logged one per line, indented by six spaces.
	/// The temp tree is then copied over the target with overwrite, and _gen~ is removed.
	/// </summary>
	static void doExtendedDeleteAndReplace(string aDirTarget, string aDirTargetTemp)
	{
		logInfo("Target dir already exists. Maybe there are locked files. Copying new version to target directory and delete temp dir.");
		logInfo("Deleting file by file in search of the locked ones");

		var lockedFilesList = sydanoOSFiles.deleteFilesAndReportFilesWithErrors(aDirTarget);
		if (lockedFilesList.Count > 0)
		{
			string txt = string.Empty;
			foreach (var locked in lockedFilesList)
			{
				txt += "      " + locked + "\r\n";
            }

			logInfo("There are locked files:\r\n" + txt);
		}

		sydanoOSFiles.copyDir(aDirTargetTemp, aDirTarget, true);
		Directory.Delete(aDirTargetTemp, true);
	}

	/// <summary>
	/// Returns false when the target does not exist or was fully removed, and true when the final
	/// Directory.Delete fails. Deletion waits for the backup thread so the zip reads the old files
	/// first.
	/// </summary>
	bool doSimpleInitialDelete(string aDirTarget)
	{
		if (Directory.Exists(aDirTarget) == false)
		{
			return false;
		}

		// Esperar que termine el backup
		while(!backupPrevVersionDone)
        {
			Thread.Sleep(1500);
			logInfo("Waiting backup of prev version to end...");
		}

		var files = Directory.EnumerateFiles(aDirTarget, "*.*", SearchOption.AllDirectories);

		try
		{
			// Files are deleted in parallel; a failing file raises an exception that ends this
			// pass and skips the one-second sleep, and the per-folder pass below retries the rest.
			files.AsParallel().ForAll(File.Delete);
			Thread.Sleep(1000);
		}
		catch (Exception)
		{
		}

		doSimpleInitialDelete_SubDirs(aDirTarget);

		bool procesa;
		try
		{
			logInfo("Trying to delete target directory");
			if (Directory.Exists(aDirTarget))
			{
				Directory.Delete(aDirTarget, true);
			}

			procesa = false;
		}
		catch (Exception ex2)
		{
			logInfo("Can't delete target directory " + aDirTarget + ", maybe files are locked.");
			logger.logError(ex2);
			procesa = true;
		}
		return procesa;
	}

	/// <summary>
	/// Returns how many files are still left in the tree under aDirTarget and deletes a folder only
	/// when that count is zero. For a folder with two files, one locked, and an empty subfolder,
	/// the subfolder is deleted and 1 is returned, so the parent stays. Any exception while listing
	/// counts as 1.
	/// </summary>
	int doSimpleInitialDelete_SubDirs(string aDirTarget)
	{
		try
		{
			// Removes the dirTarget prefix only to shorten the path shown in the log.
			string dirShort = aDirTarget.Replace(dirTarget, string.Empty);
			logInfo("BORRANDO: " + dirShort);
			string[] dirs = Directory.GetDirectories(aDirTarget);
			string[] files = Directory.GetFiles(aDirTarget, "*.*");
			int cntr = files.Length;
			if (files.Length > 0)
			{
				foreach (var file in files)
				{
					try
					{
						File.Delete(file);
					}
					catch (Exception)
					{
					}
				}
				files = Directory.GetFiles(aDirTarget, "*.*");
				cntr = files.Length;
			}

			foreach (var dir in dirs)
			{
				int subDirCntr = doSimpleInitialDelete_SubDirs(dir);
				cntr += subDirCntr;
			}

			if (cntr == 0)
			{
				Directory.Delete(aDirTarget);
				logInfo("BORRADO : " + dirShort);
			}

			if (cntr > 0)
			{
				logInfo($"DIR CON ARCHIVOS BLOQUEADOS ({cntr}) : " + dirShort);
			}

			return cntr;
		}
		catch (Exception)
		{
			logInfo("DIR BLOQUEADO: " + aDirTarget.Replace(dirTarget, string.Empty));
			return 1;
		}
	}

	/// <summary>
	/// Each "dirsToCopy/dir" path loses its last character, e.g. "C:\extra\" becomes "C:\extra",
	/// and is copied into the root of _gen~, skipping .svn and _svn folders.
	/// </summary>
	void copyDirsToCopy()
	{
		XmlNodeList dirs = model.app.SelectNodes("dirsToCopy/dir");
		if (dirs == null) return;

		foreach(XmlNode dirAttr in dirs)
		{
			string dir4Copy = dirAttr.Attributes["path"].Value;
			sydanoOSFiles.copyDir(dir4Copy.Remove(dir4Copy.Length - 1), dirTargetTemp, true, ".svn;_svn");
        }
	}

	/// <summary>
	/// Template files and folders whose names contain ".preserve." mark the matching target paths
	/// whose current contents must survive generation.
	/// </summary>
	void preserveChangedFiles()
	{
		string dirTrgt = sydanoDQA.assurePath(dirTarget);
		string[] filesPreserve = sydanoOSFiles.getFilesInFullDir(dirTemplates, "*.preserve.*");
		var dirsPreserve = sydanoOSFiles.getDirsInFullDir(dirTemplates, "*.preserve.*");

		preserveFilesAndDirs(dirsPreserve, filesPreserve, dirTrgt);
	}

	/// <summary>
	/// Each template path is mapped to its target by swapping the template root for the target root
	/// and dropping ".preserve". With templates C:\t\ and target C:\w\proj\act\,
	/// "C:\t\app\web.preserve.config" maps to "C:\w\proj\act\app\web.config" and is saved as
	/// "app__$$web.config" in dirTemp.
	/// </summary>
	void preserveFilesAndDirs(IEnumerable<string> dirs, IEnumerable<string> files, string dirTrgt)
	{
		// Preservar Archivos
		logInfo("Preservando archivos marcados para preservación...");
		foreach (string file in files)
		{
			string fileTrgt = file.Replace(dirTemplates, dirTrgt).Replace(".preserve", string.Empty);
			// The relative path is flattened into a single file name in dirTemp: "\" or "/" becomes
			// "__$$" and ":" becomes "~~". restorePreservedFiles reverses this.
			string fileBck = dirTemp + fileTrgt.Replace(dirTrgt, string.Empty).Replace(@"\", "__$$").Replace("/", "__$$").Replace(":", "~~");
			if (File.Exists(fileTrgt) == false)
			{
				// When the target file does not exist under logic\classes or logic\opws, the
				// template file itself is saved instead.
				if (fileTrgt.IndexOf(@"logic\classes") > -1 || fileTrgt.IndexOf(@"logic\opws") > -1)
				{
					fileTrgt = file;
				}
			}

			if (File.Exists(fileTrgt))
			{
				File.Copy(fileTrgt, fileBck, true);
			}
		}

		// Preservar Directiorios
		logInfo("Preservando directorios marcados para preservación...");
		foreach (string dir in dirs)
		{
			string dirTrgt2Copy = dir.Replace(dirTemplates, dirTrgt).Replace(".preserve", string.Empty);
			sydanoAppCfg.logInfo("Preserve Files. Copy dir: " + dir + " into " + dirTrgt2Copy);
			if (Directory.Exists(dirTrgt2Copy))
			{
				// Folders use the same flattened naming as files and are copied with their
				// contents.
				string dirBck = dirTemp + dirTrgt2Copy.Replace(dirTrgt, string.Empty).Replace(@"\", "__$$").Replace("/", "__$$").Replace(":", "~~");
				sydanoIO.assureDirExistence(dirBck);
				sydanoOSFiles.copyDirAndGetFiles(dirTrgt2Copy, dirBck);
			}
		}

		logInfo("Preservación terminada.");
	}

	/// <summary>
	/// Reverses the flattened names and writes into _gen~ rather than act, overwriting generated
	/// files. For example "%TEMP%\g7\app__$$web.config" becomes "C:\w\proj\act\app\web.config" and
	/// then "C:\w\proj\_gen~\app\web.config". Every "\act\" segment in the path is replaced.
	/// </summary>
	void restorePreservedFiles()
	{
		string[] files = sydanoOSFiles.getFiles(dirTemp);
		string[] dirs = sydanoOSFiles.getDirs(dirTemp);

		foreach (string file in files)
		{
			string fileTrgt = dirTarget + file.Replace("__$$", @"\").Replace("~~", ":").Replace(dirTemp, string.Empty);
			fileTrgt = fileTrgt.Replace(@"\act\", @"\_gen~\");
			File.Copy(file, fileTrgt, true);
		}

		foreach (string dir in dirs)
		{
			// Skips the .svn copy, which procesa restores separately into the final target.
			if (dir.IndexOf("svntmp".TrimEnd('\\')) > -1) continue;

			string dirTrgt = dirTarget + dir.Replace("__$$", @"\").Replace("~~", ":").Replace(dirTemp, string.Empty);
			dirTrgt = dirTrgt.Replace(@"\act\", @"\_gen~\");
			sydanoIO.assureDirExistence(dirTrgt);
			sydanoOSFiles.copyDir(dir, dirTrgt, true);
		}
	}

	static void logInfo(string aMsg)
	{
		logger.logInfo(aMsg);
	}

	/// <summary>
	/// A folder is skipped when it is hidden or its name starts with ".", "_svn", "_cvs", "#" or
	/// ";". This applies to the folder passed in as well as to subfolders.
	/// </summary>
	static bool canProcessDir(FileSystemInfo aDirSource)
	{
		return ((aDirSource.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden
			   && !aDirSource.Name.StartsWith(".")
			   && !aDirSource.Name.StartsWith("_svn")
			   && !aDirSource.Name.StartsWith("_cvs")
			   && !aDirSource.Name.StartsWith("#")
			   && !aDirSource.Name.StartsWith(";"));
	}

	/// <summary>
	/// Walks the template tree recursively, subfolders first, then files. ".preserve" is removed
	/// from folder names. In multi-app mode the top-level "app" folder becomes
	/// "app_&lt;exename&gt;". Files whose lowercase name contains ".p." or ".preserve" go through
	/// macro processing; all others are copied unchanged with overwrite.
	/// </summary>
	public void processFiles(string aDirSource, string aDirTarget)
	{
		aDirSource = sydanoDQA.assurePath(aDirSource);
		aDirTarget = sydanoDQA.assurePath(aDirTarget);

		// If directory begins with # or ; ignore whole directory
		var dirSource = new DirectoryInfo(aDirSource);
		if (canProcessDir(dirSource) == false) return;

		// else, go ahead!
		var files = dirSource.GetFiles();
		var subDirs = dirSource.GetDirectories();

		sydanoOSFiles.assureDirExists(aDirTarget);

		// subdirs processed..
		foreach (var subDir in subDirs)
		{
			processFiles(subDir.FullName, aDirTarget + (isMultiAppMode() && aDirTarget == dirTargetTemp && subDir.Name == "app" ? "app_" + model.app.Attributes["exename"].Value : subDir.Name.Replace(".preserve", string.Empty)));
		}

		foreach (var file in files)
		{
			string fileNameOriLwr = Path.GetFileName(file.FullName).ToLower();
			if (fileNameOriLwr.IndexOf(".p.") > -1 || fileNameOriLwr.IndexOf(".preserve") > -1)
			{
				processFileWithMacros(file.FullName, aDirTarget);
			}
			else
			{
				File.Copy(file.FullName, aDirTarget + file.Name, true);
			}
		}
	}

	public void processFileWithMacros(string aTemplateFileName, string aDirTarget)
	{
		// En el foreach van los extras:
		//	p = preserve

		string[] subs = Path.GetFileName(aTemplateFileName).Split('.');
		if (subs[0].StartsWith("@"))
		{
			int i = subs.Length-1;
			switch (subs[0])
			{
				case "@foreach-class":
					{
						doForEachClass(aTemplateFileName, aDirTarget, subs[1], subs[i]);
					}
					break;

				case "@foreach-opw":
					{
						doForEachOpW(aTemplateFileName, aDirTarget, subs[1], subs[i]);
					}
					break;

				case "@foreach-classRelations":
					{
						doForEachClassRelations(aTemplateFileName, aDirTarget, subs[1], subs[i]);
					}
					break;

				case "@foreach-cxadbms":
					{
						doForEachCxADBMS(aTemplateFileName, aDirTarget, subs[1], subs[i]);
					}
					break;

				default:
					{
						// An unknown directive only logs and writes no file.
						logInfo("La directiva \"" + subs[0] + "\" no esta definida. Archivo: " + aTemplateFileName);
					}
					break;
			}
		}
		else
		{
			string fileName = subs[0];
			// Todo lo que esté en medio debe de concatenarse
			for (int idx = 1; idx < subs.Length - 1; idx++)
			{
				if (subs[idx] != "p"
					&& subs[idx] != "preserve")
				{
					fileName += "." + subs[idx];
				}
			}

			string ext = subs[subs.Length - 1];

			// A fresh list with the defaults flag set makes the first customcodeblock macro load
			// blocks from the previous version of this file.
			customCodeList = new List<string>(5);
			customCodeListWithDefaults = true;
			processFileContent(aTemplateFileName, aDirTarget, fileName, ext);
		}
	}

	/// <summary>
	/// One pass per connection node, each with a fresh custom code list. Output names differ only
	/// if the name pattern contains macros that vary per connection.
	/// </summary>
	void doForEachCxADBMS(string aTemplateFileName, string aDirTarget, string aFileName, string aExt)
	{
		for (int i = 0; i < model.cxadbms.Count; i++)
		{
			cxadbms = model.cxadbms[i];
			customCodeList = new List<string>(5);
			customCodeListWithDefaults = true;
			processFileContent(aTemplateFileName, aDirTarget, aFileName, aExt);
		}
	}

	/// <summary>
	/// Each class is written into the folder derived from its IdOpWRaiz, so a class lands in the
	/// folder tree of the OpW it belongs to, or in z_ClsBases.
	/// </summary>
	void doForEachClass(string aTemplateFileName, string aDirTarget, string aFileName, string aExt)
	{
		for (int i = 0; i < model.classes.Count; i++)
		{
			prepareClassDataForReplaceMacros(model.classes[i], aTemplateFileName);

			string idOpWRaiz = model.classes[i].Attributes["IdOpWRaiz"].Value;
			string dirRaiz  = getDirRaizFromOpWRaiz(idOpWRaiz);
			string dirTrgt = aDirTarget + dirRaiz;

			processFileContent(aTemplateFileName, sydanoDQA.assurePath(dirTrgt), aFileName, aExt);
		}
	}

	/// <summary>
	/// actualRel is set before the "Navegación" check, so a skipped relation still stays current
	/// until the next one.
	/// </summary>
	void doForEachClassRelations(string aTemplateFileName, string aDirTarget, string aFileName, string aExt)
	{
		foreach (XmlNode rel in model.classRelations)
		{
			actualRel = rel;
			if (rel.Attributes["kind"].Value == "Navegación") continue;
			
			customCodeList = new List<string>(5);
            prepareCustomCodeList(dirDefFiles + "codeBlocksDefault_ClassRelation.cs");
            customCodeListWithDefaults = true;

            string idOpWRaiz = actualRel.Attributes["IdOpWRaiz"].Value;
			string dirRaiz = getDirRaizFromOpWRaiz(idOpWRaiz);
			string dirTrgt = aDirTarget + dirRaiz;

			processFileContent(aTemplateFileName, sydanoDQA.assurePath(dirTrgt), aFileName, aExt);
		}
	}

	/// <summary>
	/// Builds a relative folder path by walking IdOpWRaiz links up the OpW tree. An OpW whose
	/// IdOpWRaiz equals its own OpWFileName is a top folder: for A with root A the result is "A",
	/// for B with root A it is "A\B". An empty or unknown id gives "z_ClsBases", so an OpW whose
	/// parent is unknown ends up under "z_ClsBases\B".
	/// </summary>
	string getDirRaizFromOpWRaiz(string aIdOpWRaiz)
	{
		if (string.IsNullOrEmpty(aIdOpWRaiz) || model.opwsByFileName.ContainsKey(aIdOpWRaiz) == false)
		{
			return "z_ClsBases";
		}

		// variables temporales para expandir Xml elements
		var theOpw = model.opwsByFileName[aIdOpWRaiz];

		// Se ha sabido el punto de inicio de rama, a través de IdOpWRaiz (que apunta a un Padre).
		// Ahora, ir generando el árbol con los padres trasios.
		// Si el padre es TxpClass o el DirRaiz es igual al FileName, terminar.
		string ret;
		string tmpIdOpWRaiz = theOpw.Attributes["IdOpWRaiz"].Value;
		string tmpOpWFileName = theOpw.Attributes["OpWFileName"].Value;
		if (tmpIdOpWRaiz == tmpOpWFileName)
		{
			ret = tmpIdOpWRaiz;
		}
		else
		{
			ret = getDirRaizFromOpWRaiz(tmpIdOpWRaiz) + "\\" + tmpOpWFileName;
		}

		// trim
		if (ret.Length == 0)
		{
			ret = "z_ClsBases";
		}

		return ret;
	}

	/// <summary>
	/// OpW files go into a folder computed from the OpW's own OpWFileName, so each OpW lands in its
	/// own folder. The defaults file is chosen by whether the template ends with "_Test.p.cs".
	/// </summary>
	void doForEachOpW(string aTemplateFileName, string aDirTarget, string aFileName, string aExt)
	{
		for (int i = 0; i < model.opws.Count; i++)
		{
			prepareOpWDataForReplaceMacros(model.opws[i], aTemplateFileName);

            customCodeList = new List<string>(5);

            var dirDefFileName = aTemplateFileName.EndsWith("_Test.p.cs") ? "codeBlocksDefault_OpWTest.cs" : "codeBlocksDefault_OpW.cs";
            prepareCustomCodeList(dirDefFiles + dirDefFileName);
            customCodeListWithDefaults = true;

			string dirRaiz = getDirRaizFromOpWRaiz(model.opws[i].Attributes["OpWFileName"].Value);
			string dirTrgt = aDirTarget + dirRaiz;

			processFileContent(aTemplateFileName, sydanoDQA.assurePath(dirTrgt), aFileName, aExt);
		}
	}

	/// <summary>
	/// Returns 1 only to match the Func&lt;XmlNode, string, int&gt; shape used by doFuncForEach.
	/// Default blocks load only for the two exact class template names; any other template starts
	/// with an empty list.
	/// </summary>
	int prepareClassDataForReplaceMacros(XmlNode aNode, string aTemplateFileName)
	{
		laClase = aNode;

		pkAttrs = laClase.SelectNodes("pk/attrpk");
		fkAttrs = laClase.SelectNodes("fk/attrfk");
		dataAttrs = laClase.SelectNodes("attributes/attrdata[@isSystemAttr='No']");
		systemAttrs = laClase.SelectNodes("attributes/attrdata[@isSystemAttr='Si']");
		// Plain methods are those with both isCommand and isEvent set to "false"; commands and
		// events get their own lists.
		methods = laClase.SelectNodes("methods/method[@isCommand='false' and @isEvent='false']");
		events = laClase.SelectNodes("methods/method[@isEvent='true']");
		commands = laClase.SelectNodes("methods/method[@isCommand='true']");
		relationalAttrs = laClase.SelectNodes("attributesRel/attrRel");

		customCodeList = new List<string>(5);
		string dirDefFileName = Path.GetFileName(aTemplateFileName);
		if (dirDefFileName == "@foreach-class.T%%ClassName%%.p.cs")
		{
			prepareCustomCodeList(dirDefFiles + "codeBlocksDefault_Class.cs");
		}
		else if (dirDefFileName == "@foreach-class.T%%ClassName%%Test.p.cs")
		{
			prepareCustomCodeList(dirDefFiles + "codeBlocksDefault_ClassTest.cs");
		}

		customCodeListWithDefaults = true;
		return 1;
	}

	/// <summary>
	/// Same role as the class preparation: sets laOpW and its events, then loads default blocks
	/// only for the two exact OpW template names.
	/// </summary>
	int prepareOpWDataForReplaceMacros(XmlNode aNode, string aTemplateFileName)
	{
		laOpW = aNode;
		events = laOpW.SelectNodes("method[@isEvent='true']");

		customCodeList = new List<string>(5);
		string nameProc = Path.GetFileName(aTemplateFileName);
		if (nameProc ==  "@foreach-opw.OpW_%%OpwName4Code%%_%%IdOpWCodeName%%.p.cs")
		{
			prepareCustomCodeList(dirDefFiles + "codeBlocksDefault_OpW.cs");
		}
		else if (nameProc == "@foreach-opw.OpW_%%OpwName4Code%%_%%IdOpWCodeName%%_Test.p.cs")
		{
			prepareCustomCodeList(dirDefFiles + "codeBlocksDefault_OpWTest.cs");
		}

		customCodeListWithDefaults = true;
		return 1;
	}

	/// <summary>
	/// The name pattern gets macros replaced and the extension appended. The path of the target
	/// folder below _gen~ is then used to find the previous version of the same file under act,
	/// looked up by id for names starting "OpW". After the content is processed, "@@" becomes "%%",
	/// so a template can emit "%%" without it being read as a macro.
	/// </summary>
	void processFileContent(string aTemplateFileName, string aDirTarget, string aOutFileName, string aOutExt)
	{
		string fileName = mp.replaceMacros(aOutFileName) + "." + aOutExt;
		
		actualFileNameTarget = aDirTarget + fileName;
		string subDirTemp = sydanoString.getUntilFromEnd(aDirTarget, "gen~").Replace("gen~", string.Empty).TrimStart('\\');
		if (fileName.IndexOf("OpW") == 0)
		{
			actualFileNameOldVersion = getActualFileNameOldVersionForOpWsEvs(this.dirTargetOldVersion, subDirTemp, fileName);
		}
		else
		{
			actualFileNameOldVersion = getActualFileNameOldVersionForClassAndRels(this.dirTargetOldVersion, subDirTemp, fileName);
		}

		TbaxStringAndEncoding content = getFileContentProcessed(aTemplateFileName);
		
		content.contentStr = content.contentStr.Replace("@@", "%%");
		content.saveStringInFile(actualFileNameTarget);
	}

	/// <summary>
	/// Full path of the file being written; the test, OpW path and project include macros inspect
	/// it.
	/// </summary>
	string actualFileNameTarget;
	/// <summary>
	/// Previous generated file whose custom code blocks are copied into the new one.
	/// </summary>
	string actualFileNameOldVersion;
    string actualSang;
	/// <summary>
	/// Node read by the "actual" macro; doFuncProcessFile sets it and restores it around each
	/// processed sub-template.
	/// </summary>
	XmlNode actualXMLNodeToGetData;

	/// <summary>
	/// In multi-app mode "app\" is renamed as in processFiles, so the old path points at the real
	/// folder. Files directly in a classes folder, and anything outside logic\classes, keep the
	/// same relative path. Deeper logic\classes folders are searched by id suffix through
	/// getOldDir2Search, so a class whose folder was renamed is still found.
	/// </summary>
	string getActualFileNameOldVersionForClassAndRels(string aPath2OldVersion, string aSubDir, string aFileName)
	{
		if (isMultiAppMode() && aSubDir.StartsWith(@"app\"))
		{
			aSubDir = aSubDir.Replace(@"app\", @"app_" + model.app.Attributes["exename"].Value + @"\");
		}

		string lastSubDirInTrgtDir = sydanoString.getUntilFromEnd(aSubDir.TrimEnd('\\'), "\\");
		if (lastSubDirInTrgtDir == @"\classes")
		{
			return aPath2OldVersion + aSubDir + aFileName;
		}
		else if (aSubDir.StartsWith(@"logic\classes", StringComparison.InvariantCultureIgnoreCase))
		{
			string subDirSearch = getOldDir2Search(aPath2OldVersion, aSubDir, lastSubDirInTrgtDir);
			return subDirSearch + aFileName;
		}
		else
		{
			return aPath2OldVersion + aSubDir + aFileName;
		}
	}

	/// <summary>
	/// Finds an old OpW file by its id even if its name changed. "OpW_Ventas_12_3.cs" splits into
	/// "OpW", "Ventas", "12", "3.cs", giving the pattern "OpW*12_3.cs"; the first matching file in
	/// the searched folder wins. Names with fewer than four parts, or no match, keep the same
	/// relative path.
	/// </summary>
	string getActualFileNameOldVersionForOpWsEvs(string aPath2OldVersion, string aSubDir, string aFileName)
	{
		string lastSubDirInTrgtDir = sydanoString.getUntilFromEnd(aSubDir.TrimEnd('\\'), "\\");
		string subDirSearch = getOldDir2Search(aPath2OldVersion, aSubDir, lastSubDirInTrgtDir);

		// Ver si existe la clase con el mismo id, pero con diferente nombre de clase
		string[] sub = aFileName.Split('_');
		if (sub.Length >= 4)
		{
			string newSearch = sub[0] + "*" + sub[2] + "_" + sub[3];
			if (Directory.Exists(subDirSearch) && Directory.Exists(subDirSearch))
			{
				string[] files = Directory.GetFiles(subDirSearch, newSearch);
				if (files.Length > 0)
				{
					return files[0];
				}
			}
		}

		// Situación default
		return aPath2OldVersion + aSubDir + aFileName;
	}

	/// <summary>
	/// The default folder is the same relative path under the old act. When the last folder name
	/// has at least three underscore parts, e.g. "OpW_Ventas_7_2", its last two parts "7_2" are
	/// matched against folder names ending in them anywhere under the old logic\ folder, or test\
	/// when the subpath starts with "test". The first match is used.
	/// </summary>
	static string getOldDir2Search(string aPath2OldVersion, string aSubDir, string lastSubDir)
	{
		string subDirSearch = aPath2OldVersion + aSubDir;
		// Si no se ha encontrado dentro de la logcis|test, entonces tratar de buscarlo fuera
		string subDirLogicTest = aSubDir.ToLower().IndexOf("test") == 0 ? "test\\" : "logic\\";
		string[] subs = lastSubDir.Split('_');
		if (subs.Length >= 3)
		{
			string lastDirData = subs[subs.Length - 2] + "_" + subs[subs.Length - 1];
			string path4LastDirSearch = aPath2OldVersion + subDirLogicTest;
			if (Directory.Exists(path4LastDirSearch))
			{
				foreach (var dir in Directory.EnumerateDirectories(path4LastDirSearch, "*" + lastDirData, SearchOption.AllDirectories))
				{
					subDirSearch = dir;
					break;
				}
			}
		}

		return sydanoDQA.assurePath(subDirSearch);
	}

	/// <summary>
	/// Keeps the encoding returned by readStringAndGetEncoding alongside the text, and
	/// processFileContent saves through the same object.
	/// </summary>
	TbaxStringAndEncoding getFileContentProcessed(string aTemplateFileName)
	{
		TbaxStringAndEncoding ret = sydanoIO.readStringAndGetEncoding(aTemplateFileName);
		ret.contentStr = mp.replaceMacros(ret.contentStr);
		return ret;
	}

	/// <summary>
	/// Writes two lines per OpW. With names "A|B|C" the comment line is ";&lt;name&gt; Classes: A
	/// -&gt; B,C"; with only "A" it is "A", since the trailing character is removed. The data line
	/// is "&lt;id&gt;=&lt;id&gt;|&lt;name&gt;|MasterDetail|" plus the first struct part, then
	/// "|struct~joinCond" for each later part. joinCond needs at least as many parts as struct.
	/// </summary>
	string getOpWInventory()
	{
		StringBuilder ret = new StringBuilder(model.opws.Count * 50);
		for (int i = 0; i < model.opws.Count; i++)
        {
			XmlNode opw = model.opws[i];
			string[] classNames = opw.Attributes["names"].Value.Split('|');
			string className = classNames[0] + " ";
			if (classNames.Length > 1)
            {
				className += "-> ";
            }

			for (int j=1; j < classNames.Length; j++)
            {
				className += classNames[j] + ",";
            }

			ret.AppendFormat(";{0} Classes: {1}\r\n"
								, opw.Attributes["name"].Value
								, className.Remove(className.Length-1, 1)
								);

			ret.AppendFormat("{0}={0}|{1}|{2}|"
								, opw.Attributes["id"].Value
								, opw.Attributes["name"].Value
								, "MasterDetail"
								);

			string[] structure = opw.Attributes["struct"].Value.Split('|');
			string[] joinCond = opw.Attributes["joinCond"].Value.Split('|');
			ret.AppendFormat("{0}", structure[0]);
			for (int idx=1; idx < structure.Length; idx++)
            {
				ret.AppendFormat("|{0}~{1}", structure[idx], joinCond[idx]);
            }

			ret.Append("\r\n\r\n");
        }

		return ret.ToString();
	}

	/// <summary>
	/// Same inventory in a nested tag form: each opw tag holds its classEnGUI tree, indented four
	/// spaces per level.
	/// </summary>
	string getOpWInventoryV2()
	{
		StringBuilder ret = new StringBuilder(model.opws.Count * 50);
		for (int i = 0; i < model.opws.Count; i++)
		{
			XmlNode opw = model.opws[i];
			doWriteOpWData4InventoryV2(ret, opw);
        }
		return ret.ToString();
    }

	void doWriteOpWData4InventoryV2(StringBuilder aSB, XmlNode aOpw)
	{		
		string sang = "    ";
		string write = sang + String.Format("<opw id=\"{0}\" name=\"{1}\" type=\"{2}\" visible=\"{3}\" idOpWRoot=\"{4}\" >\r\n"
												, aOpw.Attributes["id"].Value
												, aOpw.Attributes["name"].Value
												, aOpw.Attributes["type"].Value
												, aOpw.Attributes["visible"].Value
												, aOpw.Attributes["IdOpWRaiz"].Value
												);
		XmlNodeList formsRaiz = aOpw.SelectNodes("classEnGUI");
		// Only direct classEnGUI children start here; deeper levels come from the recursive
		// helper.
		foreach (XmlNode cls in formsRaiz)
		{
			write += doWriteClassInGUIData4InventoryV2(cls, "        ");
		}
		write += sang + "</opw>\r\n";
		aSB.AppendLine(write);
	}

	/// <summary>
	/// Recursive: each nested classEnGUI is written inside its parent with four more spaces of
	/// indentation.
	/// </summary>
	string doWriteClassInGUIData4InventoryV2(XmlNode aCls, string aSang)
	{
		string ret = aSang + String.Format("<classEnGUI id=\"{0}\" name=\"{1}\" joinCond=\"{2}\" >\r\n"
												, aCls.Attributes["id"].Value
												, aCls.Attributes["name"].Value
												, aCls.Attributes["joinCond"].Value
												);

		XmlNodeList formsSec = aCls.SelectNodes("classEnGUI");
		foreach (XmlNode subCls in formsSec)
		{
			ret += doWriteClassInGUIData4InventoryV2(subCls, aSang + "    ");
		}

		ret += aSang + "</classEnGUI>\r\n";
		return ret;
	}

	/// <summary>
	/// MainMenu.config in the model folder wins over MainMenu_App_&lt;exename&gt;.config; with
	/// neither file the result is an empty string.
	/// </summary>
	string getMainMenu()
	{

		string fileName = model.dirModel + "\\MainMenu.config";
		if (File.Exists(fileName))
        {
			return sydanoString.readStringFromFile(fileName);
        }

		fileName = model.dirModel + string.Format("\\MainMenu_App_{0}.config", model.app.Attributes["exename"].Value);
		if (File.Exists(fileName))
        {
			return sydanoString.readStringFromFile(fileName);
        }

		return new StringBuilder().ToString();
    }

	/// <summary>
	/// One "id=nameForCode" line per class, in model order.
	/// </summary>
	string getClassInventory()
	{
		StringBuilder ret = new StringBuilder(model.classes.Count*50);
		for(int i = 0; i < model.classes.Count; i++)
		{
			XmlNode cls = model.classes[i];
			ret.AppendFormat("{0}={1}\r\n"
								, cls.Attributes["id"].Value
								, cls.Attributes["nameForCode"].Value);
		}
		return ret.ToString();
	}

	string processFunctionInMacro(string aMacro, XmlNode aNodeToGetData = null, string[] aArgsOri = null)
	{
		string[] parts = aMacro.Split(':');

		string func = parts[0];

		// Hacer la iteración de objetos array
		XmlNodeList collAttrs;
		Func<XmlNode, string, int> code2RunBeforeMacroProcess = null;
		switch (func)
		{
			case "@processfile":
				if (aArgsOri != null)
				{
					return doFuncProcessFile(aArgsOri[0], aNodeToGetData).contentStr;
				}
				else
				{
					throw new TbaxException("File not spec in function processfile.");
				}

			case "@foreach":
			{
				func = parts[1];
				switch (func)
				{
					case "class":
						{
							// The class, classrelations and opw collections prepare each item
							// before its inner function runs; the attribute, method, command and
							// event collections come from the class prepared last.
							collAttrs = model.classes;
							code2RunBeforeMacroProcess = prepareClassDataForReplaceMacros;
						}
						break;

					case "classrelations":
						{
							collAttrs = model.classRelations;
							code2RunBeforeMacroProcess = (aNode, aTemplateFileName) =>
							{
									actualRel = aNode;
									return 1;
							};
						}
						break;

					case "opw":
						{
							collAttrs = model.opws;
							code2RunBeforeMacroProcess = prepareOpWDataForReplaceMacros;
						}
						break;

					case "attrpk":
						{
							collAttrs = pkAttrs;
						}
						break;

					case "attrfk":
						{
							collAttrs = fkAttrs;
						}
						break;

					case "attrdata":
						{
							collAttrs = dataAttrs;
						}
						break;

					case "attrsys":
						{
							collAttrs = systemAttrs;
						}
						break;

					case "attrrelational":
						{
							collAttrs = relationalAttrs;
						}
						break;

					case "methods":
						{
							collAttrs = methods;
						}
						break;

					case "commands":
						{
							collAttrs = commands;
						}
						break;

					case "events":
						{
							collAttrs = events;
						}
						break;

					default:
						// An unknown collection name leaves the list null, which doFuncForEach
						// turns into an empty string.
						collAttrs = null;
						break;
				}

				return doFuncForEach(collAttrs, parts[2], aArgsOri, code2RunBeforeMacroProcess);
			}

			default:
				// Errors are returned as text, so they appear inside the generated file rather
				// than stopping the run.
				return "***** macroError:Function not implemented *****";
		}
	}

	/// <summary>
	/// aMacroData[1] names an attribute, or a child element when no such attribute exists, of the
	/// current node; an optional aMacroData[2] is passed to assureMinLength as a length. Several
	/// names produce formatted values. Missing node or name returns a "macroError" string that
	/// lands in the output.
	/// </summary>
	string replaceActualNodeData(string[] aMacroData)
	{
		bool allowCR = false;

		if (actualXMLNodeToGetData != null)
        {
			if (aMacroData.Length < 2)
            {
				return "**** macroError:Not attribute specified for in actual node ******";
			}

			string ret = "**** macroError:Not attribute in actual node with name: " + aMacroData[1] + " ******";

			string nodeName = aMacroData[1];
			switch (nodeName)
			{
				// Dots become underscores under the sydanoConst prefix, e.g. "Texto.Corto" gives
				// "sydanoConst.Texto_Corto".
				case "smartTypeForJS":
					return string.Format("sydanoConst.{0}", actualXMLNodeToGetData.Attributes["smartType"].Value.Replace(".", "_"));

				case "isNominalForJS":
					return string.Format("sydanoConst.{0}", actualXMLNodeToGetData.Attributes["isNominal"].Value.Replace(".", "_"));

				case "isFastLookupForJS":
					return string.Format("sydanoConst.{0}", actualXMLNodeToGetData.Attributes["isFastLookup"].Value.Replace(".", "_"));

				case "dbType":
					return getDBTypeForSmartType(actualXMLNodeToGetData.Attributes["datatype"].Value, actualXMLNodeToGetData.Attributes["size"].Value);

				// These two names turn on HTML formatting and then fall through to the lookup
				// below under the plain element name.
				case "description4Doc":
					allowCR = true;
					aMacroData[1] = "description";
					break;

				case "codeSQL4Doc":
					allowCR = true;
					aMacroData[1] = "codeSQL";
					break;
			}

			XmlAttribute attr = actualXMLNodeToGetData.Attributes[aMacroData[1]];
			if (attr == null)
            {
				// No es Attribute, sino elemento??
				XmlNodeList nodeList = actualXMLNodeToGetData.SelectNodes(aMacroData[1]);
				if (nodeList != null && nodeList.Count > 0)
                {
					// The element text is split into lines for the formatters; names without a
					// case below return the raw inner text.
					System.Collections.Specialized.StringCollection floatingNode = sydanoCM.getCollectionFromString(nodeList[0].InnerText);
					switch (aMacroData[1])
					{
						case "description":
							ret = getValAsDescription(floatingNode);
							break;
						case "code":
							ret = getValAsCode(actualXMLNodeToGetData, floatingNode);
							if (allowCR)
							{
								ret = ret.Replace("\\n", "<br/>").Substring(5);
								ret = ret.Replace("\\t", "&nbsp;&nbsp;&nbsp;&nbsp;");
							}
							break;

						case "codeSQL":
							ret = getValAsCodeSQL(floatingNode);
							if (allowCR)
							{
								// With allowCR, real newlines become <br/> and each tab becomes
								// four non-breaking spaces.
								ret = ret.Replace("\n", "<br/>");
								ret = ret.Replace("\t", "&nbsp;&nbsp;&nbsp;&nbsp;");
							}
							break;

						case "validvalues":
							// Trimmed, carriage returns removed and each newline turned into "¬",
							// so "A\r\nB" becomes "A¬B".
							ret = nodeList[0].InnerText.Trim()
													.Replace("\r", string.Empty)
													.Replace("\n", "¬");
							break;

						case "filter":
							ret = getValAsFilter(floatingNode);
							break;

						default:
							ret = nodeList[0].InnerText;
							break;
					}

					if (allowCR)
					{
						// The "///" line prefixes that getValAsDescription adds become <br/>; for
						// description the first five characters are then dropped when the text is
						// longer than five.
						ret = ret.Replace("///", "<br/>");
						if (ret.Length > 5 && aMacroData[1] == "description") ret = ret.Substring(5);
					}
				}
			}
            else
            {
				ret = attr.Value;
			}

			if (aMacroData.Length > 2)
			{
				ret = sydanoString.assureMinLength(ret, sydanoConvert.toInt32(aMacroData[2]));
			}

			return ret;
		}
		else
		{
			return "**** macroError:Not actual node to get data: " + aMacroData[0] + " ******";
		}
	}

	/// <summary>
	/// Maps the model's data type names to column types. Any unlisted type becomes VARCHAR with the
	/// given size, e.g. size "50" gives "VARCHAR(50)".
	/// </summary>
	string getDBTypeForSmartType(string aDataType, string aSize)
	{
		switch (aDataType)
		{
			case "Entero":
			case "Lógico":
			case "Entero Pequeño":
				return "INT";

			case "Entero64":
				return "BIGINT";

			case "Fecha":
			case "Hora":
				return "DATETIME";

			case "GUID":
				return "GUID";

			case "Número con Decimales":
			case "Porcentaje":
				return "DOUBLE";

			case "Monetario":
				return "CURRENCY";

			case "Texto":
				return "TEXT";

			default:
				return "VARCHAR(" + aSize + ")";
		}
	}

	/// <summary>
	/// Builds a C# string concatenation from the filter lines. Blank lines are skipped, "&amp;gt;"
	/// and "&amp;lt;" are decoded, and each line is quoted. Later lines start with a padded "+ ".
	/// Lines "a &gt; 1" and "b" give "\"a &gt; 1\"" then a new line with "+ \"b\"".
	/// </summary>
	string getValAsFilter(System.Collections.Specialized.StringCollection aLines)
	{
		string sep = string.Empty;
		string exp = string.Empty;
		foreach(string line in aLines)
        {
			if (line.Trim().Length > 0)
            {
				exp += sep + "\"" + line.Replace("&gt;", ">").Replace("&lt;", "<") + "\"\r\n";
				sep = "                               + ";
            }
        }
		return exp.Trim();
	}

	/// <summary>
	/// Each non-blank line becomes an XML doc comment line at the parser's current indentation. The
	/// first line's leading spaces are trimmed, since the template supplies indentation before the
	/// macro, and the trailing newline is trimmed as well.
	/// </summary>
	string getValAsDescription(System.Collections.Specialized.StringCollection aLines)
	{
		string ret = string.Empty;
		foreach(string line in aLines)
        {
			if (line.Trim().Length > 0)
			{
				ret = ret + mp.currentIndentation + "///\t" + line + "\r\n";
			}
        }
		return ret.TrimStart(' ').Replace("&gt;", ">").Replace("&lt;", "<").Trim();
	}

	string getValAsCodeSQL(System.Collections.Specialized.StringCollection aLines)
	{
		StringBuilder ret = new StringBuilder(aLines.Count * 500);
		foreach (string line in aLines)
		{
			ret.AppendLine(line);
		}
		return ret.ToString();
	}

	/// <summary>
	/// The second argument is true only for JavaScript methods; the third is also true whenever the
	/// compat flag is on.
	/// </summary>
	string getValAsCode(XmlNode aMethodDef, System.Collections.Specialized.StringCollection aLines)
	{
		bool isJS = (processLinesOfCode4Compat || aMethodDef.Attributes["type"].Value.IndexOf("JavaScript") > -1);
		return ProcDeCodigo.parseCodeAndReturnFinalVersion(aLines
			, aMethodDef.Attributes["type"].Value.IndexOf("JavaScript") > -1
			, isJS);
	}

	/// <summary>
	/// The item preparation runs before each inner call and receives aArgsOri[0], which is only
	/// read when a preparation delegate is present. Results are concatenated and trimmed once at
	/// the end; a null list gives an empty string.
	/// </summary>
	string doFuncForEach(XmlNodeList aList, string aFuncToPerform, string[] aArgsOri, Func<XmlNode, string, int> aCode2RunBeforeMacroProcess)
	{
		StringBuilder ret = new StringBuilder(4096);
		if (aList != null)
		{
			foreach (XmlNode pk in aList)
			{
				if (aCode2RunBeforeMacroProcess != null)
				{
					aCode2RunBeforeMacroProcess(pk, aArgsOri[0]);
				}

				string proc = processFunctionInMacro(aFuncToPerform, pk, aArgsOri);
				ret.Append(proc);
			}
		}

		return ret.ToString().Trim();
	}

	/// <summary>
	/// The file name is relative to the template folder; a missing file is logged and thrown. The
	/// given node becomes the current one while the file is processed, and the previous one is put
	/// back afterward, so nested loops inside the sub-template see their own item and the outer
	/// loop continues with its own.
	/// </summary>
	TbaxStringAndEncoding doFuncProcessFile(string aFileName, XmlNode aNodeToGetData)
	{
		if (File.Exists(dirTemplates + aFileName) == false)
		{
			string msg = "Falta el archivo plantilla: " + dirTemplates + aFileName;
			logger.logError(msg);
			throw new TbaxException(msg);
		}

		XmlNode actual = actualXMLNodeToGetData;
		if (aNodeToGetData != null)
        {
			actual = actualXMLNodeToGetData;
		}

		// En caso de que en el ultimo for-class se ponga un processfile, se le deba de volver a asignar el valor
		// para go ahead with la iteración principal.
		actualXMLNodeToGetData = aNodeToGetData;

		string actualSang = this.actualSang;
		TbaxStringAndEncoding ret = getFileContentProcessed(dirTemplates + aFileName);
		System.Collections.Specialized.StringCollection cont = sydanoCM.getCollectionFromString(ret.contentStr);

		ret.contentStr = string.Empty;
		// The processed text is rebuilt line by line, so every line, including the last, ends with
		// "\r\n".
		foreach (string line in cont)
		{
			ret.contentStr += line + "\r\n";
		}

		actualXMLNodeToGetData = actual;

		this.actualSang = actualSang;

		return ret;
	}

	/// <summary>
	/// Entry point of IClassThatCanReplaceMacros. Cases are lowercase, so only lowercase names
	/// match here and in the private overload; "actual" reads its data from the original-case
	/// arguments. Unknown names give null.
	/// </summary>
	public string replaceMacro(object aSender, string aMacro, string aMacroOri, string[] aArgsLower, string[] aArgsOri)
	{
		switch (aMacro)
		{
			case "actual": // Sirve para obtener datos de los foreachs
				{
					return replaceActualNodeData(aArgsOri);
				}

			case "userclassnameforcode":
				{
					return model.userSpec.Attributes["nameForCode"].Value;
				}

			default:
			{
				return this.replaceMacro(aMacro, aArgsOri);
			}
		}
	}

	/// <summary>
	/// Macros fall into groups that read shared state: model and app attributes, laClase,
	/// actualRel, cxadbms, custom code, laOpW and inventories. Each group reads the node set by the
	/// most recent preparation, so a class macro in an OpW template returns data for the class
	/// prepared last.
	/// </summary>
	string replaceMacro(string aMacro, string[] aArgsOri)
	{
		switch (aMacro)
		{
			// Datos del modelo
			case "buildtoolsvers":
			{
				return model.model.Attributes["buildtools"].Value;
			}

			//	App
			case "appexename":
			{
				return model.app.Attributes["exename"].Value;
			}

			case "appid":
			{
				return model.app.Attributes["id"].Value;
			}

			case "appexepath":
			{
				// The target folder without its trailing backslash.
				return dirTarget.TrimEnd('\\');
			}

			case "appexepathfull":
			{
				// Matches the folder processFiles writes the app into: "app" normally,
				// "app_<exename>" in multi-app mode.
				if (isMultiAppMode() == false) return dirTarget + "app";

				return dirTarget + "app_" + model.app.Attributes["exename"].Value;
            }

			case "briviviolibxpath":
			{
				return model.app.Attributes["brivivioLibXPath"].Value.TrimEnd('\\');
			}

			case "pathroot":
			{
				return dirRoot;
			}

			case "apppathroot":
			{
				return model.app.Attributes["appPathRoot"].Value;
			}

			case "customername":
			{
				return model.app.Attributes["customerName"].Value;
			}

			case "appuiname":
			{
				return model.app.Attributes["name"].Value;
			}

			case "compilerpath":
			{
				return model.app.Attributes["compilerPath"].Value;
			}

			case "targetislibrary":
			{
				// Gives "true" or "false" in lowercase so the value can be used as a literal in
				// generated code; target "dll" gives "true".
				return (model.app.Attributes["target"].Value == "dll").ToString().ToLower();
			}

			case "targetisconsoleexe":
			{
				return (model.app.Attributes["target"].Value == "cexe").ToString().ToLower();
			}

			case "customreferences":
			{
				return getCustomReferencesCompilerOptions();
			}

			case "customreferences4vsproj":
			{
				return getCustomReferences4VsProj();
			}

			case "appversion":
			{
				return model.app.Attributes["version"].Value;
			}

			case "fwdisk":
			{
				string ret = model.app.Attributes["fwDisk"].Value;
				// An empty attribute gives "L"; otherwise the first character after trimming, e.g.
				// " D:" gives "D".
				if (string.IsNullOrEmpty(ret)) ret = "L";
				ret = ret.Trim().Substring(0, 1);
				return ret;
            }

			//	Class
			case "classname":
			{
				return laClase.Attributes["nameForCode"].Value;
			}

			case "classpathtoclassfilenoextension":
			{
				string idOpWRaiz = laClase.Attributes["IdOpWRaiz"].Value;
				string dirRaiz = getDirRaizFromOpWRaiz(idOpWRaiz);
				// For dirRaiz "A\B" and class Cliente this gives "classes\A\B\TCliente", with the
				// separator added by assurePath.
				return sydanoDQA.assurePath("classes\\" + dirRaiz) + "T" + laClase.Attributes["nameForCode"].Value;
			}

			case "classisderivateorrole":
			{
				return (laClase.Attributes["baseClassName"].Value != "TxpClass").ToString().ToLower();
			}

			case "classistable":
			{
				// A table class is a base class, base "TxpClass", that also names a table.
				bool ret = (laClase.Attributes["baseClassName"].Value == "TxpClass"
							&& laClase.Attributes["table"].Value.Length > 0);
				return ret.ToString().ToLower();
			}

			case "classisbase":
			{
				return (laClase.Attributes["baseClassName"].Value == "TxpClass").ToString().ToLower();
			}

			case "classnameui":
			{
				return laClase.Attributes["name"].Value;
			}

			case "classnameplural":
			{
				return laClase.Attributes["namePlural"].Value;
			}

			case "classtablename":
			{
				return laClase.Attributes["table"].Value;
			}

			case "classmodelid":
			{
				return laClase.Attributes["id"].Value;
			}

			case "classmodelidasint":
			{
				return laClase.Attributes["idAsInt"].Value; ;
			}

			case "classdbcxname":
			{
				return laClase.Attributes["dbCxName"].Value;
			}

			case "classpostspname":
			{
				return laClase.Attributes["spPostName"].Value;
			}

			case "classdeletespname":
			{
				return laClase.Attributes["spDeleteName"].Value;
			}

			case "classdescription":
			{
				XmlNodeList nodeList = laClase.SelectNodes("description");
				if (nodeList.Count > 0)
				{
					if (nodeList[0].InnerText.Length == 0) return string.Empty;
					return getValAsDescription(sydanoCM.getCollectionFromString(nodeList[0].InnerText));
				}
				else
				{
					return string.Empty;
				}
			}

			case "classbaseclassname":
			{
				string ret = laClase.Attributes["baseClassName"].Value;
				// The model's "TxpClass" base is emitted as "TbaxClass"; any other base name
				// passes through.
				if (ret.CompareTo("TxpClass") == 0) ret = "TbaxClass";
				return ret;
			}

			case "classsealedspec":
			{
				// A class is sealed unless the model marks it as having children.
				if (laClase.Attributes["hasChildren"].Value == "Si")
                {
					return string.Empty;
                }
				else
                {
					return "sealed";
				}
			}

			case "isrolofwork":
			{
				if (laClase.Attributes["rolOfWork"].Value == "Si")
                {
					return "true";
                }
				else
                {
					return "false";
				}
			}

			case "classfilter":
			{
				XmlNodeList nodeList = laClase.SelectNodes("filter");
				if (nodeList.Count > 0)
				{
					if (nodeList[0].InnerText.Length == 0) 
					{ 
						// Returns the literal text String.Empty so the generated code still
						// compiles when the filter is empty.
						return "String.Empty"; 
					}

					return getValAsFilter(sydanoCM.getCollectionFromString(nodeList[0].InnerText));
				}
				else
				{
					return "String.Empty";
				}
			}

			// ClassRelations
			case "toclassname":
			{
				return actualRel.Attributes["toClsName"].Value;
			}

			case "fromclassname":
			{
				return actualRel.Attributes["fromClsName"].Value;
			}

			case "relisrecursive":
			{
				return actualRel.Attributes["isRecursive"].Value;
			}

			case "toclassnamecamelcase":
			{
				return actualRel.Attributes["toClsNameCamelCase"].Value;
			}

			case "fromclassnamecamelcase":
			{
				string ret = actualRel.Attributes["fromClsNameCamelCase"].Value;
				// Recursive relations get the "_R" suffix on the from-class name.
				if (actualRel.Attributes["isRecursive"].Value == "true")
                {
					ret += "_R";
				}

				return ret;
			}

			case "relationkind":
			{
				return actualRel.Attributes["kind"].Value;
			}

			case "relgettbaxrelationalconfig":
			{
				return actualRel.Attributes["relCfgParentName"].Value;
			}

			case "relationpathtorelationfilenoextension":
			{
				string idOpWRaiz = actualRel.Attributes["IdOpWRaiz"].Value;
				string dirRaiz = getDirRaizFromOpWRaiz(idOpWRaiz);
				// For dirRaiz "A", to class Pedido and from class Cliente this gives
				// "classes\A\TPedido_Cliente".
				string ret = sydanoDQA.assurePath("classes\\" + dirRaiz);
				string clsTo = actualRel.Attributes["toClsName"].Value;
				string clsFrm = actualRel.Attributes["fromClsName"].Value;
				ret += "T" + clsTo + "_" + clsFrm;
				return ret;
			}

			case "relisnav":
			{
				bool ret = actualRel.Attributes["kind"].Value == "Navegación";
				return ret.ToString().ToLower();
			}

			case "cxdbmsdbms":
			{
				return cxadbms.Attributes["dbms"].Value;
			}

			case "cxbasicnetcxstring":
			case "cxbasicnetcxstring_logdb":
			{
				// Both names share one builder; the "_logdb" suffix picks the log database
				// variant.
				return getBasicNETCxString(aMacro.EndsWith("_logdb"));
			}

			case "cxdbmsservername":
			{
				string ret = cxadbms.Attributes["Servidor"].Value;
				if (ret == ".")
				{
					ret = "(local)";
				}

				return ret;
			}
			case "cxdbmsdbname":
			{
				// With no connection selected yet, the first connection is used and stays selected
				// for later connection macros.
				if (cxadbms == null)
				{
					cxadbms = model.cxadbms[0];
				}
				return cxadbms.Attributes["BaseDeDatos"].Value;
			}

			case "cxdbmsappname":
			{
				return cxadbms.Attributes["appName"].Value;
			}

			case "cxdbmsuid":
			{
				return cxadbms.Attributes["Usuario"].Value;
			}

			case "cxdbmspwd":
			{
				return cxadbms.Attributes["Contrasena"].Value;
			}
			case "cxdbmsname":
			{
				return cxadbms.Attributes["name"].Value;
			}

			case "customcodeblock":
			{
				// The first call for a file loads blocks from the previous version, overwriting
				// defaults at the same positions. Each call then returns the next block. With
				// three default blocks and an old file holding two, the calls return old 1, old 2,
				// default 3, then empty markers.
				if (this.customCodeListWithDefaults)
				{
					prepareCustomCodeList(actualFileNameOldVersion);
				}

				if (customCodeList.Count > actualCustomCodeIdx)
				{
					return customCodeList[actualCustomCodeIdx++];
				}
				else
				{
					// Empty markers use the current indentation and match regexFindCustomCode, so
					// code typed between them is picked up on the next generation.
					return "/* Custom code starts */" + "\r\n" + this.mp.currentIndentation + "/* Custom code ends */";
				}
			}

			case "customauxclassesprojinclude":
			{
				return getCustomAuxClassesProjInclude();
			}

			// OpWs
			case "idopw":
			{
				return laOpW.Attributes["id"].Value;
			}

			case "idopwcodename":
			{
				// Dots in the id become underscores, e.g. "3.1" gives "3_1".
				return laOpW.Attributes["id"].Value.Replace(".", "_");
			}

			case "opwname":
			{
				return laOpW.Attributes["name"].Value;
			}

			case "opwname4code":
			{
				return sydanoString.getStrAsValidVarNamePascalCase(laOpW.Attributes["name"].Value);
			}

			case "opwclassescomment":
			{
				return getOpWClassesComment();
			}

			case "opwclassesdef":
			{
				return getOpWClassesDef();
			}

			case "opwclassesassignation":
			{
				return getOpWClassesAssignation(laOpW);
			}

			case "opwclassestestcreation":
			{
				return getOpWClassesCreation4Test(laOpW);
			}

			case "opwpathtoopwfilenoextension":
			{
				string opwFileName = laOpW.Attributes["OpWFileName"].Value;
				string dirRaiz = getDirRaizFromOpWRaiz(opwFileName);
				string ret = sydanoDQA.assurePath("classes\\" + dirRaiz);
				string idOpW = laOpW.Attributes["id"].Value.Replace(".", "_");
				string opwName = sydanoString.getStrAsValidVarNamePascalCase(laOpW.Attributes["name"].Value);
				// The "OpW_" prefix is left out when the output path contains "\test\"; e.g.
				// "classes\A\OpW_Ventas_3_1" versus "classes\A\Ventas_3_1".
				ret += (actualFileNameTarget.IndexOf(@"\test\") > -1 ? "" : "OpW_") + opwName + "_" + idOpW;

				return ret;
			}

			case "classinventory":
			{
				return getClassInventory();
			}

			case "mainmenu":
            {
				return getMainMenu();
			}
			
			case "opwinventory":
			{
				return getOpWInventory();
			}

			case "opwinventoryv2":
			{
				return getOpWInventoryV2();
			}

			default:
			{
				// Names starting with "@" are functions; any other unknown name returns null.
				if (aMacro.StartsWith("@"))
				{
					return processFunctionInMacro(aMacro, aArgsOri:aArgsOri);
				}
				else
				{
					return null;
				}
			}
		}
	}

	/// <summary>
	/// For Oracle, ":" is appended to the server before splitting, so "db1" gives host "db1" and an
	/// empty port that becomes 1521. The database attribute must contain "SERVICE_NAME=", and the
	/// part after it with ")" trimmed is the service name. The log variant adds "LOG" and port
	/// 1522. For SQL Server, "." becomes "(local)" and the log database gets "_Log". Any other dbms
	/// gives an empty string.
	/// </summary>
	string getBasicNETCxString(bool aLogDB)
	{
		string ret = string.Empty;
		string dbms = cxadbms.Attributes["dbms"].Value;
		switch (dbms)
		{
			case "Oracle":
			{
				string[] svrs = (cxadbms.Attributes["Servidor"].Value + ":").Split(':');
				if (string.IsNullOrEmpty(svrs[1])) svrs[1] = "1521";

				string dbname = cxadbms.Attributes["BaseDeDatos"].Value;
				dbname = sydanoString.split(dbname, "SERVICE_NAME=")[1].Trim(')');
				if (aLogDB)
                {
					dbname = dbname + "LOG";
					svrs[1] = "1522";
                }

				ret = @"Data Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)"
						+ string.Format("(HOST={0})(PORT={1}))(CONNECT_DATA=(SERVICE_NAME={2})));", svrs[0], svrs[1], dbname)
					+ string.Format("User Id={0};Password={1};"
						, cxadbms.Attributes["Usuario"].Value
						, cxadbms.Attributes["Contrasena"].Value);
			}
			break;

			case "SQLServer":
			{
				string svr = cxadbms.Attributes["Servidor"].Value;
				if (svr == ".") svr = "(local)";
				
				string dbname = cxadbms.Attributes["BaseDeDatos"].Value;
				if (aLogDB)
                {
					dbname = dbname + "_Log";
                }

				ret = string.Format("server={0};", svr)
					+ string.Format("database={0};", dbname)
					+ string.Format("application name={0};", cxadbms.Attributes["appName"].Value)
					+ "Persist Security Info=False;"
					+ string.Format("uid={0};pwd={1};"
								, cxadbms.Attributes["Usuario"].Value
								, cxadbms.Attributes["Contrasena"].Value);
			}
			break;
		}

		return ret;
	}

	/// <summary>
	/// Project items: Compile entries for the z_ClsAux folder and Content entries for z_SQLScripts.
	/// </summary>
	string getCustomAuxClassesProjInclude()
	{
		string ret = string.Empty;
		ret += doIncludeDirectory("Compile", @"z_ClsAux");
		ret += doIncludeDirectory("Content", @"z_SQLScripts");
		return ret;
	}


	/// <summary>
	/// The logic or test project is picked from the output file path. The folder is looked up under
	/// act first and then under the same path in _gen~. Each file found becomes one Include line
	/// whose path starts with "classes" followed by the part of the path from the included folder
	/// on.
	/// </summary>
	string doIncludeDirectory(string aCategory, string aDir2Include)
	{
		string ret = string.Empty;
        string version = string.Empty;
        if (actualFileNameTarget.Contains(@"logic\"))
        {
			version = @"logic\";
        }
		else if (actualFileNameTarget.Contains(@"test\"))
        {
			version = @"test\";
		}

		version = dirTarget + version + @"classes\" + aDir2Include + @"\";
		if (Directory.Exists(version) == false)
        {
			version = version.Replace(@"\act\", @"\_gen~\");
        }

		if (Directory.Exists(version))
        {
			string[] files = sydanoOSFiles.getFilesInFullDir(version, "*.*");
			StringBuilder write = new StringBuilder(files.Length*500);
			foreach (string file in files)
			{
				string dir = sydanoString.getUntil(file, @"\" + aDir2Include + @"\");
				string f2write = file.Replace(dir, string.Empty);
				write.AppendLine("    <" + aCategory + " Include=\"classes" + f2write + "\" />");
			}
			ret = write.ToString();
		}

		return ret;
	}


	/// <summary>
	/// Clears the defaults flag and resets the block index even when the file is missing, so a
	/// missing old file keeps the defaults. Matches overwrite entries by position and append any
	/// extra ones; with the compat flag on, each block is passed through ProcDeCodigo first.
	/// </summary>
	void prepareCustomCodeList(string aFileName)
	{
		customCodeListWithDefaults = false;
		actualCustomCodeIdx = 0;
		if (File.Exists(aFileName) == false)
		{
			// Si no existe, pus no hay nada
			return;
		}

		int cntr = 0;
		string data = sydanoString.readStringFromFile(aFileName);
		for (Match m = regexFindCustomCode.Match(data); m.Success; m = m.NextMatch())
		{
			string custCode = processLinesOfCode4Compat ? procesaLineas4CompatEnStr(m.Value) : m.Value;
			if (customCodeList.Count <= cntr)
			{
				customCodeList.Add(custCode);
			}
			else
			{
				customCodeList[cntr] = custCode;
			}

			cntr++;
		}
	}

	string procesaLineas4CompatEnStr(string aValue)
	{
		return ProcDeCodigo.parseCodeAndReturnFinalVersion(sydanoCM.getCollectionFromString(aValue), false, processLinesOfCode4Compat);
	}

	/// <summary>
	/// Each custom reference becomes a Reference item named after the DLL file without extension,
	/// with HintPath set to its path. getUntil with "=" is applied first, the same "=" suffix that
	/// getCustomReferencesCompilerOptions reads as a copy flag.
	/// </summary>
	string getCustomReferences4VsProj()
	{
		string ret = string.Empty;
		XmlNodeList nodeList = model.app.SelectNodes("customRefs/reference");
		if (nodeList == null) return ret;

		string format = "<Reference Include=\"{0}\">" 
			+ "\r\n"
			+ @"      <HintPath>{1}</HintPath>" + "\r\n"
			+ "    </Reference>" + "\r\n";

		StringBuilder refer = new StringBuilder();
        foreach (XmlNode attr in nodeList)
        {
			string path = attr.Attributes["path"].Value;
			path = Brivivio.foundation.sydanoString.getUntil(path, "=");
			string fileName = Path.GetFileName(path);
			refer.Append(string.Format(format, Path.GetFileNameWithoutExtension(fileName), path));
		}

		return refer.ToString();
	}

	/// <summary>
	/// Each path ends in a two-character flag, and the last two characters are always removed.
	/// "C:\l\X.dll=1" is copied to the root libs folder and referenced as ".\bin\Debug\X.dll";
	/// "C:\l\Y.dll=0" is referenced as "C:\l\Y.dll".
	/// </summary>
	string getCustomReferencesCompilerOptions()
	{
		string ret = string.Empty;
		XmlNodeList nodeList = model.app.SelectNodes("customRefs/reference");
		if (nodeList == null) return ret;

		StringBuilder refs = new StringBuilder();
		foreach (XmlNode attr in nodeList)
		{
			string path = attr.Attributes["path"].Value;
			bool doLocalCopy = path.EndsWith("=1");
			path = path.Remove(path.Length - 2);
			if (doLocalCopy)
            {
				copyRefToLocalBin(path, dirRoot + @"\libs\");
				path = @".\bin\Debug\" + Path.GetFileName(path);
			}
			refs.Append(string.Format(@"/reference:""{0}""", path));
		}

		return refs.ToString();
	}

	/// <summary>
	/// A missing source is skipped without logging; the target folder is created either way.
	/// </summary>
	void copyRefToLocalBin(string aRefPath, string aCopyToPath)
    {
		sydanoOSFiles.assureDirExists(aCopyToPath);
		if (File.Exists(aRefPath))
        {
			File.Copy(aRefPath, aCopyToPath + @"\" + Path.GetFileName(aRefPath), true);
        }
	}

	/// <summary>
	/// The first class is marked "(maestro)"; each later class goes on its own "///" line at the
	/// current indentation.
	/// </summary>
	string getOpWClassesComment()
	{
		string[] classNames = laOpW.Attributes["names"].Value.Split('|');
		string ret = string.Empty;
		ret += classNames[0] + " (maestro) " + "\r\n";
		for (int i=1; i < classNames.Length; i++)
		{
			ret += this.mp.currentIndentation + "///        " + classNames[i] + "\r\n";
		}
		return ret;
	}

	/// <summary>
	/// "b_Cliente" and "_Cliente" give "Cliente", while "cli_Cliente" gives "cli"; null or empty
	/// gives an empty string.
	/// </summary>
	string doAbrevClsName(string aClsName)
	{
		if (string.IsNullOrEmpty(aClsName)) return string.Empty;

		string[] sub = aClsName.Split('_');
		if (sub[0] == "b" || sub[0].Length == 0)
		{
			return sub[1];
		}
		else
		{
			return sub[0];
		}
	}

	/// <summary>
	/// Fields are readonly except in files whose name contains "_Test.cs". "cli_Cliente" gives
	/// "private readonly Tcli_Cliente cli;". When the first class name has no abbreviation,
	/// explanatory comment text is returned instead of fields.
	/// </summary>
	string getOpWClassesDef()
	{
		string memberQualifier = actualFileNameTarget.IndexOf("_Test.cs") > -1 ? "" : "readonly";

		string[] classNames = laOpW.Attributes["names"].Value.Split('|');
		string format = "private " + memberQualifier + " T{0} {1};" + "\r\n";
		string tmp = doAbrevClsName(classNames[0]);
		if (string.IsNullOrEmpty(tmp))
        {
			return "/* El OpW es implementado manualmente y no se le ha definido clases para incluirlas en la GUI.\r\n"
				+ "Es recomendable definir roles de trabajo para usar aún en páginas manuales. */";
        }
		string ret = string.Format(format, classNames[0], tmp);
		for (int i = 1; i < classNames.Length; i++)
		{
			tmp = doAbrevClsName(classNames[i]);
			ret += this.mp.currentIndentation + string.Format(format, classNames[i], tmp);
		}
		return ret;
	}

	/// <summary>
	/// Función recursiva.  Las definiciones deben de quedar así:
	/// 							tuTabla   = new TregUsuariosCatalogosConfiguracionInicialDeTablas();                                                        tuTablaClsSel3 = new TregUsuariosCatalogosConfiguracionInicialDeTablas();
	///                             tuColumna = new TregUsuariosCatalogosConfiguracionInicialDeColumnas(); tuTabla.tuColumnaClsForEach = tuColumna;            tuColumnaForEach3 = new TregUsuariosCatalogosConfiguracionInicialDeColumnas(); tuTablaClsSel3.tuColumnaClsForEach = tuColumnaForEach3;
	///                               uTipo   = new TsdtTiposDeColumnaCatalogosParaConfiguracionInicialDeTablasSel(); tuColumna.tuTipoClsSel = uTipo;            tuTipoClsSel3  = new TsdtTiposDeColumnaCatalogosParaConfiguracionInicialDeTablasSel(); tuColumnaForEach3.tuTipoClsSel = tuTipoClsSel3;
	///                               uTabla  = new TregUsuariosCatalogosConfiguracionInicialDeTablas(); 					 				 		  tuTablaClsSel4 = new TregUsuariosCatalogosConfiguracionInicialDeTablas();
	///                             tuColumna = new TregUsuariosCatalogosConfiguracionInicialDeColumnas(); uTabla.tuColumnaClsForEach = tuColumna;             tuColumnaForEach4 = new TregUsuariosCatalogosConfiguracionInicialDeColumnas(); tuTablaClsSel4.tuColumnaClsForEach = tuColumnaForEach4;
	///                               uTipo   = new TsdtTiposDeColumnaCatalogosParaConfiguracionInicialDeTablasSel(); tuColumna.tuTipoClsSel = uTipo;            tuTipoClsSel4  = new TsdtTiposDeColumnaCatalogosParaConfiguracionInicialDeTablasSel(); tuColumnaForEach4.tuTipoClsSel = tuTipoClsSel4;
	/// </summary>
	string getOpWClassesAssignation(XmlNode aNodeWithClasesEnGUI, string aSang = null)
	{
		// Each level adds two spaces. Nested lines are also prefixed with the parser's current
		// indentation, while the first top-level line gets none because the template places it. A
		// class named "cli_Cliente" with id "5" gives "cli = opW.getClsWithId(\"5\") as
		// Tcli_Cliente;". Children are visited only when the parent has an abbreviation.
		if (aSang == null)
        {
			aSang = string.Empty;		
		}

		XmlNodeList classEnGUIList = aNodeWithClasesEnGUI.SelectNodes("classEnGUI");
		string ret = string.Empty;
		foreach (XmlNode classEnGUI in classEnGUIList)
		{
			string name = classEnGUI.Attributes["name"].Value;
			string idClass = classEnGUI.Attributes["id"].Value;
			string abrev = doAbrevClsName(name);
			if (string.IsNullOrEmpty(abrev) == false)
			{
				if (aSang.Length > 0)
				{
					ret += mp.currentIndentation; 
				}

				ret += aSang + String.Format("{0} = opW.getClsWithId(\"{1}\") as T{2};\r\n"
				, abrev
				, idClass
				, name);

				ret += getOpWClassesAssignation(classEnGUI, aSang + "  ");
			}
		}
		return ret;
	}
	
	/// <summary>
	/// Función recursiva.  Genera, por cada clase en la GUI, una línea
	/// 	abrev = new TNombreDeClase(SetupClass.theSession); //IdClass=id
	/// con las subclases indentadas, y en el primer nivel asigna dbCx de la última clase.
	/// </summary>
	string getOpWClassesCreation4Test(XmlNode aNodeWithClasesEnGUI, bool aFirstLevel=true, string aSang = null)
	{
		// dbCx takes the abbreviation of each class at this level in turn, so after the loop it
		// holds the last one, even if empty. Only the first level adds the "dbCx = <abrev>.dbCx;"
		// line, with twelve spaces of indentation, and only when that last abbreviation is not
		// empty.
		if (aSang == null)
		{
			aSang = string.Empty;
		}

		XmlNodeList classEnGUIList = aNodeWithClasesEnGUI.SelectNodes("classEnGUI");
		string ret = string.Empty;
		string dbCx = string.Empty;
		foreach (XmlNode classEnGUI in classEnGUIList)
		{
			string name = classEnGUI.Attributes["name"].Value;
			string idClass = classEnGUI.Attributes["id"].Value;
			string abrev = doAbrevClsName(name);
			dbCx = abrev;
			if (string.IsNullOrEmpty(abrev) == false)
			{
				if (aSang.Length > 0)
				{
					ret += mp.currentIndentation;
				}

				ret += aSang + String.Format("{0} = new T{2}(SetupClass.theSession); //IdClass={1}\r\n"
											, abrev
											, idClass
											, name);

				ret += getOpWClassesCreation4Test(classEnGUI, false, aSang + "  ");
			}
		}

		if (aFirstLevel && string.IsNullOrEmpty(dbCx) == false)
        {
			ret += "            dbCx = " + dbCx + ".dbCx;\r\n";
		}

		return ret;
	}

	//////////////////////////////////
	// Test
	public void testDLLs()
    {
		// Calls one foundation helper and writes two console messages; no model or generation
		// state is used.
		Console.Write(sydanoString.getStringSafeForSQL("Starts. Just testing valid assambly..."));
		Thread.Sleep(5);

		Console.Write("Ends.");
	}
}
