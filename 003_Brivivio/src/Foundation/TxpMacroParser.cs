/*
 * Replaces %%name%% macros in a string with values looked up from several sources. ReplaceMacros
 * runs two regex passes and hands each match to ReplaceMacro. ReplaceMacro tries fixed names such
 * as date and path macros first, then prefix:value forms, then handlers registered by name, then
 * GetAttrValue, and finally a default handler. GetAttrValue searches the current class, the user,
 * a named class or detail class, declared data sets and a supplied DataRow, and returns the marker
 * "----NO----" when nothing matches. The class, user and resource manager come from the
 * constructor or the Set methods. OpenDeclaredDataSets expands each data set's SQL through the
 * quote-doubling variant and then opens it.
 */
namespace Brivivio.Foundation
{
    using Brivivio.BusinessMetaObjects;
    using Brivivio.Reports;
    using System;
    using System.Collections;
    using System.Data;
    using System.Text.RegularExpressions;
    using System.Web;

    /// <summary>
    /// Summary description for xpMacroParser.
    /// </summary>
    public sealed class TxpMacroParser
    {
        /// <summary>
        /// Maps a macro name, with its original case and without the % signs, to its handler;
        /// RegisterMacro fills it.
        /// </summary>
        private Hashtable MacrosReplacements; 
        private TxpClass TheClass;
        private TxpUser TheUser;
        /// <summary>
        /// Called with the owner and the macro name when no other source produced a value.
        /// </summary>
        private MethodToGetAStringToReplaceAMacro DefaultReplaceMethod;
        /// <summary>
        /// Passed as the first argument to every registered and default handler.
        /// </summary>
        private object Owner;
        /// <summary>
        /// Lookups lower-case the name, so an entry is only found if its key is lower case.
        /// </summary>
        private Hashtable DeclaredDataSets;
        private TxpResourceManager ResManager;
        /// <summary>
        /// Last fallback source: a column whose name equals the whole macro text.
        /// </summary>
        private DataRow datarow = null;

        public TxpMacroParser(object aOwner)
        {
            Owner = aOwner;
            // An owner that is a TxpClass also supplies the user and resource manager through
            // SetAClass.
            if (Owner is TxpClass)
               SetAClass(Owner as TxpClass);
            MacrosReplacements = new Hashtable();
        }

        #region Replacements logic
        #region Core of replace
        /// <summary>
        /// Primero se buscan los macros definidos por el programador en MacrosReplacements, sino entonces se busca 
        /// en los valores del nombre del atributo mismo, y en su defecto se lanza un exception
        /// </summary>
        /// <param name="aStr">string to replace macros</param>
        public void ReplaceMacros(ref string aStr)
        {
            // 1) %% +  %%
            Regex r = new Regex("%%[A-Z][A-Z0-9]*[^%]*(.*?)%%");
            // The first pass only takes macros whose name starts with an upper-case letter. The
            // second pass takes every remaining %%...%% span, including lower-case ones such as
            // %%date%%. A value inserted by the first pass that itself holds a macro is expanded
            // again by the second.
            aStr = r.Replace(aStr, new MatchEvaluator(this.ReplaceMacro));
            // 2) %% + cualquier + %%
            r = new Regex(@"%%.+?%%");
            aStr = r.Replace(aStr, new MatchEvaluator(this.ReplaceMacro));
        }

