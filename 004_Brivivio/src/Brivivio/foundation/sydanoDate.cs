/*
 * Converts between month names, date or time text, DateTime values, day fractions and date text
 * for JavaScript and SQL. Most parsers try DateTime.TryParse first and then fall back to the
 * DateTimeRoutines parser with USA or UK date order, and they return DateTime.MinValue instead of
 * throwing; stringToDateDMY and hourStringToNumber throw on bad input instead. parseDateTime sends
 * strings to stringToDateTime. The only shared state is the read-only englishMonths array used by
 * toStringForJavaScript. The two JavaScript millisecond methods are instance members, while every
 * other method is static.
 */
using System;
using Cliver;

namespace Brivivio.foundation
{
    public sealed class sydanoDate
    {
        /// <summary>
        /// Lower-cases the name and matches it against Spanish and English abbreviations and full
        /// names; a null name throws before any match is tried.
        /// </summary>
        public static int monthToNumber(string aMonthName)
        {
            aMonthName = aMonthName.ToLower();
            switch (aMonthName)
            {
                case "ene":
                case "jan":
                case "enero":
                case "january":
                    return 1;
                case "feb":
                case "febrero":
                case "february":
                    return 2;
                case "mar":
                case "marzo":
                case "march":
                    return 3;
                case "abr":
                case "apr":
                case "abril":
                case "april":
                    return 4;
                case "may":
                case "mayo":
                    return 5;
                case "jun":
                case "junio":
                case "june":
                    return 6;
                case "jul":
                case "julio":
                case "july":
                    return 7;
                case "ago":
                case "aug":
                case "agosto":
                case "august":
                    return 8;
                case "sep":
                case "septiempre":
                case "septiembre":
                case "september":
                    return 9;
                case "oct":
                case "october":
                case "octubre":
                    return 10;
                case "nov":
                case "noviembre":
                case "november":
                    return 11;
                // December has no case of its own, so any unmatched text ends up here; "dic" and
                // "xyz" both return 12.
                default:
                    return 12;
            }
        }
        /// <summary>
        /// Indexed by Month - 1, so months 1 to 12 map to slots 0 to 11.
        /// </summary>
        private static readonly String[] englishMonths = "Jan,Feb,Mar,Apr,May,Jun,Jul,Aug,Sep,Oct,Nov,Dec".Split(new char[] { ',' });

        public static DateTime parseDateTime(Object aVal)
        {
            // A string is parsed and a boxed DateTime is unboxed unchanged; any other type, and
            // null, gives MinValue.
            if (aVal is String)
                return stringToDateTime(aVal.ToString());
            else if (aVal is DateTime)
                return (DateTime)aVal;
            else return DateTime.MinValue;
        }

        public static DateTime stringToDateTime(string aStr)
        {
            DateTime dtOut;
            // The culture-dependent parse runs first, so text it accepts never reaches the
            // USA-order fallback.
            if (DateTime.TryParse(aStr, out dtOut))
                return dtOut;

            DateTimeRoutines.ParsedDateTime pdtOut;
            if (DateTimeRoutines.tryParseDateTime(aStr, DateTimeRoutines.DateTimeFormat.USA_DATE, out pdtOut))
                return pdtOut.DateTime;
            return DateTime.MinValue;
        }

