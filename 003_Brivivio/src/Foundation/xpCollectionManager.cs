namespace Brivivio.Foundation
{
    using System;
    using System.Collections;
    using System.Collections.Specialized;
    using Brivivio.foundation;

    /// <summary>
    /// xpCollectionManager carga y guarda colecciones en archivos de texto:
    /// Hashtable = lineas "llave=valor" (se parte en el primer '=', las lineas ';' son comentarios),
    /// StringCollection / ArrayList = una linea por elemento.
    /// Los archivos se leen como el resto del framework (xpString.ReadStringFromFile) y se escriben
    /// con sydanoCM / sydanoIO de Brivivio.Bax.
    /// Solo metodos estaticos
    /// </summary>
    public sealed class xpCollectionManager
    {
        private xpCollectionManager(){}

        #region Loaders
        /// <summary>
        /// Adds the file's keys to aTable (existing keys are overwritten); a missing file adds nothing.
        /// </summary>
        public static void LoadFromFile(Hashtable aTable, string aFileName)
        {
            foreach (string line in ReadLines(aFileName))
            {
                if (line.StartsWith(";"))
                    continue;
                int i = line.IndexOf('=');
                if (i > 0)
                    aTable[line.Substring(0, i).Trim()] = line.Substring(i + 1);
            }
        }

        /// <summary>
        /// Every line in order: blank and ';' lines are kept, so line i stays at index i.
        /// </summary>
        public static void LoadFromFile(StringCollection aCol, string aFileName)
        {
            foreach (string line in ReadLines(aFileName))
                aCol.Add(line);
        }

        public static void LoadFromFile(ArrayList aList, string aFileName)
        {
            aList.AddRange(ReadLines(aFileName));
        }

        private static string[] ReadLines(string aFileName)
        {
            string data = xpString.ReadStringFromFile(aFileName);
            if (data.Length == 0)
                return new string[0];
            string[] lines = data.Replace("\r\n", "\n").Split('\n');
            // A final line break does not make one more, empty line.
            if (lines[lines.Length - 1].Length == 0)
                Array.Resize(ref lines, lines.Length - 1);
            return lines;
        }
        #endregion

        #region Savers
        /// <summary>
        /// Writes "key=value" lines, replacing the file (its folder is created when missing).
        /// </summary>
        public static void SaveToFile(TxpUser aUser, Hashtable aTable, string aFileName)
        {
            sydanoCM.saveToFile(aTable, aFileName);
        }

        /// <summary>
        /// Writes one line per item, replacing the file.
        /// </summary>
        public static void SaveToFile(TxpUser aUser, ArrayList aList, string aFileName)
        {
            sydanoIO.saveToFile(aFileName, aList);
        }
        #endregion

        #region From strings
        /// <summary>
        /// "key=value&amp;key=value..." (a query string, as TxpOpWData.CallerParam holds) into a
        /// Hashtable (see xpString.ToHashtable).
        /// </summary>
        public static Hashtable GetHashtableFromString(string aStr)
        {
            return GetHashtableFromString(aStr, '&');
        }

        public static Hashtable GetHashtableFromString(string aStr, char aSep)
        {
            return xpString.ToHashtable(aStr, aSep.ToString());
        }
        #endregion
    }
}
