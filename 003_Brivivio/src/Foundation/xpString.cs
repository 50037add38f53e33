using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Text;
using Brivivio.BusinessMetaObjects;

namespace Brivivio.Foundation
{
	/// <summary>
	/// Utilities for parse strings and validate it
	/// </summary>
	public sealed class xpString
	{
		/// <summary>
		/// One lock shared by ReadStringFromFile and the Write helpers, so within this process a
		/// file is not read while another thread rewrites it.
		/// </summary>
		private static object syncRoot = new Object();

		private xpString(){} //Private constructor To instance Singleton

		/// <summary>
		/// Remove all occurrences of a specific character from a String
		/// </summary>
		/// <param name="str"></param>
		/// <param name="c"></param>
		public static void xrRemoveChars(ref string str, char c)
		{
		  // The search restarts after each removal, e.g. removing 'a' from "banana" gives "bnn".
		  int i=str.IndexOf(c);
		  while (i>-1)
		  {
			str = str.Remove(i,1);
			i=str.IndexOf(c);
		  }
		}

		/// <summary>
		/// Read an return the entire string of the specified file.
		/// </summary>
		/// <param name="aFileName">File Name in full path</param>
		public static string ReadStringFromFile(string aFileName)
		{
			// A missing file returns "", so callers cannot tell it apart from an empty file.
			lock(xpString.syncRoot)
			{
				FileInfo fInfo = new FileInfo(aFileName);
				if( fInfo.Exists )
				{
					// OpenText decodes the file as UTF-8.
					StreamReader sr = fInfo.OpenText();
					string fileContent = sr.ReadToEnd();
					sr.Close();
					return fileContent;
				}
				else
				{
					return "";
				}
			}//lock
		}

		/// <summary>
		/// Read and return the entire string of the specified file.
		/// Also make macro replacements, searching a value or invoking a method and replacing on tags as "{{Macroname}}"
		/// this overload don't use an aClass to take macro replacements and params
		/// </summary>
		/// <param name="aResManager">The resource manager</param>
		/// <param name="aFileName">File Name in full path</param>
		public static string ReadContentFromFile(TxpResourceManager aResManager, string aFileName)
		{
			// Passes no class and no default replacement method, so only the resource manager
			// feeds the macros.
			return ReadContentFromFile(null, aResManager, aFileName, null);
		}

		/// <summary>
		/// Read and return the entire string of the specified file.
		/// Also make macro replacements, searching a value or invoking a method and replacing on tags as "{{Macroname}}"
		/// this overload don't use an aClass to take macro replacements and params
		/// </summary>
		/// <param name="aClass">Class for macro references to be used in the message file</param>
		/// <param name="aFileName">File Name in full path</param>
		public static string ReadContentFromFile(TxpClass aClass, string aFileName)
		{
			// aClass must not be null, because its user supplies the resource manager.
			return ReadContentFromFile(aClass, aClass.TheUser.ResManager, aFileName, null);
		}


		/// <summary>
		/// Read and return the entire string of the specified file.
		/// Also make macro replacements, searching a value or invoking a method and replacing on tags as "{{Macroname}}"
		/// this overload don't use an aClass to take macro replacements and params
		/// </summary>
		/// <param name="aResManager">The resource manager</param>
		/// <param name="aFileName">File Name in full path</param>
		/// <param name="aDefaultReplaceMethod">A Method to be invoked when a macro is not recognized as a class macro, inventoried or function</param>
		public static string ReadContentFromFile(TxpResourceManager aResManager, string aFileName, MethodToGetAStringToReplaceAMacro aDefaultReplaceMethod)
		{
			return ReadContentFromFile(null, aResManager, aFileName, aDefaultReplaceMethod);
		}

