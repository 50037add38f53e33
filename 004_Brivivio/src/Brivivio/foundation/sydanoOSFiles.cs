/*
 * Wraps common file-system chores: deleting, emptying, copying and moving files and folder trees,
 * listing files and folders, comparing file contents, making temporary file names, converting
 * files to and from Base64, checking extensions and waiting on locked files. Most public methods
 * first check that the source folder exists and return quietly or with an empty result when it
 * does not. The emptying, moving, copying and listing helpers recurse into subfolders by calling
 * themselves, and several steps retry with short sleeps before giving up. Comparing two files and
 * comparing a file with a string both end in one shared stream comparer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Brivivio.foundation
{

	public static class sydanoOSFiles
	{
		public static void deleteFile(string aFileName)
		{
			if (File.Exists(aFileName))
			{
				File.Delete(aFileName);
			}
		}

		/// <summary>
		/// Only files directly in aDir that match aMask are removed. With aIgnoreErrors a failing
		/// file is skipped and the loop goes on; otherwise the first failure is rethrown and the
		/// later files stay.
		/// </summary>
		public static void deleteFiles(string aDir, string aMask, bool aIgnoreErrors = false)
		{
			if (!Directory.Exists(aDir))
			{
				return;
			}
			string[] aFiles = Directory.GetFiles(aDir, aMask);
			foreach (string aFileName in aFiles)
			{
				try
				{
					File.Delete(aFileName);
				}
				catch (Exception)
				{
					if (!aIgnoreErrors)
					{
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Schedules deleteFiles through sydanoThreads.runAsyncAfter with the delay in milliseconds
		/// and a label built from the folder and mask.
		/// </summary>
		public static void deleteFilesDelayed(string aDir, string aMask, int aMilliSecs, bool aIgnoreErrors)
		{
			sydanoThreads.runAsyncAfter((ThreadStart)delegate
				{
					deleteFiles(aDir, aMask, aIgnoreErrors);
				}, aMilliSecs, "Delete files delayed on " + aDir + " " + aMask);
		}

		public static void createDir(string aDir)
		{
			if (!Directory.Exists(aDir))
			{
				Directory.CreateDirectory(aDir);
			}
		}

		/// <summary>
		/// Deletes every file in the tree in parallel but leaves the folders; any exception is
		/// swallowed, so the call returns normally even when files remain.
		/// </summary>
		public static void fastEmptyDir(string aDir)
		{
			if (!Directory.Exists(aDir))
			{
				return;
			}
			IEnumerable<string> aUpdatedFilesList = Directory.EnumerateFiles(aDir, "*.*", SearchOption.AllDirectories);
			try
			{
				aUpdatedFilesList.AsParallel().ForAll(File.Delete);
			}
			catch
			{
			}
		}

		/// <summary>
		/// aDirNamesToIgnore is a semicolon-separated list of folder names checked against direct
		/// children only, since the recursive call passes none; ignored children keep their
		/// contents. With aRecursive false, only the files directly in aDir are deleted.
		/// </summary>
		public static void emptyDir(string aDir, bool aIgnoreErrors = false, bool aRecursive = true, string aDirNamesToIgnore = null)
		{
			if (!Directory.Exists(aDir))
			{
				return;
			}
			if (aRecursive)
			{
				if (aDirNamesToIgnore != null)
				{
					// The trailing semicolon lets the last name match: "bin;obj" becomes
					// "bin;obj;", and child "obj" is looked up as "obj;".
					aDirNamesToIgnore += ";";
				}
				string[] aDirs = Directory.GetDirectories(aDir);
				foreach (string theDir in aDirs)
				{
					if (aDirNamesToIgnore != null)
					{
						string aDirNameToIgnore = Path.GetFileName(theDir) + ";";
						if (aDirNamesToIgnore.IndexOf(aDirNameToIgnore) > -1)
						{
							continue;
						}
					}
					emptyDir(theDir, aIgnoreErrors);
					// Each child is emptied first, then deleting it is tried up to five times with
					// a 20 ms pause. After the fifth failure the error is rethrown, or the child
					// is left in place when aIgnoreErrors is set.
					int aRetries = 5;
					bool aLoopAgain = false;
					while (!aLoopAgain)
					{
						try
						{
							Directory.Delete(theDir, true);
							aLoopAgain = true;
						}
						catch
						{
							Thread.Sleep(20);
							aRetries--;
							if (aRetries == 0)
							{
								if (aIgnoreErrors)
								{
									aLoopAgain = true;
									continue;
								}
								else
								{
									throw;
								}
							}
						}
					}
				}
			}
			deleteFiles(aDir, "*.*", aIgnoreErrors);
		}

		/// <summary>
		/// Deletes matching files in aDir and every subfolder and returns the paths that could not
		/// be deleted; folders are kept. Returns null when aDir is missing at the start or vanishes
		/// while being listed.
		/// </summary>
		public static List<string> deleteFilesAndReportFilesWithErrors(string aDir, string aMask = "*.*")
		{
			if (!Directory.Exists(aDir))
			{
				return null;
			}
			List<string> aFilesWithErr = new List<string>();
			// retryCycleNo is shared by both listing loops and grows only after a failed attempt,
			// so failures while listing files use up the tries for listing folders; two failed
			// file listings skip both loops.
			int retryCycleNo = 0;
			if (Directory.Exists(aDir))
			{
				string[] aFiles = null;
				while (retryCycleNo < 2)
				{
					try
					{
						aFiles = Directory.GetFiles(aDir, aMask);
                        break;
					}
					catch (Exception e)
					{
						sydanoAppCfg.logError(e, "Error deleting files and reporting errors. Err listing files from: " + aDir);
						if (!Directory.Exists(aDir))
						{
							return null;
						}
						// A failed listing is logged and tried once more after half a second, as
						// long as the folder still exists.
						Thread.Sleep(500);
                    }
                    retryCycleNo++;
				} // while

				if (aFiles != null)
				{
					foreach (string theFile in aFiles)
					{
						try
						{
							File.Delete(theFile);
						}
						catch (Exception)
						{
							aFilesWithErr.Add(theFile);
						}
					}
				}
			}

			if (Directory.Exists(aDir))
			{
				string[] aDirs = null;
				while (retryCycleNo < 2)
				{
					try
					{
						aDirs = Directory.GetDirectories(aDir);
                        break;
					}
					catch (Exception e)
					{
						sydanoAppCfg.logError(e, "Error deleting files and reporting errors. Err listing directories from: " + aDir);
						if (!Directory.Exists(aDir))
						{
							return null;
						}
						Thread.Sleep(500);
					}
                    retryCycleNo++;
				}	// while

				if (aDirs != null)
				{
					foreach (string theDir in aDirs)
					{
						// Each subfolder's undeletable files are appended after those of its
						// parent.
						List<string> filesWithErrors = deleteFilesAndReportFilesWithErrors(theDir, aMask);
						aFilesWithErr.AddRange(filesWithErrors);
					}
				}
			}
			return aFilesWithErr;
		}

		/// <summary>
		/// emptyDir runs without ignoring errors, so a folder that cannot be emptied throws before
		/// the final recursive delete.
		/// </summary>
		public static void deleteDir(string aDir)
		{
			if (!Directory.Exists(aDir))
			{
				return;
			}
			emptyDir(aDir);
			Directory.Delete(aDir, true);
		}

		/// <summary>
		/// Errors during the parallel emptying are swallowed, so only the final recursive
		/// Directory.Delete can report a failure.
		/// </summary>
		public static void fastDeleteDir(string aDir)
		{
			if (!Directory.Exists(aDir))
			{
				return;
			}
			fastEmptyDir(aDir);
			Directory.Delete(aDir, true);
		}

		public static bool fileExists(string aFileName)
		{
			return File.Exists(aFileName);
		}

		/// <summary>
		/// Copies the tree under aDirOri into aDirTarget, creating the target, and records each
		/// copied source and target path in the optional lists in matching order. Without
		/// overwriting, existing target files are left alone and an existing target subfolder is
		/// skipped whole, not merged. An empty target returns before anything is created.
		/// </summary>
		public static void copyDirAndGetFiles(string aDirOri, string aDirTarget, List<string> aFilesCopiedFrom = null, List<string> aFilesCopiedTo = null, bool aOverwriteExistingFiles = true, string aDirNamesToIgnore = null)
		{
			if (!Directory.Exists(aDirOri))
			{
				return;
			}
			if (aDirTarget.Length == 0)
			{
				return;
			}
			if (!Directory.Exists(aDirTarget))
			{
				Directory.CreateDirectory(aDirTarget);
			}
			// A backslash is appended so file and folder names can be joined to the target by
			// plain concatenation.
			if (aDirTarget[aDirTarget.Length - 1] != '\\')
			{
				aDirTarget += "\\";
			}
			string[] aFiles = Directory.GetFiles(aDirOri, "*.*");
			foreach (string aFile in aFiles)
			{
				string aFileTrg = aDirTarget + Path.GetFileName(aFile);
				if (aOverwriteExistingFiles || (!File.Exists(aFileTrg)))
				{
					File.Copy(aFile, aFileTrg, true);
					if (aFilesCopiedFrom != null)
					{
						aFilesCopiedFrom.Add(aFile);
					}
					if (aFilesCopiedTo != null)
					{
						aFilesCopiedTo.Add(aFileTrg);
					}
				}
			}

			if (aDirNamesToIgnore != null)
			{
				aDirNamesToIgnore += ";";
			}
			string[] aDirs = Directory.GetDirectories(aDirOri, "*.*");
			foreach (string aDir in aDirs)
			{
				// Ignored names use the same semicolon list as emptyDir but are passed down, so
				// they apply at every depth; the extra semicolon added at each level does not stop
				// names from matching.
				if ((aDirNamesToIgnore == null) || (aDirNamesToIgnore.IndexOf(Path.GetFileName(aDir) + ";") <= -1))
				{
					string aDirTrg = aDirTarget + Path.GetFileName(aDir);
					if (aOverwriteExistingFiles || (!Directory.Exists(aDirTrg)))
					{
						copyDirAndGetFiles(aDir, aDirTrg, aFilesCopiedFrom, aFilesCopiedTo, aOverwriteExistingFiles, aDirNamesToIgnore);
					}
				}
			}

		}

		public static void copyDir(string aDirOri, string aDirTarget, bool aOverwriteExistingFiles = true, string aDirNamesToIgnore = null)
		{
			copyDirAndGetFiles(aDirOri, aDirTarget, null, null, aOverwriteExistingFiles, aDirNamesToIgnore);
		}

		/// <summary>
		/// Copies only the files directly in aDirOri that match aFilesMask; the result of
		/// sydanoDQA.assurePath is joined directly to each file name.
		/// </summary>
		public static void copyFiles(string aDirOri, string aFilesMask, string aDirTarget, bool aOverwriteExistingFiles = true)
		{
			if (!Directory.Exists(aDirTarget))
			{
				Directory.CreateDirectory(aDirTarget);
			}
			aDirTarget = sydanoDQA.assurePath(aDirTarget);

			string[] aFiles = Directory.GetFiles(aDirOri, aFilesMask);
			foreach (string aFile in aFiles)
			{
				string aFileTrg = aDirTarget + Path.GetFileName(aFile);
				if (aOverwriteExistingFiles || (!File.Exists(aFileTrg)))
				{
					File.Copy(aFile, aFileTrg, true);
				}
			}
		}

		public static string[] getFiles(string aPath)
		{
			return getFiles(aPath, "*.*");
		}

		/// <summary>
		/// Returns an empty array for a missing folder instead of throwing.
		/// </summary>
		public static string[] getFiles(string aPath, string aSearchPattern)
		{
			string[] aFiles;
			if (Directory.Exists(aPath))
			{
				aFiles = Directory.GetFiles(aPath, aSearchPattern);
			}
			else
			{
				aFiles = new string[0];
			}
			return aFiles;
		}

		public static string[] getDirs(string aPath)
		{
			if (Directory.Exists(aPath))
			{
				return getDirs(aPath, "*.*");
			}
			else
			{
				return new string[0];
			}
		}

		public static string[] getDirs(string aPath, string aSearchPattern)
		{
			if (Directory.Exists(aPath))
			{
				return Directory.GetDirectories(aPath, aSearchPattern);
			}
			else
			{
				return new string[0];
			}
		}

		/// <summary>
		/// Moves matching files from aDir into aDest, rebuilding the subfolder layout below it and
		/// replacing files already there. A source subfolder is deleted only when it ends up empty,
		/// and aDir itself is never deleted here.
		/// </summary>
		public static void moveAllFilesInDir(string aDir, string aMask, string aDest)
		{
			if (!Directory.Exists(aDir))
			{
				return;
			}
			aDest = sydanoDQA.assurePath(aDest);
			assureDirExists(aDest);
			string[] aSubDirs = Directory.GetDirectories(aDir);
			string[] aFilesWithPath = Directory.GetFiles(aDir, aMask);
			moveFiles(aFilesWithPath, aDest);
			if (aSubDirs.Length != 0)
			{
				for (int i = 0; i < aSubDirs.Length; i++)
				{
					string aDirName = Path.GetFileName(aSubDirs[i]);
					moveAllFilesInDir(aSubDirs[i], aMask, aDest + aDirName + @"\");
					// Subfolders still holding files not matching aMask are kept.
					if (!Directory.EnumerateFileSystemEntries(aSubDirs[i]).Any())
					{
						Directory.Delete(aSubDirs[i]);
					}
				}
			}
		}

		private static void moveFiles(string[] aFiles, string aDest)
		{
			if (aFiles.Length != 0)
			{
				for (int j = 0; j < aFiles.Length; j++)
				{
					// Splitting on '\\' and '/' keeps only the file name.
					string[] aArmedDir = aFiles[j].Split('\\', '/');
					// An existing target file is deleted first, because File.Move fails when the
					// destination exists.
					if (File.Exists(aDest + aArmedDir[aArmedDir.Length - 1]))
					{
						File.Delete(aDest + aArmedDir[aArmedDir.Length - 1]);
					}
					if (!Directory.Exists(aDest))
					{
						Directory.CreateDirectory(aDest);
					}
					File.Move(aFiles[j], aDest + aArmedDir[aArmedDir.Length - 1]);
				}
			}
		}

		/// <summary>
		/// Tries CreateDirectory up to five times, sleeping 500 ms between tries, and rethrows the
		/// fifth failure; an empty path returns at once.
		/// </summary>
		public static void assureDirExists(string aDir)
		{
			if (aDir.Length == 0)
			{
				return;
			}
			int aRetries = 5;
			while (aRetries > 0)
			{
				try
				{
					Directory.CreateDirectory(aDir);
				}
				catch (Exception)
				{
					aRetries--;
					if (aRetries == 0)
					{
						throw;
					}
					else
					{
						Thread.Sleep(500);
						continue;
					}
				}
				break;
			}
		}

		/// <summary>
		/// Unlike the collecting overload, this calls Directory.GetFiles directly, so a missing
		/// folder throws DirectoryNotFoundException.
		/// </summary>
		public static string[] getFilesInFullDir(string aDir, string aMask = "*.*")
		{
			return Directory.GetFiles(aDir, aMask, SearchOption.AllDirectories);
		}

		public static void getFilesInFullDir(ICollection<string> aLst, string aDir, string aMask = "*.*")
		{
			if (!Directory.Exists(aDir))
			{
				return;
			}
			string[] aSubDirs = Directory.GetDirectories(aDir);
			string[] aFilesWithPath = Directory.GetFiles(aDir, aMask);
			foreach (string theFileName in aFilesWithPath)
			{
				aLst.Add(theFileName);
			}
			if (aSubDirs.Length != 0)
			{
				foreach (string theSubDir in aSubDirs)
				{
					getFilesInFullDir(aLst, theSubDir, aMask);
				}
			}
		}

		public static List<string> getDirsInFullDir(string aDir, string aMask = "*.*")
		{
			List<string> aLst = new List<string>();
			if (!Directory.Exists(aDir))
			{
				return aLst;
			}

			getDirsInFullDir(aLst, aDir, aMask);
			return aLst;
		}

		/// <summary>
		/// aMask filters the names added at each level, but every subfolder is descended, so
		/// matches nested under non-matching folders are found too.
		/// </summary>
		public static void getDirsInFullDir(ICollection<string> aLst, string aDir, string aMask = "*.*")
		{
			if (!Directory.Exists(aDir))
			{
				return;
			}
			string[] aSubDirs = Directory.GetDirectories(aDir);
			string[] aDirsWithPath = Directory.GetDirectories(aDir, aMask);
			foreach (string theDirName in aDirsWithPath)
			{
				aLst.Add(theDirName);
			}
			if (aSubDirs.Length != 0)
			{
				for (int i = 0; i < aSubDirs.Length; i++)
				{
					getDirsInFullDir(aLst, aSubDirs[i], aMask);
				}
			}
		}

		public static string getFirstDirThatMatch(string aDir, string aMask)
		{
			string[] aDirsWithPath = Directory.GetDirectories(aDir, aMask, SearchOption.TopDirectoryOnly);
			if (aDirsWithPath.Length != 0)
			{
				return aDirsWithPath[0];
			}
			return string.Empty;
		}

		public static string getFirstFileThatMatch(string aDir, string aMask)
		{
			string[] aFilesWithPath = Directory.GetFiles(aDir, aMask, SearchOption.TopDirectoryOnly);
			if (aFilesWithPath.Length != 0)
			{
				return aFilesWithPath[0];
			}
			return string.Empty;
		}

		// Returns true if a given file contents are equal to a given string
		public static bool filesContentAreEqualToString(string aFileName, string aString)
		{
			FileInfo aFile1 = new FileInfo(aFileName);
			// The buffer size is set to the file length (at least 1); Convert.ToInt32 throws for
			// files over 2 GB.
			FileStream aFS = new FileStream(aFileName, FileMode.Open,
											FileAccess.Read, FileShare.ReadWrite,
											Math.Max(1, Convert.ToInt32(aFile1.Length)), FileOptions.SequentialScan);
			try
			{
				// The string is encoded with the encoding sydanoIO.getEncoding reports for the
				// file, so both sides are compared as bytes.
				Encoding aFileEncoding = sydanoIO.getEncoding(aFileName);
				MemoryStream aMS = new MemoryStream(aFileEncoding.GetBytes(aString));
				int aBytesToSkip;
				// Preamble sizes: 0 for ASCII, 3 for UTF-8, the encoding's own preamble length otherwise;
				// a UTF-8 file without a BOM gives a length mismatch and returns false.
				if (aFileEncoding == Encoding.ASCII)
				{
					aBytesToSkip = 0;	// Doesn't have a preamble
				}
				else if (aFileEncoding == Encoding.UTF8)
				{
					aBytesToSkip = 3;
				}
				else
				{
					aBytesToSkip = aFileEncoding.GetPreamble().Length;
				}

				// Example: a UTF-8 file with a BOM holding abc is 6 bytes, which equals 3 encoded
				// bytes plus 3 to skip.
				if ((aFile1.Length) != (aMS.Length + aBytesToSkip))
				{
					return false;
				}
				// Skip preamble if any
				if (aBytesToSkip > 0)
				{
					// The preamble bytes are read and discarded without being checked, so only the
					// content after them is compared.
					byte[] aUTF8Preamble = new byte[aBytesToSkip];
					aFS.Read(aUTF8Preamble, 0, aBytesToSkip);
				}
				// Content comparison
				bool aResult = streamsContentsAreEqual(aFS, aMS);
				return aResult;
			}
			finally
			{
				aFS.Close();
				aFS.Dispose();
			}
		}
		// Returns true if two given files are equal (if both have the same contents)
		public static bool filesAreEqual(string aFileName, string aFileName2)
		{
			FileInfo aFile1 = new FileInfo(aFileName);
			FileInfo aFile2 = new FileInfo(aFileName2);
			if (aFile1.Length != aFile2.Length)
			{
				return false;
			}
			// Two empty files of equal length return true without being opened.
			int aFileLength = Convert.ToInt32(aFile1.Length);	// Avoid casting on each loop
			if (aFileLength == 0)
			{
				return (Convert.ToInt32(aFile2.Length) == 0);
			}
			FileStream aFS1 = new FileStream(aFileName, FileMode.Open,
											FileAccess.Read, FileShare.ReadWrite,
											aFileLength, FileOptions.SequentialScan);
			FileStream aFS2 = new FileStream(aFileName2, FileMode.Open,
											FileAccess.Read, FileShare.ReadWrite,
											aFileLength, FileOptions.SequentialScan);
			try
			{
				bool aResult = streamsContentsAreEqual(aFS1, aFS2);
				return aResult;
			}
			finally
			{
				aFS1.Close(); aFS1.Dispose();
				aFS2.Close(); aFS2.Dispose();
			}
		}

		/// <summary>
		/// Reads both streams in 4096-byte blocks; returns false as soon as one pass gets different
		/// byte counts, and true when both reach the end together.
		/// </summary>
		private static bool streamsContentsAreEqual(Stream aStream1, Stream aStream2)
		{

			const int aBufferSize = 4096;
			byte[] aBuff1 = new byte[aBufferSize];
			byte[] aBuff2 = new byte[aBufferSize];
			while (true)
			{
				int aReaded1 = aStream1.Read(aBuff1, 0, aBufferSize);
				int aReaded2 = aStream2.Read(aBuff2, 0, aBufferSize);
				if (aReaded1 != aReaded2)
				{
					return false;
				}
				else if (aReaded1 == 0)
				{
					return true;
				}
				else
				{
					// Bytes are compared eight at a time as Int64 values, so a full 4096-byte
					// block takes 512 comparisons.
					int aIterations = Convert.ToInt32(Math.Ceiling(((double)aReaded1 / 8.0d)));
					for (int n = 0; n < aIterations; n++)
					{
						if (BitConverter.ToInt64(aBuff1, 8 * n) != BitConverter.ToInt64(aBuff2, 8 * n))
						{
							return false;
						}
					}
				} // while reading
			}

		}

		/// <summary>
		/// Joins aPath, a backslash, a random name and aExt, drawing again until no file has that
		/// path; the file itself is not created.
		/// </summary>
		public static string getTempFileNameInPath(string aPath, string aExt)
		{
			string aTempFileName;
			do
			{
				aTempFileName = aPath + "\\" + Path.GetRandomFileName() + aExt;
			}
			while (System.IO.File.Exists(aTempFileName));
			return aTempFileName;
		}

		private static string getTempBaseName()
		{
			string aSysTempFile = System.IO.Path.GetTempFileName();
			System.IO.File.Delete(aSysTempFile);
			return System.IO.Path.GetFileNameWithoutExtension(aSysTempFile);
		}

		public static string getTempFileName(string aExt)
		{
			// The zero-byte file that GetTempFileName creates in the system temp folder is
			// removed; only its base name is returned.
			return getTempBaseName() + aExt;
		}

		/// <summary>
		/// sydanoAppCfg.pathTemp is joined directly to the base name, so it needs to end with a
		/// separator.
		/// </summary>
		public static string getFullTempFileName(string aExt)
		{
			return sydanoAppCfg.pathTemp + getTempBaseName() + aExt;
		}

		/// <summary>
		/// Reads the whole file into one byte array; Convert.ToInt32 throws for files over 2 GB.
		/// </summary>
		public static string getFileInBase64(string aFileName)
		{
			string aBase64Str;
			// Opened for reading only, sharing reads and writes with other handles.
			using (BinaryReader br = new BinaryReader(File.Open(aFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
			{
				byte[] mbytes = br.ReadBytes(Convert.ToInt32(br.BaseStream.Length));
				aBase64Str = Convert.ToBase64String(mbytes);
			}
			return aBase64Str;
		}

		/// <summary>
		/// The existing file is deleted before the string is decoded, so invalid Base64 throws
		/// FormatException with the old file already gone.
		/// </summary>
		public static void saveFileInBinaryFromBase64String(string aFileName, string aBase64Str)
		{
			if (System.IO.File.Exists(aFileName))
			{
				System.IO.File.Delete(aFileName);
			}
			byte[] mbytes = System.Convert.FromBase64String(aBase64Str);
			using (BinaryWriter aWriter = new BinaryWriter(File.Open(aFileName, FileMode.CreateNew)))
			{
				aWriter.Write(mbytes);
			}
		}

		/// <summary>
		/// Lowercases and turns every dot into a comma, so .JPG is searched as ,jpg by substring in
		/// the configured list.
		/// </summary>
		public static bool isExtImage(string aExt)
		{
			aExt = aExt.ToLower().Replace(".", ",");
			return (sydanoDefaults.blobSpecImageExt.IndexOf(aExt) > -1);
		}

		public static bool isExtDoc(string aExt)
		{
			aExt = aExt.ToLower().Replace(".", ",");
			return (sydanoDefaults.blobSpecOfficeDoscExt.IndexOf(aExt) > -1);
		}

		public static bool isExtCompressed(string aExt)
		{
			aExt = aExt.ToLower().Replace(".", ",");
			return (sydanoDefaults.cExtensionsCompressed.IndexOf(aExt) > -1);
		} 

		/// <summary>
		/// aDir needs to end with a separator, as folder names are appended directly; each level
		/// removes its .svn and _svn folders and recurses with a trailing backslash.
		/// </summary>
		public static void deleteSubversionDirectories(string aDir)
		{
			deleteDir(aDir + ".svn");
			deleteDir(aDir + "_svn");
			string[] aDirs = Directory.GetDirectories(aDir);
			foreach (string theSubDir in aDirs)
			{
				deleteSubversionDirectories(theSubDir + "\\");
			}
		}

		/// <summary>
		/// Reports locked whenever an exclusive read open fails, including when the file is missing
		/// or access is denied.
		/// </summary>
		public static bool isFileLocked(string aFileName)
		{
			try
			{
				FileStream aStream = new FileStream(aFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None);
				aStream.Close();
				return false;
			}
			catch (Exception)
			{
				return true;
			}
		}
		
		/// <summary>
		/// Tries an exclusive open every 500 ms and returns false once aTimeoutInSecs has passed; a
		/// missing file also keeps it waiting until the timeout.
		/// </summary>
		public static bool waitUntilFileIsUnlocked(string aFileName, int aTimeoutInSecs = 60)
		{
			DateTime aStart = System.DateTime.Now;
			bool aLocked = true;
			do
			{
				try
				{
					FileStream aStream = new FileStream(aFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None);
					aStream.Close();
					aLocked = false;
				}
				catch (Exception)
				{
					System.Threading.Thread.Sleep(500);
					if ((System.DateTime.Now - aStart).TotalSeconds >= aTimeoutInSecs)
					{
						return false;
					}
				}
			}
			while (aLocked);
			return true;
		}

	}
}