        public static DateTime stringToDate(string aStr)
        {
            // DD/MM/YYYY text splits into three parts that are rejoined as YYYYMMDD; text with
            // fewer than three parts is passed on unchanged.
            String[] partes = aStr.Split('/');
            String nuevaFecha = partes.Length > 2 ? partes[2] + partes[1] + partes[0] : aStr;

            try
            {
               // Single-digit parts such as "5/3/YYYY" rejoin to only six digits, so this exact
               // parse throws and the fallbacks below run.
               return DateTime.ParseExact(nuevaFecha, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ex) 
            {
                // Logs the failure, then tries the culture parse, then USA order, then UK order,
                // and finally returns MinValue.
                sydanoAppCfg.logDebug("No se logró hacer la conversión explicita en el formato yyyyMMdd, se utilizan los demás métodos. []" + ex.Message);

                DateTime dtOut;
                if (DateTime.TryParse(aStr, out dtOut))
                    return dtOut;

                DateTimeRoutines.ParsedDateTime pdtOut;
                if (DateTimeRoutines.TryParseDate(aStr, DateTimeRoutines.DateTimeFormat.USA_DATE, out pdtOut))
                    return pdtOut.DateTime;
                if (DateTimeRoutines.TryParseDate(aStr, DateTimeRoutines.DateTimeFormat.UK_DATE, out pdtOut))
                    return pdtOut.DateTime;
                return DateTime.MinValue;

            }
        }

        public static DateTime stringToTime(string aStr)
        {
            DateTimeRoutines.ParsedDateTime pdtOut;
            if (DateTimeRoutines.tryParseTime(aStr, DateTimeRoutines.DateTimeFormat.USA_DATE, out pdtOut))
                return pdtOut.DateTime;
            return DateTime.MinValue;
        }

        public static Boolean isDate(string aStr)
        {
            DateTimeRoutines.ParsedDateTime pdtOut;
            // True if the text is recognised as a date, as a time, or as both.
            return DateTimeRoutines.tryParseDateOrTime(aStr, DateTimeRoutines.DateTimeFormat.USA_DATE, out pdtOut);
        }

        public static DateTime addYears(DateTime aDate, Int32 aYears)
        {
            // Adding 12 months per year goes through AddMonths, which clamps to the last valid
            // day, so a 29 February plus one year lands on 28 February.
            return aDate.AddMonths(aYears * 12);
        }

        public static String toStringForJavaScript()
        {
            return toStringForJavaScript(DateTime.Now);
        }

        public static String toStringForJavaScript(DateTime aDate)
        {
            // Minutes and seconds are not padded: month 3, day 5, 14 h, 7 min, 9 s gives "Mar 5,
            // <year> 14:7:9".
            return String.Format("{0} {1}, {2} {3}:{4}:{5}", englishMonths[aDate.Month - 1], aDate.Day, aDate.Year, aDate.Hour, aDate.Minute, aDate.Second);
        }

        public double toJSMillisecs(DateTime aDate)
        {
            // Javascript counts time since January 1, 1970
            DateTime jan_1970 = new DateTime(1970, 01, 01);
            // ToUniversalTime treats a value of unspecified kind as local time. Subtracting the
            // raw ticks of midnight 1970 then gives the milliseconds since the epoch.
            DateTime utcTime = aDate.ToUniversalTime();
            TimeSpan t3 = new TimeSpan(utcTime.Ticks - jan_1970.Ticks);
            return t3.TotalMilliseconds;
        }

        public DateTime fromJSMillisecs(float aMillisecs)
        {
            DateTime jan_1970 = new DateTime(1970, 01, 01);
            // The result keeps the unspecified kind and is not converted back to local time.
            return jan_1970.AddMilliseconds(aMillisecs);
        }

        public static DateTime stringToDateDMY(string aStrDate)
        {
            // Unlike the other parsers, this uses the current culture and throws on text it cannot
            // parse.
            return DateTime.Parse(aStrDate);
        }

        public static double hourStringToNumber(string aHora)
        {
            string[] horaList = aHora.Split(':');
            string horaHH = horaList[0];
            string horaMM;
            if (horaList.Length > 1)
                horaMM = horaList[1];
            else
                horaMM = "00";

            string horaSS;
            if (horaList.Length > 2)
                horaSS = horaList[2];
            else
                horaSS = "00";

            int intHoraHH = Convert.ToInt32(horaHH);
            int intHoraMM = Convert.ToInt32(horaMM);
            int intHoraSS = Convert.ToInt32(horaSS);

            // Returns the time as a fraction of a day: "8:30" gives 8/24 + 30/1440 ≈ 0.3542. A
            // missing minute or second part counts as 00, and a non-numeric part makes
            // Convert.ToInt32 throw.
            return (double)intHoraHH / 24 + (double)intHoraMM / 1440 + (double)intHoraSS / 86400;
        }

        public static Boolean formatoDeHoraCorrecto(string aHora, ref string aNvaHora, ref string error)
        {
            aNvaHora = string.Empty;
            string[] aDatos = null;
            if (sydanoString.isNumber(aHora))
            {
                // All-digit input is padded into HH:mm, so "8" becomes "08:00", "801" becomes
                // "08:01" and "1550" becomes "15:50"; five or more digits leave aNvaHora empty,
                // which fails the check below.
                if (aHora.Length == 1)
                {
                    aNvaHora = "0" + aHora + ":00";
                }
                if (aHora.Length == 2)
                {
                    aNvaHora = aHora + ":00";
                }
                if (aHora.Length == 3)
                {//Hmm
                    aNvaHora = "0" + aHora.Substring(0, 1) + ":" + aHora.Substring(1, 2);
                }
                if (aHora.Length == 4)
                {//HHmm	9904
                    aNvaHora = aHora.Substring(0, 2) + ":" + aHora.Substring(2, 2);
                }

                aDatos = aNvaHora.Split(':');
            }
            else if (aHora.IndexOf(":") != -1)//Formato incorrecto
            {
                // Input with a colon has a single-digit hour or minute padded, so "8:5" becomes
                // "08:05". Parts after the second one are dropped, and a non-numeric part leaves
                // aNvaHora empty.
                aDatos = aHora.Split(':');
                if (sydanoString.isNumber(aDatos[0]))
                {
                    aDatos[0] = aDatos[0].Length == 1 ? "0" + aDatos[0] : aDatos[0];
                    if (sydanoString.isNumber(aDatos[1]))
                    {
                        aDatos[1] = aDatos[1].Length == 1 && sydanoString.isNumber(aDatos[1]) ? "0" + aDatos[1] : aDatos[1];
                        
                        aNvaHora = aDatos[0]  + ":" + aDatos[1];
                    }
                }
            }
            // validando que sea un formato correcto
            if (aNvaHora.Length == 5)
            {
                if (sydanoString.isNumber(aDatos[0]) && sydanoString.isNumber(aDatos[1]))
                {
                    if (aNvaHora.Substring(2, 1) == ":")
                    {
                        int intHora = Convert.ToInt32(aNvaHora.Substring(0, 2));
                        int intMinuto = Convert.ToInt32(aNvaHora.Substring(3, 2));
                        // The hour must be from 1 to 23, so "00:30" is rejected, and the minute
                        // must be below 60.
                        if (intHora > 0 && intHora < 24 && intMinuto < 60)
                        {
                            error = String.Empty;
                            return true;
                        }
                       
                    }
                }  
            }
            // Every path that does not return true above sets this message and returns false.
            error = "Formato de hora incorrecto, los formatos aceptados son: \n8     = 08:00\n801   = 08:01\n0805  = 08:05\n15:50 = 15:50\nel formato es de 24 hrs.";
            return false;
        }

        public static String toString4SQL(DateTime aValue)
        {
            // The value is wrapped in single quotes for use in SQL text; in a custom .NET format
            // string, '/' is replaced by the current culture's date separator.
            return "'" + aValue.ToString("yyyy/MM/dd") + "'";
        }

        public static String toString4OracleSQL(String aDate)
        {
            // Keeps only the text before the first '.', which drops fractional seconds. That text
            // is placed inside TO_DATE unchanged, so it must already match the YYYY-MM-DD
            // HH24:MI:SS mask.
            String[] dateList = aDate.Split('.');
            aDate = String.Format("TO_DATE('{0}', 'YYYY-MM-DD HH24:MI:SS')", dateList[0]);
            return aDate;
        }
    }
}
