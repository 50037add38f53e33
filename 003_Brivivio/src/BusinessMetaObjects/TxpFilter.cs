/*
 * Reads a filter definition from a text file and turns each line into a field condition or a
 * grouping or logic token, then writes them as one bracketed WHERE clause through a TxpSQLBuilder.
 * A TxpFilter adds itself to its class's Filters list when built and removes itself in Delete.
 * Lines starts empty, so AddConditions and GetForRebuildInIU produce nothing until LoadFilterData
 * has run. Each TxpFilterCondition looks up its field in the owning filter's class to qualify the
 * column and format the value.
 */
using System;
using System.Collections;
using Brivivio.Foundation;
using Brivivio.DAL;
using Brivivio.BusinessMetaObjects;
namespace Brivivio.BusinessMetaObjects {
    public class TxpFilter {
        public    string           Name;
        public    TxpClass         TheClass;
        public    string           OriText;
        private   ArrayList        Lines;

        public TxpFilter(TxpClass aClass) {
            this.TheClass = aClass; 
            this.Name     = "Filter";
            this.TheClass.Filters.Add(this);
            Lines = new ArrayList();
            return;
        }
        public void Delete() {
            this.TheClass.Filters.Remove(this);
        }
        public void LoadFilterData(string aFileName) {
            string Text = xpString.ReadStringFromFile(aFileName);
            // Newlines become '@', so the text before the first '@' is taken as Name and the rest
            // is split into one condition per line; Trim in the condition constructor drops any
            // leftover carriage returns.
            Text        = Text.Replace("\n","@");
            Name        = xpString.GetToken( ref Text, "", "@");
            OriText     = Text;
            string[] lines = Text.Split(new Char [] {'@'});
            Lines.Clear();
            for (int i=0; i < lines.Length; i++) {
                Lines.Add(new TxpFilterCondition(this, lines[i]));
            }
        }
        public void AddConditions(TxpSQLBuilder sqlB) {
            if ( Lines.Count == 0) {
                return;
            }
            sqlB.AddWHERECondition("(");
            for (int i=0; i < Lines.Count; i++) {
                sqlB.AddWHERECondition("    " + ((TxpFilterCondition)Lines[i]).GetAsWHERECondition());
                // AND is added only after a field condition that is followed by another condition,
                // "(" or NOT; after ")" or OR nothing is added, so the lines "[A] = 1", "OR", "[B]
                // = 2" give "(X.A = 1)", "OR", "(X.B = 2)".
                if (i < Lines.Count - 1) {
                    if (((TxpFilterCondition)Lines[i]).IsCondition()) {
                        if (((TxpFilterCondition)Lines[i+1]).IsCondition() ||
                            ((TxpFilterCondition)Lines[i+1]).IsBeginGroup() ||
                            ((TxpFilterCondition)Lines[i+1]).IsNOT()) {
                            sqlB.AddWHERECondition("    AND");
                        }
                    }
                }
            }
            sqlB.AddWHERECondition(")");
        }
        public string GetForRebuildInIU() {
            string result = "";
            foreach (TxpFilterCondition cd in Lines) {
                // Every condition is written as "field:oper:value" followed by "~", the last one
                // included.
                result += cd.GetAsSerialized() + "~";
            }
            return result;
        }
    }
    public class TxpFilterCondition {
        public  TxpFilter     Filter;
        public  TxpAttribute  Attr;
        public  string        FieldName;
        public  string        Oper;
        public  string        Value;
        public TxpFilterCondition(TxpFilter aFilter, string aTextSpec) {
            this.Filter = aFilter;
            aTextSpec   = aTextSpec.Trim();
            FieldName   = "";
            Value       = "";
            // Grouping and logic tokens leave FieldName empty, so IsCondition reports false for
            // them.
            if (   aTextSpec == "("
                || aTextSpec == ")"
                || aTextSpec == "OR"
                || aTextSpec == "NOT") {
                Oper = aTextSpec;
                return;
            }
            // Collapses double spaces in one pass so that the operator can be read as the token
            // between single spaces.
            aTextSpec   = aTextSpec.Replace("  ", " ");
            FieldName   = xpString.GetToken( ref aTextSpec, "[", "]");
            Oper        = xpString.GetToken( ref aTextSpec, " ", " ");
            Attr        = Filter.TheClass.FieldByName(FieldName);
            // If the field is not found, Value stays empty and FieldName keeps the text that was
            // written.
            if (Attr != null) {
                FieldName   = Attr.FieldName;
                if (Attr.DBTypeAsStr == "varchar") {
                    // Text values are quoted, with any inner quote doubled, so O'Neil becomes
                    // 'O''Neil'.
                    Value  = "'" + aTextSpec.Replace("'","''") + "'";
                } else { 
                    Value = aTextSpec;
                }
            }
        }
        public bool IsCondition() {
            return (FieldName != "");
        }
        public bool IsOR() {
            return Oper == "OR";
        }
        public bool IsNOT() {
            return Oper == "NOT";
        }
        public bool IsBeginGroup() {
            return Oper == "(";
        }
        public bool IsCloseGroup() {
            return Oper == ")";
        }
        public string GetAsWHERECondition() {
            string result = "";
            string lValue = Value;
            if (this.IsCondition()) {
                // "PARECIDO.A" in any case becomes LIKE; every other operator is passed through
                // unchanged.
                if (Oper.ToUpper() == "PARECIDO.A") {
                    result = "LIKE";
                } else {
                    result = Oper;
                }
                // Plain fields are qualified with the class's NameForCode, and date values are
                // converted through the class's SQL builder. Relational fields instead compare
                // against the first nominal field of the related instance, using the raw Value.
                if (Attr.SmartType != TiSmartType.Relational) {
                    if (Attr.SmartType == TiSmartType.Date || Attr.SmartType == TiSmartType.DateTime) {
                       lValue = Filter.TheClass.SQLBuilder.GetDateTime4SQL(xpDate.StringToDate(Value));
                    }
                    result = string.Format("({0}.{1} {2} {3})",
                                 Filter.TheClass.NameForCode,
                                 FieldName,
                                 result,
                                 lValue);
                } else {
                    result = string.Format("({0}.{1} {2} {3})",
                                 this.Attr.RelationalInstance.NameForCode,
                                 ((TxpAttribute)Attr.RelationalInstance.NominalFields[0]).FieldName,
                                 result,
                                 Value);
                }
            } else if (Oper.ToUpper() == "O") {
                result = "OR";
            } else if (Oper.ToUpper() == "NO") {
                result = "NOT";
            } else if (Oper.ToUpper() == "QUE NO CONTENGA LOS QUE CUMPLAN CON") {
                result = "NOT";
            } else {
                result = Oper;
            }
            return result;
        }
        public string GetAsSerialized() {
            string result = FieldName + ":" + Oper + ":" + Value;
            return result;
        }
    }
}
