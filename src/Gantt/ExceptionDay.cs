/*
 * Describes one calendar date that departs from the normal schedule, with an optional name and a
 * read-only list of working-time periods, and turns it into text and back. ToString writes
 * "Name:yyyy-M-d" (just the date when the name is empty), then " TimePeriod " and the comma-joined
 * periods if there are any. ParseExceptionDay splits on that keyword, then on ':', and hands the
 * period text to Calendar.GetWorkingTimes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelleRa.Windows.Controls.Gantt
{
   public class ExceptionDay
    {
        
        public ExceptionDay(string name, DateTime date)
        {
            Name = name;
            // Only the date part is kept, so 2020-01-05 14:30 is stored as 2020-01-05 00:00.
            Date = date.Date;
            TimePeriods = new System.Collections.ObjectModel.ReadOnlyCollection<WorkDayWorkingTime>(new List<WorkDayWorkingTime>());
        }

        public ExceptionDay(string name, DateTime date, List<WorkDayWorkingTime> timePeriods):this(name, date)
        {
            // Replaces the empty collection set by the chained constructor; the read-only wrapper
            // sits over the caller's list, so later changes to that list still show through.
            TimePeriods = new System.Collections.ObjectModel.ReadOnlyCollection<WorkDayWorkingTime>(timePeriods);
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<WorkDayWorkingTime> TimePeriods { get; private set; }
        
        public string Name { get; internal set; }
        public DateTime Date { get; internal set; }
        
        public static ExceptionDay ParseExceptionDay(string excepDayString)
        {
            ExceptionDay result = null;
            string exceptDayName = string.Empty;
            DateTime exceptDayDate = DateTime.MinValue;
            
            string[] stringsToParse = excepDayString.Split(new string[]{"TimePeriod"}, StringSplitOptions.None);
            string[] daysToParse = stringsToParse[0].Split(new char[] { ':' });
            // A day part with more than one ':' matches neither branch, so result stays null
            // unless a periods part follows.
            if (daysToParse.Length == 2)
            {
                var parsedDateTime = DateTime.Parse(daysToParse[1]);
                exceptDayDate = parsedDateTime.Date;
                exceptDayName = daysToParse[0];
                result = new ExceptionDay(exceptDayName, exceptDayDate);
            }
            else if (daysToParse.Length == 1)
            {
                exceptDayDate = DateTime.Parse(daysToParse[0]).Date;
                
                result = new ExceptionDay(string.Empty, exceptDayDate);
            }
            
            // Now lets see if the day has working times. The next split will generate two strings
            // the first one containing the Day info and the second - the working times.
            if (stringsToParse.Length == 2)
            {
                // Rebuilds the day from the name and date found above; text with more than one
                // TimePeriod keyword skips this and keeps no periods.
                result = new ExceptionDay(exceptDayName, exceptDayDate, Calendar.GetWorkingTimes(stringsToParse[1]));
            }

            return result;
        }

        public override string ToString()
        {
            string resultStr = string.Empty;
            string workingTimes = string.Empty;

            if (TimePeriods.Count > 0)
            {
                workingTimes += " TimePeriod " + string.Join(",",TimePeriods.Select(t => t.ToString()));
            }
            

            string day = Date.ToString("yyyy-M-d");
            if (Name == string.Empty)
            {
                resultStr = string.Format("{0}{1}", day, workingTimes);
            }
            else
            {
                resultStr = string.Format("{0}:{1}{2}", Name,day, workingTimes);
            }
         
            return resultStr;
        }
    }
}
