namespace Brivivio.compress {
	using System.IO;
	using Ionic.Zip;
	using Brivivio.foundation;

	/// <summary>Zip files, through DotNetZip.</summary>
	public static class sydanoCompress {
		/// <summary>Zips the whole folder aDir into aZipFile (replaced when it exists); the entries sit
		/// under aDirInArchive ("" for the root of the archive).</summary>
		public static void zipDirectory(string aZipFile, string aDir, string aDirInArchive) {
			string dirInArchive = (aDirInArchive ?? string.Empty).Replace('\\', '/').Trim('/');
			string zipDir = Path.GetDirectoryName(aZipFile);
			if (!string.IsNullOrEmpty(zipDir)) sydanoOSFiles.assureDirExists(zipDir);
			if (File.Exists(aZipFile)) File.Delete(aZipFile);
			using (ZipFile zip = new ZipFile()) {
				zip.AddDirectory(aDir, dirInArchive);
				zip.Save(aZipFile);
			}
		}
	}
}
