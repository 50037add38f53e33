using System;
using System.Collections;
using Brivivio.DAL;
using Brivivio.Foundation;

namespace Brivivio.BusinessMetaObjects
{
	//========================================================
	#region TxpMDLink
	public class TxpMDLink
	{
		// Master:	Detail				Opers	ColsMaster					ColsDetail					  Values
		// e1:		si-valaut-docser	=		si-valaut.Expediente		si-valaut-docser.Expediente   ""
		// e2:		si-valaut-docser	=		si-valaut.IdTipoDocumento   si-valaut-docser.Serie		  "1"
		public TxpClass		Master;
		public TxpClass		Detail;
		public ArrayList	ColsMaster;
		public ArrayList	Opers;
		public ArrayList	ColsDetail;
		public ArrayList	Values;
		public bool			IsFromNav;

		//--------------------------------------------------
		//  Metodos
		//--------------------------------------------------
		public TxpMDLink(TxpClass aMaster, TxpClass aDetail, string aConditions)
		{
			Master		= aMaster;
			Detail		= aDetail;
			ColsMaster	= new ArrayList();
			Opers		= new ArrayList();
			ColsDetail	= new ArrayList();
			Values		= new ArrayList();
            // The format is ';'-separated "detailField.oper.masterFieldOrValue" entries, or
            // "detailField.IS NULL". "NAV" alone skips parsing and leaves no conditions. A "Nav:"
            // prefix sets IsFromNav. The four lists stay parallel, with one entry per condition.
            if (aConditions != "NAV")
            {
                this.IsFromNav = aConditions.StartsWith("Nav:");
                if (this.IsFromNav)
                {
                    aConditions = aConditions.Replace("Nav:","");
                }
                string[] arConds = aConditions.Split(new Char [] {';'});
                object Col;
                foreach(string s in arConds)
                {
                    if (s != "")
                    {
                        string[] arCond = s.Split(new Char [] {'.'});
                        if (String.Compare(arCond[1],"IS NULL",true)==0)
                        {// En este caso no hay columna de Master ni valor.
                            ColsDetail.Add(Detail.FieldByName(arCond[0]));
                            Opers.Add("IS NULL");
                            ColsMaster.Add(null);
                            Values.Add("");
                        }
                        else
                        {
                            Col = Detail.FieldByName(arCond[0]);
                            ColsDetail.Add(Col);
                            Opers.Add(arCond[1]);
                            Col = Master.FieldByName(arCond[2]);
                            ColsMaster.Add(Col);
                            // When arCond[2] names no master field it is kept as a literal value.
                            if (Col != null)
                            {
                                Values.Add(null);
                            }
                            else
                            {
                                Values.Add(arCond[2]);
                            }
                        }
                    }
                }
            }
		}
		//--------------------------------------------------
		public string GetMasterCondition(string IdMaster)
		{
			string result = "";
			if (this.IsFromNav)
			{
				// Loads the master record so that each master field supplies its current value.
				Master.LoadRecord(IdMaster);
				int j = 0;
				foreach (TxpAttribute Col in ColsDetail)
				{
					result += "("+Col.TheClass.NameForCode+"."+Col.FieldName+" "+Opers[j]+" ";
					if (ColsMaster[j] != null)
					{	// El valor que se compara en la condicion es campo, asi que se usa la 
						// version funcionalmente equivalente de GetValue4SQLWHERE
						result += ((TxpAttribute)ColsMaster[j]).GetValue4SQLWHERE()+")\n";
					}
					else
					{	// El valor que se compara en la condicion es valor que se escribio en el .vbs
						result += Values[j]+")\n";
					}
					result += " AND \n";
					j++;
				}
			}
			else
			{
				// The i-th part of IdMaster replaces the i-th condition's value. Conditions beyond
				// its parts use the literal Values.
				string[] arColsMaster = IdMaster.Split(';');
				int i = 0;
				foreach (TxpAttribute Col in ColsDetail)
				{
					result += Col.TheClass.NameForCode+"."+Col.FieldName+" "+Opers[i]+" ";
					if (arColsMaster.Length > i)
					{
						result += arColsMaster[i] + "\n";
					}
					else
					{
						result += Values[i] + "\n";
					}
					result += "AND \n";
					i++;
				}
			}
			if (result != "")
			{
				// Both branches end with exactly six trailing characters: " AND \n" in nav mode,
				// and "\nAND \n" otherwise, counting the value's newline.
				result = result.Remove(result.Length-6,6);
				return " ("+result+") \n";
			}
			else
			{
				return "";
			}
		}	

		public void AcceptDraft()
		{
			Detail.AcceptDraft(GetIdMaster());
		}

		private string GetIdMaster()
		{
			string result = "";

			foreach (TxpAttribute c in ColsMaster)
			{
				if (c != null)
				{
					result = result + c.AsString + ";";
				}
			}
			// All-empty master values give "", so no record is loaded.
			if (result.Replace(";","") == "")
			{
				result = "";
			}
			// Skips reloading when the master is already positioned on that key, e.g. PK "12;A"
			// and result "12;A;".
			if (result != "" && Master.PK.GetPKValueSepBy() +";" != result)
			{
				Master.LoadRecord(result);
			}
			return result;
		}
	}
	#endregion TxpMDLink
	//========================================================
}