        private string ReplaceMacro(Match m)
        {
            // All % signs are stripped and the name is lower-cased, so %%NOW%% and %%now%% both
            // reach this switch. These fixed names take precedence over registered handlers.
            switch (m.ToString().Replace("%", "").ToLower())
            {
                // Day, abbreviated month and four-digit year, then the short time, using the
                // current culture.
                case "now" : return DateTime.Now.ToString("dd/MMM/yyyy") + " " + DateTime.Now.ToShortTimeString();
                case "date": return DateTime.Now.ToShortDateString();
                case "time": return DateTime.Now.ToShortTimeString();

                case "applicationurl": return xpApp.PathSiteVirtual; 
                case "pathextrasvirtual": return xpApp.PathExtrasVirtual; 
                case "pathusertheme" : return TheUser.ThemePath; 
                case "pathsitecontent" : return xpApp.PathSiteContent; 
                case "pathsitecontentvirtual" : return xpApp.PathSiteContentVirtual; 
                case "pathclientscriptsvirtual" : if (TheUser != null) return TheUser.PathClientScriptsVirtual; else throw new Exception("TxpMacroParser: TheUser is not set.");
                case "theuser.iduser" : if (TheUser != null) return TheUser.IdUser; else throw new Exception("TxpMacroParser: TheUser is not set.");
            }
            string aMacroValue = "", 
                  aMacro = m.ToString().Replace("%", "");
            // The prefix before the colon is matched in lower case, while the value part keeps its
            // case; for example %%rs:Title%% reads resource "Title". Other prefixes fall through
            // to the normal lookup with the whole name.
            if (aMacro.IndexOf(":") > -1)
            {
                string[] aParts = aMacro.ToLower().Split(':');
                string[] aValParts = aMacro.Split(':');
                if (aParts[0] == "loadfilefromsitecontent")
                {
                    string aContent = String.Empty;
                    // A missing file gives an empty string instead of an error.
                    if (System.IO.File.Exists(xpApp.PathSiteContent + "\\" + aValParts[1]))
                        aContent = xpString.ReadStringFromFile(xpApp.PathSiteContent + "\\" + aValParts[1]);
                    return aContent;
                }
                if (aParts[0] == "rs")
                {
                    // With no resource manager set, the macro becomes empty.
                    if (ResManager != null)
                        return ResManager.GetString(aValParts[1]);
                    return string.Empty;
                }
            }
            // Registered handlers are matched on the exact-case macro text; any other name goes to
            // GetAttrValue.
            if (MacrosReplacements.ContainsKey(aMacro))
                 aMacroValue = (MacrosReplacements[aMacro] as MethodToGetAStringToReplaceAMacro).Invoke(Owner, aMacro);
            else aMacroValue = GetAttrValue(aMacro); // Find in general fields
            // "----NO----" is the not-found marker. The default handler gets one try, and if it
            // also returns the marker, the text becomes "--NO VALUE FOR MACRO: " plus the name.
            if (aMacroValue == "----NO----" && DefaultReplaceMethod != null)
                aMacroValue = DefaultReplaceMethod.Invoke(Owner, aMacro);
            if (aMacroValue == "----NO----")
                aMacroValue = "--NO VALUE FOR MACRO: " + aMacro;
            return aMacroValue;
        }

        /// <summary>
        /// A null class leaves the previous user and resource manager in place.
        /// </summary>
        public void SetAClass(TxpClass aClass)
        {
            TheClass = aClass;
            if (TheClass != null)
            {
                TheUser = TheClass.TheUser;
                ResManager = TheUser.ResManager;
            }
        }

        public void SetAUser(TxpUser aUser)
        {
            TheUser = aUser;
            // The resource manager is read from the user, so aUser must not be null.
            ResManager = TheUser.ResManager;
        }

        public void ClearMacroRegister()
        {
            MacrosReplacements.Clear();
        }
        #endregion

        #region Register functions for macros
        public void RegisterMacro(string aMacroName, MethodToGetAStringToReplaceAMacro aMethodToReplaceAMacro)
        {
            // The exact name "Default" sets the fallback handler. Any other name is added to the
            // table, where Hashtable.Add throws if that name is already registered.
            if (aMacroName == "Default")
                this.RegisterDefaultReplacementMethod(aMethodToReplaceAMacro);
            else MacrosReplacements.Add(aMacroName, aMethodToReplaceAMacro);
        }

