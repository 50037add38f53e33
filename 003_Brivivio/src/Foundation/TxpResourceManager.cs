using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;

namespace Brivivio.Foundation
{
	/// <summary>
	/// Encapsulates CultureInfo class into a ResourceManager class te permit ask for data resources based on CultureInfo code
	/// </summary>
	public sealed class TxpResourceManager
	{
		/// <summary>
		/// Inventory of Cultures, for look the final strs files to use
		/// </summary>
		public Hashtable LanguagesInInventory;

		/// <summary>
		/// The CultureSpec is the string with the typically information of CultureInfo. Normally a web browser send it
		/// in http headers: "request.Headers["Accept-Language"]"
		/// </summary>
		public string CultureSpec = "";

		/// <summary>
		/// A string key for detect a CultureInfo
		/// </summary>
		public string CultureName = "";

		/// <summary>
		/// The language detected inCultureInfo, default is English
		/// </summary>
		public string Lang = "";

		/// <summary>
		/// Also in CultureInfo there are a subtipe of culture used normally for numbers (hour and monetary formats)
		/// </summary>
		public string SubCult = "";

		private CultureInfo _TheCultureInfo;

		/// <summary>
		/// Create new instance of TxpResourceManager and initialize objects in languages inventory
		/// </summary>
		public TxpResourceManager()
		{
			// Each key is a culture or bare language code, and each value is the folder suffix of
			// the strings set that covers it. "en" and "en-US" share the default set, and "es"
			// resolves to "es-MX".
			LanguagesInInventory = new Hashtable();
			LanguagesInInventory["default"] = "default";
			LanguagesInInventory["en"] = "default";		//Included in default
			LanguagesInInventory["en-US"] = "default";	//Included in default
			LanguagesInInventory["es"] = "es-MX";		//Included in es-MX
			LanguagesInInventory["es-MX"] = "es-MX";
		}

		/// <summary>
		/// Take the CultureSpec string, and configure the instance of this class.
		/// </summary>
		/// <param name="aCultureSpec">CultureSpec string, normally a web browser send it in http headers: "request.Headers["Accept-Language"]"</param>
		public void SetCulture(string aCultureSpec)
		{
		    // Read a fixed language from file when it exists.
            string filenameForSiteLang = xpApp.PathAppConfigLocal + "FixedLanguageSpec.config";
            // A site-wide fixed spec file, when present, replaces whatever the browser sent, so
            // every visitor gets the same culture.
            if (File.Exists(xpApp.PathAppConfigLocal + "FixedLanguageSpec.config"))
            {
                aCultureSpec = xpString.ReadStringFromFile(filenameForSiteLang).Trim();
            }

			// An empty spec, or one equal to the current spec, leaves every field as it was, so
			// repeated calls with the same header do no work.
			if( aCultureSpec != "" && aCultureSpec != CultureSpec )
			{
				CultureSpec = aCultureSpec;
				// Only the first entry of the Accept-Language list is used, e.g. "es-MX,es;q=0.8"
				// gives "es-MX".
				string[] tempSplitLang = aCultureSpec.Split(',');
				try
				{
					_TheCultureInfo = new CultureInfo(tempSplitLang[0]);
				}
				catch( Exception )
				{
					// Any first entry the framework cannot build a culture from falls back to
					// en-US.
					_TheCultureInfo = new CultureInfo("en-US");
				}
				CultureName = _TheCultureInfo.Name;
				// Lang is the part of the culture name before the hyphen, e.g. "es-MX" gives "es".
				int aHyphen = CultureName.IndexOf('-');
				Lang = (aHyphen < 0) ? CultureName : CultureName.Substring(0,aHyphen);

				// For "es-MX" SubCult becomes "MX", the two characters after the hyphen.
				if( aHyphen >= 0 && CultureName.Length >= aHyphen + 3 )
					SubCult = CultureName.Substring(aHyphen + 1,2);
				else
				  SubCult = "";

				// Change culture if not lenguage strs file found.
				if(LanguagesInInventory[CultureName]==null)
				{
					CultureName = Lang;
					if(LanguagesInInventory[CultureName]==null)
					{
						CultureName="default";
					}
				}
			}
		}

		/// <summary>
		/// Get a string as global resource configured in file of user's culture.
		/// </summary>
		/// <param name="aStringName">The key name of the string</param>
		/// <returns>A string resource</returns>
		public string GetString(string aStringName)
		{
			// A key missing from the set gives "" through xpString.ToString, not null.
			TxpResourceSet cultureRes = xpApp.GetCultureResultSet(this);
			return xpString.ToString( cultureRes.Strings[aStringName] );
		}

		/// <summary>
		/// Get a string as global resource configured in file of user's culture.
		/// </summary>
		/// <param name="aStringName">The key name of the string</param>
		/// <param name="aData">The Data objects</param>
		/// <returns>A string resource</returns>
		public string GetString(string aStringName, params object[] aData)
		{
			TxpResourceSet cultureRes = xpApp.GetCultureResultSet(this);
			// Braces in the resource text are format placeholders, and a missing key gives "" as
			// the format string.
			return string.Format(xpString.ToString( cultureRes.Strings[aStringName]),aData);
		}

