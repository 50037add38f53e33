/*
 * Static date helpers: month-name lookup in Spanish and English, lenient string-to-date parsing,
 * and formatting for JavaScript and SQL. StringToDate first tries Convert.ToDateTime. When that
 * throws, it splits the text on the first separator it finds, and GetYearFromData,
 * GetMonthFromData and MonthToNumber decide which of the first three parts are year, month and
 * day. The month table is built on the first MonthToNumber call and then kept in a static field.
 */
namespace Brivivio.Foundation
{
    using System;
    using System.Collections;

    /// <summary>
    /// xpDate es una clase para obtener día, mes año etc en formatos no estandar (por ejemplo, julio pero en inglés)
    /// Solo metodos estáticos
    /// </summary>
    public sealed class xpDate
    {
        /// <summary>
        /// Indexed by Month - 1 in ToStringForJavaScript.
        /// </summary>
        private static string[] EnglishMonths = { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
        /// <summary>
        /// Stores entry positions, not months; the switch in MonthToNumber maps each position to a
        /// month from 1 to 11.
        /// </summary>
        private static Hashtable theMonthToNumberMonths;

        private xpDate()
        {
            //Cannot have Instances of this object.
        }

        public static int MonthToNumber(string aMonthName)
        {
            // The table has no December names, so they return 12 through the fallback at the end.
            // Any other text not in the table also returns 12.
            if (theMonthToNumberMonths == null)
            {
                theMonthToNumberMonths = new Hashtable(72, 0.5f);
                theMonthToNumberMonths.Add("ene", 		0);
                theMonthToNumberMonths.Add("jan", 		1);
                theMonthToNumberMonths.Add("enero",     2);
                theMonthToNumberMonths.Add("january",   3);

                theMonthToNumberMonths.Add("feb", 		4);
                theMonthToNumberMonths.Add("febrero", 	5);
                theMonthToNumberMonths.Add("february", 	6);

                theMonthToNumberMonths.Add("mar", 		7);
                theMonthToNumberMonths.Add("marzo", 	8);
                theMonthToNumberMonths.Add("march", 	9);

                theMonthToNumberMonths.Add("abr", 		10);
                theMonthToNumberMonths.Add("apr", 		11);
                theMonthToNumberMonths.Add("abril", 	12);
                theMonthToNumberMonths.Add("april", 	13);

                theMonthToNumberMonths.Add("mayo",		14);
                theMonthToNumberMonths.Add("may",		15);

                theMonthToNumberMonths.Add("jun",		16);
                theMonthToNumberMonths.Add("junio",		17);
                theMonthToNumberMonths.Add("june",		18);

                theMonthToNumberMonths.Add("jul",		19);
                theMonthToNumberMonths.Add("julio",		20);
                theMonthToNumberMonths.Add("july",		21);

                theMonthToNumberMonths.Add("ago",		22);
                theMonthToNumberMonths.Add("aug",		23);
                theMonthToNumberMonths.Add("agosto",	24);
                theMonthToNumberMonths.Add("august",	25);

                theMonthToNumberMonths.Add("sep",		26);
                theMonthToNumberMonths.Add("septiembre",27);
                theMonthToNumberMonths.Add("september",	28);

                theMonthToNumberMonths.Add("oct",		29);
                theMonthToNumberMonths.Add("october",	30);
                theMonthToNumberMonths.Add("octubre",	31);

                theMonthToNumberMonths.Add("nov",		32);
                theMonthToNumberMonths.Add("noviembre", 33);
                theMonthToNumberMonths.Add("november", 	34);
            }
            // Lower-casing makes the lookup ignore case; for example, "Abril" finds position 12,
            // which the switch maps to 4.
            aMonthName = aMonthName.ToLower();
            object index = theMonthToNumberMonths[aMonthName];
            if (index != null)
            {
                // Each group of positions holds the short, Spanish and English spellings of one
                // month; for example, positions 22 to 25 (ago, aug, agosto, august) map to 8.
                switch ((int) index)
                {
                    case 0 :
                    case 1 :
                    case 2 :
                    case 3 : return 1;

                    case 4 :
                    case 5 :
                    case 6 : return 2;

                    case 7 :
                    case 8 :
                    case 9 : return 3;

                    case 10 :
                    case 11 :
                    case 12 :
                    case 13 : return 4;

                    case 14 :
                    case 15 : return 5;

                    case 16 :
                    case 17 :
                    case 18 : return 6;

                    case 19 :
                    case 20 :
                    case 21 : return 7;

                    case 22 :
                    case 23 :
                    case 24 :
                    case 25 : return 8;

                    case 26 :
                    case 27 :
                    case 28 : return 9;

                    case 29 :
                    case 30 :
                    case 31 : return 10;

                    case 32 :
                    case 33 :
                    case 34 : return 11;
                }
            }
            return 12;
        }

        public static DateTime StringToDate(string aStr)
        {
            // Only a starting value; one of the branches below always replaces it or throws.
            DateTime aReturnValue = DateTime.Now;
            try
            {
                // Parses with the current culture; only a throw leads to the manual parse below.
                aReturnValue = Convert.ToDateTime(aStr);
            }
            catch
            {
                // The separator is the first of '/', '-', space and '.' that appears in the text;
                // when none appears, the text is split on '/' and gives a single part.
                char aSepChar = '/';
                if (aStr.IndexOf('/') > -1)
                    aSepChar = '/';
                else if (aStr.IndexOf('-') > -1)
                    aSepChar = '-';
                else if (aStr.IndexOf(' ') > -1)
                    aSepChar = ' ';
                else if (aStr.IndexOf('.') > -1)
                    aSepChar = '.';
                string[] theSplit;
                theSplit = aStr.Split(new char[] {aSepChar});
                int aIdxY = 0, aIdxM = 0;
                // Example: for parts 15, abril and a four-digit year, the year is found at index
                // 2, abril maps to month 4 at index 1, and 15 at index 0 becomes the day.
                int aYear  = GetYearFromData(theSplit, ref aIdxY);
                int aMonth = GetMonthFromData(theSplit, aIdxY, ref aIdxM);
                int aDay   = 0;
                // The day is the first of the three positions not taken by the year or the month;
                // the DateTime constructor throws if the three values do not form a valid date.
                for (int i = 0; i < 3; i++)
                    if (i != aIdxY && i != aIdxM)
                    {
                        aDay = Convert.ToInt32(theSplit[i]);
                        break;
                    }
                aReturnValue = new DateTime(aYear, aMonth, aDay);
            }
            return aReturnValue;
        }

        private static int GetMonthFromData(string[] aData, int aIdxY, ref int aIdx)
        {
            int aReturnValue = 0;
            // Non-numeric parts are tried as month names first. Because MonthToNumber returns 12
            // for unknown text, the first non-numeric part other than the year is always taken as
            // the month.
            for (int i = 0; i < 3; i++)
                if (i != aIdxY && !xpString.IsNumber(aData[i]))
                {
                    aReturnValue = MonthToNumber(aData[i]);
                    if (aReturnValue > 0 && aReturnValue < 13)
                    {
                       aIdx =  i;
                       return aReturnValue;
                    }
                }
            // Then the first numeric part from 1 to 12 is taken; for example, with parts 25 and 03
            // before the year, 25 is skipped and 3 at index 1 becomes the month.
            for (int i = 0; i < 3; i++)
                if (i != aIdxY && xpString.IsNumber(aData[i]))
                {
                    aReturnValue = Convert.ToInt32(aData[i]);
                    if (aReturnValue > 0 && aReturnValue < 13)
                    {
                       aIdx =  i;
                       return aReturnValue;
                    }
                }
            // Returns 0 when no part qualifies, and the DateTime constructor then throws.
            return aReturnValue;
        }

        private static int GetYearFromData(string[] aData, ref int aIdx)
        {
            int aReturnValue = 0;
            // The year is the first numeric part above 31. If none qualifies, the last numeric
            // value seen is returned and aIdx keeps the value the caller passed in.
            for (int i = 0; i < 3; i++)
                if (xpString.IsNumber(aData[i]))
                {
                    aReturnValue = Convert.ToInt32(aData[i]);
                    if (aReturnValue > 31)
                    {
                        aIdx = i;
                        return aReturnValue;
                    }
                }
            return aReturnValue;
        }

        public static DateTime AddYears(DateTime aDate, int aYears)
        {
            // Adds twelve months per year through AddMonths, so a 29 February date plus one year
            // lands on 28 February.
            return aDate.AddMonths(aYears * 12);
        }

        public static string ToStringForJavaScript()
        {
            return xpDate.ToStringForJavaScript(DateTime.Now);
        }

        public static string ToStringForJavaScript(DateTime aDate)
        {
            // Month abbreviation, day, comma and year, then hour, minute and second without zero
            // padding; for example, 9 hours, 7 minutes and 3 seconds give "9:7:3".
            return EnglishMonths[aDate.Month-1] + " " + aDate.Day.ToString() + ", " + 
                   aDate.Year.ToString() + " " + aDate.Hour.ToString() + ":" + aDate.Minute.ToString() + ":" + aDate.Second.ToString();
        }

        public static string ToStringForSQL(Brivivio.BusinessMetaObjects.TxpClass aClass, DateTime aDate)
        {
            // Formatting is delegated to the class's SQLBuilder, so the text depends on that
            // builder.
            return aClass.SQLBuilder.GetDateTime4SQL(aDate);
        }

        public static string ToStringForSQL(Brivivio.BusinessMetaObjects.TxpClass aClass)
        {
            return aClass.SQLBuilder.GetDateTime4SQL(DateTime.Now);
        }
    }
}