        public void RegisterDefaultReplacementMethod(MethodToGetAStringToReplaceAMacro aDefaultMethodToReplaceAMacro)
        {
            DefaultReplaceMethod = aDefaultMethodToReplaceAMacro;
        }
        #endregion

        #region Methods for evaluating macros
        /// <summary>
        /// Dado un nombre de un field busca en el collection de attributos, y devuelve su value
        /// </summary>
        /// <param name="aMacro"></param>
        /// <returns>El value del field con nombre aMacro, "----NO----" si no lo encuentra</returns>
        private string GetAttrValue(string aMacro)
        {
            TxpAttribute attr;
            if (TheClass != null)
            {
                // A macro equal to an attribute name of the current class returns that attribute
                // as a string.
                attr = TheClass[aMacro];
                if (attr != null)
                    return attr.AsString;
            }
            // Dotted forms handled below: theuser.field, Class.Field with an optional method,
            // Field.Method on the current class, and DataSet.Field with an optional method.
            string[] aFieldValue = aMacro.Split('.');
            if (aFieldValue.Length > 1)
            {
                if (aFieldValue[0].ToLower() == "theuser")
                {
                    switch (aFieldValue[1].ToLower())
                    {
                        case "iduser" : return TheUser.IdUser;
                        case "idrol" : return TheUser.IdRol;
                        case "fullname": return TheUser.FirstName + ' ' + TheUser.LastName;
                    }
                    // Other theuser fields are read from the user's model instance when it has
                    // them; otherwise the search goes on.
                    if (TheUser.ModelInstance[aFieldValue[1]] != null)
                        return TheUser.ModelInstance.FieldValue(aFieldValue[1], "");
                }
                string theClassName = aFieldValue[0];
                // A leading ! swaps "1" and "0" in the result and leaves other values unchanged;
                // for example, with field Closed equal to 1, %%!Order.Closed%% gives 0.
                bool lNeedsToInvert = theClassName.StartsWith("!");
                if (lNeedsToInvert)
                    theClassName = theClassName.Replace("!", ""); 
                TxpClass aClass              = GetClassInstance(theClassName);
                string aSpecificMethod       = "AsString",
                       aSpecificFieldName    = aFieldValue[1];
                // A named class that lacks the field is dropped, so the current class is tried
                // instead.
                if (aClass != null && aClass.FieldByName(aSpecificFieldName) == null)
                    aClass = null;
                // Without a matching class, the first part is read as a field of the current class
                // and the second as the method name. With a matching class, an optional third part
                // names the method, and AsString is the default.
                if (aClass == null)
                {
                    aClass = TheClass;
                    aSpecificFieldName = theClassName;
                    if (aFieldValue.Length > 1)
                        aSpecificMethod = aFieldValue[1];
                }
                else if (aFieldValue.Length > 2)
                    aSpecificMethod = aFieldValue[2];
                if (aClass != null && aClass[aSpecificFieldName] != null)
                {
                    string anotherValue = aClass.FieldValue(aSpecificFieldName, aSpecificMethod);
                    if (lNeedsToInvert)
                    {
                        if (anotherValue == "1")
                           anotherValue = "0";
                        else if (anotherValue == "0")
                           anotherValue = "1";
                    }
                    return anotherValue;
                }
            }
            if (DeclaredDataSets != null)
            {
                // The first dotted part, lower-cased, selects the data set.
                TxpDeclaredDataSet aDeclaredDataSet = (TxpDeclaredDataSet) DeclaredDataSets[aFieldValue[0].ToLower()];
                // A dataset is opened when a macro first reads it, so a dataset whose SQL reads
                // another one's field opens after it.
                if (aDeclaredDataSet != null && !aDeclaredDataSet.Active)
                    aDeclaredDataSet.Refresh();
                if (aDeclaredDataSet != null && aDeclaredDataSet.Active)
                {
                    attr = aDeclaredDataSet.FieldByName(aFieldValue[1]);
                    if (attr != null)
                    {
                        // A third part names the value method; otherwise AsString is used.
                        if (aFieldValue.Length > 2)
                           return attr.FieldValue(aFieldValue[2], "-");
                        else
                           return attr.FieldValue("AsString", "-");
                    }
                }
            }
            // Buscar el LTE en las relaciones en el modelo del objeto
            if (TheClass != null)
            {
                // Spaces are removed and the name is lower-cased, so "Order Date" looks up
                // "orderdate".
                string aLTEFieldName = aMacro.Replace(" ", string.Empty).Trim().ToLower();
                attr = TheClass[aLTEFieldName];
                if (attr != null)
                {
                    return attr.FieldValue("AsString", "-");
                }
            }
            // IndexOf returns -1 when the row's table has no such column, so a missing column
            // falls through to the marker.
            if (datarow != null && datarow.Table.Columns.IndexOf(aMacro) > -1)
                return xpString.ToString(datarow[aMacro]);
            return "----NO----";
        }
        #endregion
        #endregion