		/// <summary>
		/// Read and return the entire string of the specified file.
		/// Also make macro replacements, searching a value or invoking a method and replacing on tags as "{{Macroname}}"
		/// </summary>
		/// <param name="aClass">Class for macro references to be used in the message file</param>
		/// <param name="aFileName">File Name in full path</param>
		/// <param name="aDefaultReplaceMethod">A Method to be invoked when a macro is not recognized as a class macro, inventoried or function</param>
		public static string ReadContentFromFile(TxpClass aClass, string aFileName, MethodToGetAStringToReplaceAMacro aDefaultReplaceMethod)
		{
			return ReadContentFromFile(aClass, aClass.TheUser.ResManager, aFileName, aDefaultReplaceMethod);
		}

		/// <summary>
		/// Read and return the entire string of the specified file.
		/// Also make macro replacements, searching a value or invoking a method and replacing on tags as "{{Macroname}}"
		/// </summary>
		/// <param name="aClass">Class for macro references to be used in the message file</param>
		/// <param name="aResManager">The resource manager</param>
		/// <param name="aFileName">File Name in full path</param>
		/// <param name="aDefaultReplaceMethod">A Method to be invoked when a macro is not recognized as a class macro, inventoried or function</param>
		public static string ReadContentFromFile(TxpClass aClass, TxpResourceManager aResManager, string aFileName, MethodToGetAStringToReplaceAMacro aDefaultReplaceMethod)
		{
			FileInfo fInfo = new FileInfo(aFileName);
			if( fInfo.Exists )
			{
				StreamReader sr = fInfo.OpenText();
				string fileContent = sr.ReadToEnd();
				sr.Close();
				
				// Apply macro replacement
				TxpMacroParser parser = new TxpMacroParser(null);
				parser.SetAClass(aClass);
				parser.SetResourceManager(aResManager);
				if(aDefaultReplaceMethod!=null)
				{
					parser.RegisterDefaultReplacementMethod(aDefaultReplaceMethod);
				}
				
				// Macros are replaced in place in fileContent before it is returned.
				parser.ReplaceMacros(ref fileContent);
					
				return fileContent;
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Write a text string into a file
		/// </summary>
		/// <param name="aStr"></param>
		/// <param name="aFileName"></param>
		public static void WriteStringToFile(string aStr, string aFileName)
		{
			lock(xpString.syncRoot)
			{
				FileInfo fInfo = new FileInfo(aFileName);
				if( fInfo.Exists)
				{
					// Any existing file is replaced completely by the new text.
					fInfo.Delete();
				}
				// CreateText writes UTF-8 with no byte order mark; WriteStringToUTF8File is the
				// variant that writes one.
				StreamWriter sw = fInfo.CreateText();
				try
				{
					char[] aStrArray = aStr.ToCharArray();
					sw.Write(aStrArray);
				}
				finally
				{
					sw.Close();
				}
			}
		}//WriteStringOfFile


		/// <summary>
		/// Write a text UTF8 string into a file
		/// </summary>
		/// <param name="aStr"></param>
		/// <param name="aFileName"></param>
		public static void WriteStringToUTF8File(string aStr, string aFileName)
		{
			lock(syncRoot)
			{
				FileInfo fInfo = new FileInfo(aFileName);
				if( fInfo.Exists)
				{
					fInfo.Delete();
				}
				// CreateNew throws if the file reappears between the delete and the create. The
				// lock only covers callers inside this process.
				FileStream myFile = new FileStream( aFileName
													, FileMode.CreateNew
													);
				BinaryWriter writer = new BinaryWriter(myFile);
				try
				{
					// Passing true makes GetPreamble return the three-byte BOM. GetBytes never
					// adds it, so it is written first and explicitly.
					UTF8Encoding UTF8 = new UTF8Encoding(true);

					Byte[] UTF8Preamble = UTF8.GetPreamble();
					Byte[] UTF8Buffer = UTF8.GetBytes(aStr);

					writer.Write
					(
					 UTF8Preamble,
					 0,
					 UTF8Preamble.Length
					);

					writer.Write
						(
						UTF8Buffer,
						0,
						UTF8Buffer.Length
						);
				}
				finally
				{
					writer.Close();
				}
			}
		}//WriteStringOfFile


		/// <summary>
		/// Write a text ANSI string into a file
		/// code 1252 - ANSI Latin 1; Western European (Windows)
		/// code 28591 - ISO 8859-1 Latin 1; Western European (ISO)
		/// </summary>
		/// <param name="aStr"></param>
		/// <param name="aFileName"></param>
		public static void WriteStringToANSIFile(string aStr, string aFileName)
		{
			lock(syncRoot)
			{
				FileInfo fInfo = new FileInfo(aFileName);
				if( fInfo.Exists)
				{
					fInfo.Delete();
				}
				FileStream myFile = new FileStream( aFileName
					, FileMode.CreateNew
					);
				BinaryWriter writer = new BinaryWriter(myFile);
				try
				{
					// Code page 28591 is ISO 8859-1. Characters outside it are written as '?'.
					Encoding aEncoding = Encoding.GetEncoding(28591);

					Byte[] ANSIBuffer = aEncoding.GetBytes(aStr);

					writer.Write
						(
						ANSIBuffer,
						0,
						ANSIBuffer.Length
						);
				}
				finally
				{
					writer.Close();
				}
			}
		}//WriteStringOfFile

		/// <summary>
		/// Break a long string into lines based in the specified MaximumNumberOfChars per line
		/// </summary>
		/// <param name="aString">The long string for pretty formatting</param>
		/// <param name="aMaxCharBeforeBR">Integer for number of chars before a new line</param>
		/// <returns></returns>
		public static ArrayList BreakInLines(string aString, int aMaxCharBeforeBR)
		{
			// A word is never split, so a line is emitted only once its length reaches the limit
			// and may exceed it.
			ArrayList aRes = new ArrayList();
			string aLine = "";
			string[] aStrLines = aString.Split(" ".ToCharArray());
			for(int i=0;i<aStrLines.Length;i++)
			{
				if( aLine.Length > 0 ) aLine += " ";
				aLine += aStrLines[i];
				if( aLine.Length >= aMaxCharBeforeBR )
				{
					aRes.Add(aLine);
					aLine = "";
				}
			}
			if( aLine.Length > 0 ) aRes.Add(aLine);
			return aRes;
		}//BreakInLines


		/// <summary>
		/// Check if a object is a number.
		/// Int, floats return true;
		/// A string with only digits, +, - or . return true;
		/// else return false.
		/// </summary>
		/// <param name="aObject">Any object</param>
		/// <returns>boolean if is</returns>
		public static bool IsNumber(object aObject)
		{
			// int and float pass directly. Other types, such as double or decimal, are judged by
			// their string form.
			if(aObject==null)return false;
			
			if(aObject is int) return true;
			if(aObject is float) return true;
			if(aObject is bool) return false;

			string str = xpString.ToString(aObject);
			if( str == "" ) return false;

			// Each character is checked on its own, not their order or count. Char.IsNumber also
			// accepts Unicode numeric characters beyond 0-9.
			for(int i=0; i<str.Length; i++)
			{
				if(   !Char.IsNumber(str[i])
					&&  str[i] != '.' 
					&&  str[i] != '+'
					&&  str[i] != '-'
					)return false;
			}
			
			return true;
		}

		/// <summary>
		/// Return a string from str and a delimiter string. The str parameter 
		/// will be modified deleting the token and up to the first delimiter.
		/// Example: MyToken.GetToken("Hello world!"," ");
		/// return "Hello"
		/// MyToken = "world!"
		/// </summary>
		/// <param name="str">Original string to be tokenized</param>
		/// <param name="Delim1">First Delimiter</param>
		/// <param name="Delim2">Second Delimiter</param>
		/// <param name="ReturnLastToken">if true return the last token, else return ""</param>
		/// <param name="DeleteToken">if true will Remove what is returned and the delimiter. Else leave it intact. If str is empty, then return low level substring (last value)</param>
		/// <returns>The token</returns>
		public static string GetToken(ref string str, string Delim1, string Delim2, bool ReturnLastToken, bool DeleteToken)
		{
			// Matching ignores case: the lowered copy is searched and the original-case copy is
			// cut at the same indexes. Example: "Hello world!" with Delim1 "" and Delim2 " "
			// returns "Hello" and leaves str as "world!".
			string strCopy = str;
			string strCopyLow = strCopy.ToLower();
			Delim1 = Delim1.ToLower();
			Delim2 = Delim2.ToLower();
			int d1;

			// An empty Delim1 makes the token start at the beginning of the string.
			if( Delim1 == "")
				d1 = 0;
			else
				d1 = strCopyLow.IndexOf( Delim1 );

			// The delimiter is removed from both copies so their indexes stay aligned for the
			// Delim2 search.
			if( d1 > -1)
			{
				int l1 = Delim1.Length;
				strCopy = strCopy.Remove( d1, l1 );
				strCopyLow = strCopyLow.Remove( d1, l1 );
			}

//		From:	http://msdn2.microsoft.com/en-us/library/system.string.substring(VS.80).aspx
//				If startIndex equals the length of the string, and length is zero, the method 
//				returns Empty. 

			int d2;
			// An empty Delim2 makes the token run to the end of the string.
			if( Delim2 == "" )
				d2 = strCopy.Length;
			else
				d2 = strCopyLow.IndexOf( Delim2, Math.Max(d1, 0) );
			if( d2 > -1)
			{
				int l2 = Delim2.Length;
				strCopy = strCopy.Remove( d2, l2 );
				strCopyLow = strCopyLow.Remove( d2, l2 );
			}
			string theToken;
			// If either delimiter is missing, the result is the text with any found delimiter
			// removed when ReturnLastToken is true, otherwise "". In that case str is not changed.
			if(d2 > -1 && d1 > -1)
				theToken = strCopy.Substring(d1,d2-d1);
			else if(ReturnLastToken)
				theToken = strCopy;
			else
				theToken = "";

			// str loses the token and both delimiters. Any text before Delim1 is kept.
			if(DeleteToken && d2>-1 && d1 > -1)
				str = strCopy.Remove(d1,d2-d1);

			return theToken;
		}//GetToken

		/// <summary>
		/// Return a string from str and a delimiter string. The str parameter 
		/// will be modified deleting the token.
		/// Example: MyToken.GetToken("Hello world!"," ");
		/// return "Hello"
		/// MyToken = "world!"
		/// </summary>
		/// <param name="str">Original string to be tokenized</param>
		/// <param name="Delim1">First Delimiter</param>
		/// <param name="Delim2">Second Delimiter</param>
		/// <param name="ReturnLastToken">if true return the last token, else return ""</param>
		/// <returns>The token</returns>
		public static string GetToken(ref string str, string Delim1, string Delim2, bool ReturnLastToken)
		{
			return GetToken(ref str, Delim1, Delim2, ReturnLastToken, true);
		}

		/// <summary>
		/// Return a string from str and a delimiter string. The str parameter 
		/// will be modified deleting the token.
		/// Example: MyToken.GetToken("Hello world!"," ");
		/// return "Hello"
		/// MyToken = "world!"
		/// </summary>
		/// <param name="str">Original string to be tokenized</param>
		/// <param name="Delim1">First Delimiter</param>
		/// <param name="Delim2">Second Delimiter</param>
		/// <returns>The token</returns>
		public static string GetToken(ref string str, string Delim1, string Delim2)
		{
			return GetToken(ref str, Delim1, Delim2, true, true);
		}

		/// <summary>
		/// Get an array of string tokens based in a separator
		/// </summary>
		/// <param name="str">String to Split.</param>
		/// <param name="aSep">Separator for array elements</param>
		/// <returns>A String array</returns>
		public static string[] Split(string str, string aSep)
		{
			// With no separator present the whole string comes back as a single element.
			if(str.IndexOf(aSep)==-1)
			{
				return new string[]{str};
			}
			// The first pass counts pieces to size the array, and the second pass fills it.
			int actual=-aSep.Length, cont=0, seplen=aSep.Length;
			do
			{
				actual = str.IndexOf(aSep, actual+seplen);
				cont++;
			} while(actual > -1);

			if(actual > -1 && str.Substring(actual+seplen)!="")cont++;
			
			int aCont=0, start=0;
			actual=0;

			string[] res = new string[cont];
			
			do
			{
				actual = str.IndexOf(aSep,start);
				if(actual > -1)
					res[aCont] = str.Substring(start, actual-start);
				else
					res[aCont] = str.Substring(start);

				start = actual + seplen;
				aCont++;
			} while( actual > -1 );

			return res;
		}

		/// <summary>
		/// Get an string in Hashtable format: Key=Value + aSep + Key=Value + aSep ...
		/// If protect is true then es converted "'" to "''"
		/// </summary>
		/// <param name="str">String to Split.</param>
		/// <param name="aSep">Separator for array elements</param>
		/// <param name="aWithDataSecureForSQL">If true then "'" are replaced to "''"</param>
		/// <returns>An hashtable</returns>
		private static Hashtable ToHashtable(string str, string aSep, bool aWithDataSecureForSQL)
		{
			// Each piece is split at its first '=', and later duplicate keys overwrite earlier
			// ones. Example: "a=1;b=x=y" with ";" gives a="1" and b="x=y".
			int padd=0;
			int actual = 0;

			int seplen=aSep.Length;
			Hashtable res = new Hashtable();

			string key, val;
			int i;
			do
			{
				actual = str.IndexOf(aSep,padd);
				if(actual > -1)
					key = str.Substring(padd, actual-padd);
				else
					key = str.Substring(padd);

				padd = actual + seplen;

				i=key.IndexOf("=");
				// A piece with no '=', or with '=' as its first character, is skipped.
				if(i>0)
				{
					val=key.Substring(i+1);
					key=key.Substring(0,i);
					if(aWithDataSecureForSQL)
						val=val.Replace("''","'").Replace("'","''");
					res[key]=val;
				}
			} while( actual > -1 );

			return res;
		}

		/// <summary>
		/// Get an instance of hashtable based in a string manipulation.
		/// The function parse values as Key=Value + aSep + Key=Value + aSep ...
		/// </summary>
		/// <param name="str">String to Split.</param>
		/// <param name="aSep">Separator for array elements</param>
		/// <returns>An hashtable</returns>
		public static Hashtable ToHashtable(string str, string aSep)
		{
			return ToHashtable(str, aSep, false);
		}

		/// <summary>
		/// Get an instance of hashtable based in a string manipulation.
		/// The function parse values as Key=Value + aSep + Key=Value + aSep ...
		/// </summary>
		/// <param name="str">String to Split.</param>
		/// <param name="aSep">Separator for array elements</param>
		/// <returns>An hashtable</returns>
		public static Hashtable ToHashtableWithDataSecureForSQL(string str, string aSep)
		{
			return ToHashtable(str, aSep, true);
		}

		/// <summary>
		/// Convert a object to a String
		/// </summary>
		/// <param name="aObj">The object for convert</param>
		/// <returns>The string converted</returns>
		public static string ToString(object aObj)
		{
			return ToString(aObj, "");
		}

		/// <summary>
		/// Convert a object to a String with a default value
		/// </summary>
		/// <param name="aObj">The object for convert</param>
		/// <param name="aDefault">A default value as string</param>
		/// <returns>The string converted</returns>
		public static string ToString(object aObj, string aDefault)
		{
			// null, DBNull, and objects whose ToString is empty all give aDefault.
			if(
				aObj==null 
				|| aObj==DBNull.Value 
				|| aObj.ToString()==""
				)
			{
				return aDefault;
			}

			return aObj.ToString();
		}

		/// <summary>
		/// Strip The invalid chars and then normalize a String to be a valid var name 
		/// </summary>
		/// <param name="aStr">String to be converted reference</param>
		public static void GetStrAsValidVarName( ref string aStr)
		{
			// Only the listed characters are handled, and the rest pass through. Example: "Año
			// fiscal-2.0" becomes "Ano_fiscal20".
			aStr = aStr.Replace("<", "");
			aStr = aStr.Replace(">", "");
			aStr = aStr.Replace("+", "");
			aStr = aStr.Replace("-", "");
			aStr = aStr.Replace("|", "");
			aStr = aStr.Replace(" ", "_");

			//Normaliza los acentos
			aStr = aStr.Replace("á", "a");
			aStr = aStr.Replace("é", "e");
			aStr = aStr.Replace("í", "i");
			aStr = aStr.Replace("ó", "o");
			aStr = aStr.Replace("ú", "u");
			aStr = aStr.Replace("ñ", "n");
			aStr = aStr.Replace("Ñ", "N");
            
            aStr = aStr.Replace(":", "_");
            aStr = aStr.Replace("\\", "_");
            aStr = aStr.Replace("/", "_");
            aStr = aStr.Replace(".", "");
            aStr = aStr.Replace("#", "");
      }

      /// <summary>
      /// Strip The invalid chars and then normalize a String to be a valid FileName (without dots)
      /// </summary>
      /// <param name="aStr">String to be converted reference</param>
      public static void GetStrAsValidFileName(ref string aStr)
		{
			// Unlike GetStrAsValidVarName, '.' and '#' are kept, e.g. "Mi archivo.txt" becomes
			// "Mi_archivo.txt".
			aStr = aStr.Replace("<", "");
			aStr = aStr.Replace(">", "");
			aStr = aStr.Replace("+", "");
			aStr = aStr.Replace("-", "");
			aStr = aStr.Replace("|", "");
			aStr = aStr.Replace(" ", "_");

			//Normaliza los acentos
			aStr = aStr.Replace("á", "a");
			aStr = aStr.Replace("é", "e");
			aStr = aStr.Replace("í", "i");
			aStr = aStr.Replace("ó", "o");
			aStr = aStr.Replace("ú", "u");
			aStr = aStr.Replace("ñ", "n");
			aStr = aStr.Replace("Ñ", "N");
			
			aStr = aStr.Replace(":", "_");
			aStr = aStr.Replace("\\", "_");
			aStr = aStr.Replace("/", "_");
		}

		/// <summary>
		/// Convert any Obj argument to its string representation with
		/// HtmlEncode protection
		/// </summary>
		/// <param name="aObj">Any object</param>
		/// <returns>A clean string</returns>
		public static string HtmlEncode(object aObj)
		{
			// Needs the current page from xpApp. A null object is encoded as "".
			return xpApp.ThePage.Server.HtmlEncode(xpString.ToString(aObj));
		}

		/// <summary>
		/// Convert a clean string from the HtmlEncode string
		/// </summary>
		/// <param name="aStr">HtmlEncode String</param>
		/// <returns>A clean string</returns>
		public static string HtmlDecode(string aStr)
		{
			return xpApp.ThePage.Server.HtmlDecode( aStr );
		}


		/// <summary>
		/// Test function, get an string wiht random chars.
		/// </summary>
		/// <param name="aSize">The lenght of the string</param>
		/// <returns>A random string</returns>
		public static string GetRandomString(int aSize)
		{
			System.Random rnd = new System.Random(DateTime.Now.Millisecond);
			string a = "";
			char temp;
			for( int i = 0; i<aSize; i++)
			{
				// Character codes 33 to 124 run from '!' to '|'. Skipped apostrophes are not
				// replaced, so the result can be shorter than aSize.
				temp = Convert.ToChar(rnd.Next(33,125));
				switch (temp)
				{ 
				case '\'': 
					continue; 
				case '´': 
					continue; 
				} 
				a += temp;
			}
			return a;
		} // RandomString


		/// <summary>
		/// Test function, get an string wiht random chars.
		/// </summary>
		/// <param name="aNumLines">The lenght of the string</param>
		/// <param name="aLenghtOfLine">The lenght of the string</param>
		/// <returns>A random string</returns>
		public static string GetRandomLines(int aNumLines, int aLenghtOfLine)
		{
			// The capacity is only an initial hint; the builder grows as needed.
			StringBuilder aRes = new StringBuilder(aNumLines+aLenghtOfLine);
			for(int i=0; i< aNumLines; i++)
			{
				aRes.Append( GetRandomString(aLenghtOfLine)+"\n");
			}
			return aRes.ToString();
		} // RandomString


		/// <summary>
		/// Convert this string to an array of Bytes
		/// </summary>
		/// <param name="aStr">An string</param>
		/// <returns>An array of bytes</returns>
		public static byte[] ToByteArray(string aStr)
		{
			char[] caracs = aStr.ToCharArray();

			Byte[] byteArray = new byte[caracs.Length];
			// Fill array
			for (int i = 0; i < caracs.Length; i++)
			{
				// The cast keeps only the low byte of each char, e.g. 'A' gives 65. Characters
				// above 255 lose their high bits.
				byteArray[i] = (byte) (caracs[i]);
			}
			return byteArray;
		}

		/// <summary>
		/// Convert this string to an array of Chars
		/// </summary>
		/// <param name="aStr">An string</param>
		/// <returns>An array of chars</returns>
		public static char[] ToCharArray(string aStr)
		{
			return aStr.ToCharArray();
		}


		/// <summary>
		/// Parse a string and convert it to a intercalated words in order to make it readable. Sample:
		/// MyStringExample to Ths is an Example
		/// </summary>
		/// <param name="aStr">An string</param>
		public static void SeparateCapitalizedWords(ref string aStr)
		{
			// Example: "myStringExample" becomes "My String Example". The first character is
			// always uppercased, and a capital in the last position gets no space before it.
			if(aStr.Length == 0)
			{ return;}
			bool sepspace = false;
			bool lower = false;

			int i=1;
			int j=aStr.Length;
			StringBuilder aRes = new StringBuilder(aStr.Length + 10);
			aRes.Append(aStr[0].ToString().ToUpper());

			for(;i<j;i++)
			{
				lower = false;
				if( aStr[i]>='A' && aStr[i]<='Z' )
				{
					if(i+1 != aStr.Length)
					{
						// Within a run of capitals, a space is added only where the run begins or
						// where a capital is followed by a non-capital, so "XMLFile" gives "X ML
						// File".
						if( !sepspace || aStr[i+1] < 'A' || aStr[i+1] > 'Z' )
						{
							aRes.Append(' ');
						}
						sepspace = true;
					}
				}
				else
				{
					sepspace = false;
				}

				if( lower )
				{
					aRes.Append(aStr[i].ToString().ToLower());
				}
				else
				{
					aRes.Append(aStr[i]);
				}
			}
			aStr = aRes.ToString();
		}

		/// <summary>
		/// Change all "'" to "''" (before "'" a slash "\" is inserted)
		/// You can do this on a create commands change check of dimension values.
		/// </summary>
		/// <param name="aStr">An string</param>
		public static void StringSafeForSQL(ref string aStr)
		{ 
			// Trims, then collapses "''" before doubling, so applying this twice does not
			// quadruple the quotes.
			aStr = aStr.Trim().Replace("''","'").Replace("'","''");
		}

		/// <summary>
		/// Do the same as StringSafeForSQL with a overloaded function;
		/// Change all "'" to "''" (before "'" a slash "\" is inserted)
		/// </summary>
		/// <param name="aStr">An string</param>
		/// <returns>An string ready to SQL</returns>
		public static string StringSafeForSQL(string aStr)
		{ 
			return aStr.Trim().Replace("''","'").Replace("'","''");
		}

	}//FIn Clase xpString
}//Fin Espacio Brivivio.Foundation
