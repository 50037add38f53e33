namespace Brivivio.Foundation
{
    using System;
    using System.IO;
    using System.Security;
    using System.Data.Odbc;
    using System.Web.UI;

    /// <summary>
    /// xpIOManager has some static methods for file(s) manipulation
    /// </summary>
    public sealed class xpIOManager
    {
        static xpIOManager()
        {
        }

        private xpIOManager(){}

        #region File(s) Manipulation
        /// <summary>
        /// Replaces any existing file; CreateNew would throw if the delete above had not run first.
        /// </summary>
        public static void SaveToFile(string aFileName, byte[] aByteArray)
        {
            if (File.Exists(aFileName))
                File.Delete(aFileName);
            using (FileStream fs = new FileStream(aFileName, FileMode.CreateNew))
            {
                using (BinaryWriter binary = new BinaryWriter(fs))
                {
                    binary.Write(aByteArray);
                    binary.Close();
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// Dado un filename with path completo, lee el archivo y lo devuelve en un ByteArray
        /// </summary>
        /// <param name="aFileName">el FileName with complete path</param>
        /// <returns>Arreglo de la informacion binaria del archivo</returns>
        public static byte[] ReadFromFileBinary(string aFileName)
        {
            // Returns null for a missing file instead of throwing. Files over 2 GB overflow
            // Convert.ToInt32.
            if (!File.Exists(aFileName))
                return (null);
            FileInfo theFi = new FileInfo(aFileName);
            using (FileStream fs = new FileStream(aFileName, FileMode.Open, FileAccess.Read))
            {
                BinaryReader br = new BinaryReader(fs);
                byte[] aArray = br.ReadBytes(Convert.ToInt32(theFi.Length));
                br.Close();
                return aArray;
            }
        }
        #endregion
    }
}