        #region Class methods
        /// <summary>
        /// Compares without regard to case, first against the current class's NameForCode, then
        /// against each detail class from DetailLinks in enumeration order. Returns null when
        /// nothing matches or no class is set.
        /// </summary>
        public TxpClass GetClassInstance(string aName)
        {
            if (TheClass == null)
                return null;
            if (string.Compare(aName, TheClass.NameForCode, true) == 0)
                return TheClass;
            System.Collections.IDictionaryEnumerator enumerator = TheClass.DetailLinks.GetEnumerator();
            while (enumerator.MoveNext())
                if (string.Compare(aName, ((TxpMDLink)enumerator.Value).Detail.NameForCode, true) == 0)
                    return ((TxpMDLink)enumerator.Value).Detail;
            return null;
        }

        public void SetDeclaredDataSets(Hashtable aDeclaredDataSets)
        {
            DeclaredDataSets = aDeclaredDataSets;
        }

        public void OpenDeclaredDataSets()
        {
            // SetDeclaredDataSets must be called first; the table's enumeration order decides
            // which data set is expanded and opened first.
            System.Collections.IDictionaryEnumerator enumerator = DeclaredDataSets.GetEnumerator();
            while (enumerator.MoveNext())
            {
                TxpDeclaredDataSet aDDS = (TxpDeclaredDataSet) enumerator.Value;
                // SQL is passed by ref, so it must be a field; the expanded text replaces it
                // before Open runs.
                ReplaceMacrosForSql(ref aDDS.SQL);
                aDDS.Open();
            }
        }

        /// <summary>
        /// ReplaceMacros for SQL text: a macro that stands between quotes gets its value with the
        /// quotes doubled, so it stays one SQL string.
        /// </summary>
        public void ReplaceMacrosForSql(ref string aStr)
        {
            // The lookbehind and lookahead require a quote right before and right after, so only
            // '%%Name%%' gets its quotes doubled; for example, O'Hara becomes O''Hara. All other
            // macros are left to ReplaceMacros without escaping.
            aStr = new Regex(@"(?<=')%%[^%']+?%%(?=')").Replace(aStr, new MatchEvaluator(this.ReplaceMacroForSql));
            ReplaceMacros(ref aStr);
        }

        private string ReplaceMacroForSql(Match m)
        {
            string aValue = ReplaceMacro(m);
            // A null value passes through unchanged.
            return aValue == null ? aValue : aValue.Replace("'", "''");
        }

        public TxpDeclaredDataSet GetDeclaredDataSets(string aName)
        {
            // Looks up by the lower-cased name; returns null when the name is missing or the entry
            // is not a TxpDeclaredDataSet.
            return DeclaredDataSets[aName.ToLower()] as TxpDeclaredDataSet; 
        }

        public void SetResourceManager(TxpResourceManager aResManager)
        {
            ResManager = aResManager;
        }

        public void SetDataRow(DataRow aRow)
        {
            datarow = aRow;
        }
        #endregion
    }
}