		/// <summary>
		/// Return the inventoried CultureName
		/// </summary>
		public string TheCultureInfoName
		{
			// Maps the working CultureName to its inventory suffix, e.g. "en" gives "default". A
			// name that is not inventoried gives "".
			get{ return xpString.ToString( LanguagesInInventory[CultureName] );}
		}

		/// <summary>
		/// Physical path of globalization strings. Used normally to include strs with #Include directive.
		/// Use it with the asp file or webservice name to make a full file path for include. It add a subcultura subdir allways
		/// </summary>
		public string ResourcePath
		{
			get
			{
				// Traslate to normalized culture name subficient for strings file find.
				string cultBase = xpApp.PathGlobalizationStrings, cultRes = "";
				// Each check that succeeds replaces the previous choice, so the last match wins.
				if(Directory.Exists(cultBase+CultureName))
				{
					cultRes = CultureName;
				}
				if(Directory.Exists(cultBase + Lang))
				{
					cultRes = Lang;
				}

				// Ensure find the global newest file.
				if(Directory.Exists(cultBase+"default"))
				{
					cultRes = "default";
				}
			
				// The returned path always ends with a backslash, so a file name can be appended
				// directly; with no culture folder it is the globalization folder itself.
				return cultBase + (cultRes.Length > 0 ? cultRes + @"\" : "");
			}
		}

		/// <summary>
		/// Like ResourcePath but virtual for AspNet resources
		/// </summary>
		public string ResourcePathVirtual
		{
			get
			{
				// Traslate to normalized culture name subficient for strings file find.

				string cultBase = xpApp.PathGlobalizationStrings, cultRes = "";
				if(Directory.Exists(cultBase+CultureName))
				{
					cultRes = CultureName;
				}
				if(Directory.Exists(cultBase + Lang))
				{
					cultRes = Lang;
				}
				// Ensure find the global newest file.
				if(Directory.Exists(cultBase+"default"))
				{
					cultRes = "default";
				}
			
				// Virtual form uses forward slashes and always ends with one, for use in URLs.
				return xpApp.PathSiteVirtual + "globalization/" + (cultRes.Length > 0 ? cultRes + "/" : "");
			}
		}
	}

	/// <summary>
	/// Information contained in the resource Cache
	/// </summary>
	public class TxpResourceSet
	{
		/// <summary>
		/// Strings resources as Hashtable for a name key and a value as String
		/// </summary>
		public Hashtable Strings = new Hashtable();
		/// <summary>
		/// String name of the culture used to load resources
		/// </summary>
		public string CultureName = "";
		/// <summary>
		/// String name of the language of culture used to load resources
		/// </summary>
		public string Lang = "";
		/// <summary>
		/// String name of the subculture used to load resources
		/// </summary>
		public string SubCult = "";


		/// <summary>
		/// Initialize the resorce. Load it from config files
		/// </summary>
		/// <param name="aResManager"></param>
		public TxpResourceSet(TxpResourceManager aResManager)
		{
			// CultureName here is the inventory suffix, such as "default" or "es-MX", not the raw
			// browser culture.
			CultureName = aResManager.TheCultureInfoName;
			Lang = aResManager.Lang;
			SubCult = aResManager.SubCult;

			string strsToLoad = "";
			// The content file is looked up by suffix, then by bare language, then by default.
			// strsToLoad is the path without the "Content.config" ending.
			if( File.Exists( xpApp.PathGlobalizationStrings + "strs_" + CultureName + "Content.config") )
			{
				strsToLoad = xpApp.PathGlobalizationStrings + "strs_" + CultureName;
			}
			else if( File.Exists( xpApp.PathGlobalizationStrings + "strs_" + Lang + "Content.config") )
			{
				strsToLoad = xpApp.PathGlobalizationStrings + "strs_" + Lang;
			}
			else if( File.Exists( xpApp.PathGlobalizationStrings + "strs_default" + "Content.config") )
			{
				strsToLoad = xpApp.PathGlobalizationStrings + "strs_default";
			}

			// The keys file and the content file are parallel line lists: line i of the content is
			// the value of key i.
			StringCollection strsKeys = new StringCollection();
			StringCollection strsCont = new StringCollection();

			// If the keys file or the chosen content file is missing, Strings stays empty and
			// every lookup returns "".
			if( File.Exists( xpApp.PathGlobalizationStrings + "strs_Keys.config") )
			{
				xpCollectionManager.LoadFromFile(strsKeys, xpApp.PathGlobalizationStrings + "strs_Keys.config");
				if( File.Exists( strsToLoad + "Content.config") )
				{
					xpCollectionManager.LoadFromFile(strsCont, strsToLoad + "Content.config");

					for( int i=0; i<strsKeys.Count; i++)
					{
						// Blank key lines and lines starting with ';' are skipped, but they still
						// take up a position, so content lines stay aligned with their keys.
						if( strsKeys[i].IndexOf(';') != 0 && strsKeys[i] != "" )
						{
							// A key past the end of the content file gets "" rather than failing.
							if( strsCont.Count > i )
							{
								Strings[strsKeys[i]] = strsCont[i];
							}
							else
							{
								Strings[strsKeys[i]] = "";
							}
						}
					}
				}
			}


		}//TxpResourceSet
	}//class TxpResourceSet
}
