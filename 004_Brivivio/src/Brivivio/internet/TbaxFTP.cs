using System;
using System.IO;
using FluentFTP;
using System.Net.Security;
using Brivivio.foundation;

namespace Brivivio.internet
{
	//-----------------------------------------------------------------------
	public class TbaxFTP
	{
	    private readonly FtpClient ftp;
	    private Action<long, long> onTransferProgress;
	    private long               actualTotalBytes;
	    private long               actualTransferredBytes;
	    private string             remoteDir;

	    /// <summary>
	    /// Accepts "host" or "host:port", and the port defaults to 21. A non-numeric port throws
	    /// FormatException.
	    /// </summary>
	    public TbaxFTP(string aServer) {
			string[] sHY = aServer.Split(':');
			int iPuerto = 21;
			if (sHY.Length > 1)
				iPuerto = Convert.ToInt32(sHY[1]);
			ftp      = new FtpClient();
			ftp.Host = sHY[0];
			ftp.Port = iPuerto;
		}

		//---------------------------------------------------------------------
		public void open(string aUID, string aPwd) {
			ftp.Credentials          = new System.Net.NetworkCredential(aUID, aPwd);
			// Explicit mode connects in plain text, then switches to TLS before logging in.
			ftp.EncryptionMode       = FtpEncryptionMode.Explicit;
			ftp.ValidateCertificate += new FtpSslValidation(OnValidateCertificate);
			ftp.Connect();
		}

		//---------------------------------------------------------------------
		//Validar los certificados SSL en FTP
		private void OnValidateCertificate(FtpClient aControl, FtpSslValidationEventArgs aE) {
			// Only certificates without policy errors are accepted.
			aE.Accept = aE.PolicyErrors == SslPolicyErrors.None;
		}

		//---------------------------------------------------------------------
		public void close() {
			ftp.Disconnect();
		}

		//---------------------------------------------------------------------
		//http://www.firstobject.com/dn_ftpprogress.htm
		public void setOnTransferProgress(Action<long, long> aTransferProgress = null) {
			onTransferProgress = aTransferProgress;
		}

		/**
		 * If file exists it is overwritten when aOverwriteIfFileExists is true
		 * */
		//---------------------------------------------------------------------
		public void putFile(string aLocalFileName, bool aOverwriteIfFileExists = true, string aRemoteDir = null) {
			if (!String.IsNullOrEmpty(aRemoteDir)) {
				// remoteDir persists, so later calls without aRemoteDir upload to the same
				// directory.
				remoteDir = aRemoteDir;
			}

			//chdir
			if (!String.IsNullOrEmpty(remoteDir)) {
				//Esto prevee que hayan quedado mal parados por estar en otro directorio y no incluir el remoteDir
				string currDir = ftp.GetWorkingDirectory().Trim('/');
				// The server path is compared with its slashes trimmed, so a remoteDir given as
				// "/x/" never matches and the directory is changed on every call.
				if (currDir != remoteDir) {
					ftp.SetWorkingDirectory(remoteDir);
				}
			}


			FileInfo info = new FileInfo(aLocalFileName);
			actualTotalBytes       = info.Length;
			actualTransferredBytes = 0;

			bool exists = false;
			string repositoryFileName = Path.GetFileName(aLocalFileName);

			// Up to 5 attempts. Only an upload error whose message contains "File status okay;
			// about to open data connection" is retried, and any other error is rethrown at once.
			// After 5 such failures the loop ends without throwing.
			int maxTriesAction = 5;
			while (maxTriesAction > 0) {
				try {
					exists = ftp.FileExists(repositoryFileName);
					if (exists && aOverwriteIfFileExists) {
						ftp.DeleteFile(repositoryFileName);
						exists = false;
					}
				} catch (Exception e) {
					sydanoAppCfg.logError(e, "Err FTP Put File. " + e.Message);
					// Rethrows only when a delete was still pending. If the existence check itself
					// fails, exists keeps its previous value and the upload proceeds.
					if (exists && aOverwriteIfFileExists)
						throw;
				}

				try {
					if (!exists) {
						using (Stream outputStream = ftp.OpenWrite(repositoryFileName)) {
							try {
								SaveFileToStream(aLocalFileName, outputStream);
							} finally {
								outputStream.Close();
							}
						}
						// FluentFTP leaves the transfer's closing reply on the control connection: read it.
						FtpReply reply = ftp.GetReply();
						if (!reply.Success) throw new FtpCommandException(reply);
					}
					// Also reached when the file exists and overwriting is off, in which case
					// nothing is uploaded.
					maxTriesAction = 0; // Quit the loop if the operation succeeded
				} catch (Exception e) {
					//very particular case of ftp putOneFile! takes long time and iis throws an exception but if you wait, it will apper on the 
					//directory it is just a delay.
					sydanoAppCfg.logError(e, "Err FTP Put File. " + e.Message + ". Tries " + maxTriesAction +
					                      " more times.");
					if (e.Message.IndexOf("File status okay; about to open data connection") == -1)
						throw;
					maxTriesAction--;
				}
			}
		}

		//---------------------------------------------------------------------
		void SaveFileToStream(string fileFullPath, Stream stream) {
			// The whole file is held in memory before writing.
			byte[] bytes = File.ReadAllBytes(fileFullPath);
			stream.Write(bytes, 0, bytes.Length);
        }

		//---------------------------------------------------------------------
		private static FileInfo SaveStreamToFile(string fileFullPath, Stream stream) {
			FileInfo fi = null;
			// An empty stream yields null and no file is created. Reading starts at the stream's
			// current position.
			if (stream.Length > 0) {
				using (FileStream fileStream =
					File.Create(fileFullPath, (int) stream.Length)) {
					// Fill the bytes[] array with the stream data
					byte[] bytesInStream = new byte[stream.Length];
					stream.Read(bytesInStream, 0, bytesInStream.Length);

					// Use FileStream object to write to the specified file
					fileStream.Write(bytesInStream, 0, bytesInStream.Length);
					fi = new FileInfo(fileFullPath);
				}
			}
			return fi;
		}

		//---------------------------------------------------------------------
		public void changeDir(string aRemoteDir) {
			remoteDir = aRemoteDir;
			ftp.SetWorkingDirectory(remoteDir);
		}

		//---------------------------------------------------------------------
		public bool directoryExists(string aRemoteDir) {
			return ftp.DirectoryExists(aRemoteDir);
		}

		//---------------------------------------------------------------------
		public bool fileExists(string aRemoteFile) {
			return ftp.FileExists(aRemoteFile);
		}

		//---------------------------------------------------------------------
		public void createDir(string aRemoteDir) {
			ftp.CreateDirectory(aRemoteDir);
		}
	}
}
