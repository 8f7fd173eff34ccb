/*
 * Formats time spans and dates as text, dropping precision finer than a RoundToOptions step.
 */
using System;

using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Resources;


namespace MelleRa.Windows.Controls.Gantt.Utils
{
    public class ToStringType
    {
        /// <summary>
        /// Builds the text from days down, adding each smaller unit only while rt sorts before that
        /// unit's step; 1 day 2 h 5 min with Hour gives 1 and 02 with localized day and hour
        /// labels, and no minutes.
        /// </summary>
        public static string FromTimeSpan(TimeSpan ts, RoundToOptions rt)
        {
            string str = string.Empty;
            // Days are always included, even when zero.
            str += ts.Days.ToString()
                + LocalizedStrings.GetLocalizedString("ShortDayString") + " "
                ;
            if (rt < RoundToOptions.Day)
            {
                str += ts.Hours.ToString("00")
                    + LocalizedStrings.GetLocalizedString("ShortHourString") + " "
                    ;
            }
            if (rt < RoundToOptions.Hour)
            {
                str += ts.Minutes.ToString("00")
                    + LocalizedStrings.GetLocalizedString("ShortMinuteString") + " "
                    ;
            }
            // Only None and Auto sort before Minute, so only they get seconds, with no trailing
            // space after them.
            if (rt < RoundToOptions.Minute)
            {
                string sss = LocalizedStrings.GetLocalizedString("ShortSecondsString");
                str += ts.Seconds.ToString("00")
                    + LocalizedStrings.GetLocalizedString("ShortSecondsString")
                    ;
            }
            return str;
        }
        /// <summary>
        /// Day gives the short date pattern; every finer option gives the default date and time,
        /// both in the current culture.
        /// </summary>
        public static string FromDateTime(DateTime dt, RoundToOptions rt)
        {
            if (rt >= RoundToOptions.Day)
            {
                return dt.ToString("d");
            }
            else
            {
                return dt.ToString();
            }
        }
    }
}
