/*
 * Turns a culture spec string into a shared TbaxResourceSet, caching one set per language so later
 * requests for the same culture or language reuse it. A static constructor fills a table mapping
 * English tags to "default" and Spanish tags to "es-MX".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;

namespace Brivivio.foundation
{
	public sealed class sydanoResourceManager
	{

		private static readonly Dictionary<string, string> languagesInInventory;

		private static readonly Dictionary<string, TbaxResourceSet> culturalResourceSets = new Dictionary<string,TbaxResourceSet>();

		static sydanoResourceManager()
		{
			languagesInInventory = new Dictionary<string, string>();
			languagesInInventory["default"] = "default";
			languagesInInventory["en"] = "default";
			languagesInInventory["en-US"] = "default";

			languagesInInventory["es"] = "es-MX";
			languagesInInventory["es-MX"] = "es-MX";
		}

		/// <summary>
		/// Only the text before the first comma is used as the culture name; an empty name falls
		/// back to en-US, and so does an invalid one, which is also logged.
		/// </summary>
		public static TbaxResourceSet getResourceSet(string aCultureSpec)
		{
			CultureInfo aCulture = null;
			string[] aCultureArray = aCultureSpec.Split(',');
			bool aTemporaryCulture = true;
			try
			{
				if ((aCultureArray.Length > 0) && (aCultureArray[0].Length > 0))
				{
					aCulture = new CultureInfo(aCultureArray[0]);
					aTemporaryCulture = false;
				}
			}
			catch (Exception X)
			{
				sydanoAppCfg.logError(X, "Exception not shown to user. Using default culture en-US.");
			}
			if (aTemporaryCulture)
			{
				aCulture = new CultureInfo("en-US");
			}

			string aCultureName;
			aCultureName = aCulture.Name;
			// The language is the part before any hyphen; the invariant culture has an empty
			// name and gives an empty language here.
			int aHyphen = aCultureName.IndexOf('-');
			string aTwoLetterLanguage = (aHyphen < 0) ? aCultureName : aCultureName.Substring(0, aHyphen);		// es-MX > es
			string aTwoLetterCountry;
			if ((aHyphen >= 0) && (aCultureName.Length >= aHyphen + 3))
			{
				aTwoLetterCountry = aCultureName.Substring(aHyphen + 1, 2);	  // es-MX > MX
			}
			else
			{
				aTwoLetterCountry = string.Empty;
			}


			// Lookup tries the full culture name, then the language. New sets are stored under the
			// language only, so es-MX creates the es entry and a later es-AR gets that same set.
			TbaxResourceSet aResSet;
			if (culturalResourceSets.ContainsKey(aCultureName))
			{
				aResSet = culturalResourceSets[aCultureName];
			}
			else if (culturalResourceSets.ContainsKey(aTwoLetterLanguage))
			{
				aResSet = culturalResourceSets[aTwoLetterLanguage];
			}
			else
			{
				aResSet = new TbaxResourceSet(aCulture, aCultureName, aTwoLetterLanguage, aTwoLetterCountry);
				culturalResourceSets[aTwoLetterLanguage] = aResSet;
			}
			return aResSet;
		}
	}
}
