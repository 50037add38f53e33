// Stand-in for Cliver.DateTimeRoutines (a free-text date/time finder that no package serves).
// Written from its callers in 004_Brivivio (sydanoDate): finds a date and/or a time inside text.
// Dates: ISO yyyy-mm-dd, or d/m/y with '/', '-' or '.' in the order the format asks
// (USA_DATE month first, UK_DATE day first), two-digit years taken as 20yy (or 19yy above 50).
// Times: h:mm[:ss] with an optional am/pm. A time without a date falls on today.
using System;
using System.Text.RegularExpressions;

namespace Cliver
{
    public static class DateTimeRoutines
    {
        public enum DateTimeFormat
        {
            USA_DATE,
            UK_DATE
        }

        public class ParsedDateTime
        {
            public readonly DateTime DateTime;
            public readonly bool IsDateFound;
            public readonly bool IsTimeFound;

            internal ParsedDateTime(DateTime aDateTime, bool aIsDateFound, bool aIsTimeFound)
            {
                DateTime = aDateTime;
                IsDateFound = aIsDateFound;
                IsTimeFound = aIsTimeFound;
            }
        }

        static readonly Regex reIsoDate = new Regex(@"(?<!\d)(\d{4})-(\d{1,2})-(\d{1,2})(?!\d)", RegexOptions.Compiled);
        static readonly Regex reDate = new Regex(@"(?<!\d)(\d{1,2})([/.-])(\d{1,2})\2(\d{4}|\d{2})(?!\d)", RegexOptions.Compiled);
        static readonly Regex reTime = new Regex(@"(?<![\d:])(\d{1,2}):(\d{2})(?::(\d{2}))?(?:\s*([ap])\.?m\.?)?(?![\d:])", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        static bool findDate(string aText, DateTimeFormat aFormat, out DateTime aDate)
        {
            aDate = DateTime.MinValue;
            if (string.IsNullOrEmpty(aText))
                return false;
            Match m = reIsoDate.Match(aText);
            if (m.Success && makeDate(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value), out aDate))
                return true;
            for (m = reDate.Match(aText); m.Success; m = m.NextMatch())
            {
                int a = int.Parse(m.Groups[1].Value), b = int.Parse(m.Groups[3].Value);
                int y = int.Parse(m.Groups[4].Value);
                if (m.Groups[4].Value.Length == 2)
                    y += y > 50 ? 1900 : 2000;
                if (aFormat == DateTimeFormat.USA_DATE ? makeDate(y, a, b, out aDate) : makeDate(y, b, a, out aDate))
                    return true;
            }
            return false;
        }

        static bool makeDate(int aYear, int aMonth, int aDay, out DateTime aDate)
        {
            aDate = DateTime.MinValue;
            if (aYear < 1 || aYear > 9999 || aMonth < 1 || aMonth > 12 || aDay < 1 || aDay > DateTime.DaysInMonth(aYear, aMonth))
                return false;
            aDate = new DateTime(aYear, aMonth, aDay);
            return true;
        }

        static bool findTime(string aText, out TimeSpan aTime)
        {
            aTime = TimeSpan.Zero;
            if (string.IsNullOrEmpty(aText))
                return false;
            for (Match m = reTime.Match(aText); m.Success; m = m.NextMatch())
            {
                int h = int.Parse(m.Groups[1].Value), mi = int.Parse(m.Groups[2].Value);
                int s = m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0;
                if (m.Groups[4].Success)
                {
                    if (h < 1 || h > 12)
                        continue;
                    bool pm = char.ToLower(m.Groups[4].Value[0]) == 'p';
                    h = (h % 12) + (pm ? 12 : 0);
                }
                if (h > 23 || mi > 59 || s > 59)
                    continue;
                aTime = new TimeSpan(h, mi, s);
                return true;
            }
            return false;
        }

        /// <summary>A date in the text, with the time that follows it when there is one.</summary>
        public static bool tryParseDateTime(string aText, DateTimeFormat aFormat, out ParsedDateTime aParsed)
        {
            aParsed = null;
            DateTime d;
            if (!findDate(aText, aFormat, out d))
                return false;
            TimeSpan t;
            bool timeFound = findTime(aText, out t);
            aParsed = new ParsedDateTime(d + t, true, timeFound);
            return true;
        }

        /// <summary>A date in the text; any time in it is left out.</summary>
        public static bool TryParseDate(string aText, DateTimeFormat aFormat, out ParsedDateTime aParsed)
        {
            aParsed = null;
            DateTime d;
            if (!findDate(aText, aFormat, out d))
                return false;
            aParsed = new ParsedDateTime(d, true, false);
            return true;
        }

        /// <summary>A time in the text, on the date found beside it or else on today.</summary>
        public static bool tryParseTime(string aText, DateTimeFormat aFormat, out ParsedDateTime aParsed)
        {
            aParsed = null;
            TimeSpan t;
            if (!findTime(aText, out t))
                return false;
            DateTime d;
            bool dateFound = findDate(aText, aFormat, out d);
            aParsed = new ParsedDateTime((dateFound ? d : DateTime.Today) + t, dateFound, true);
            return true;
        }

        /// <summary>A date, a time, or both in the text.</summary>
        public static bool tryParseDateOrTime(string aText, DateTimeFormat aFormat, out ParsedDateTime aParsed)
        {
            return tryParseDateTime(aText, aFormat, out aParsed) || tryParseTime(aText, aFormat, out aParsed);
        }
    }
}
