using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text.RegularExpressions;

using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// A collecion of date exceptions and weekday definitions that modify the
    /// working times of a BaseCalendar
    /// </summary>
    public class CalendarWithExceptions
    {
        /// <summary>
        /// A lookup list of working day exceptions
        /// </summary>
        public ReadOnlyLookUpList<DateTime, ExceptionDay> WorkingDayExceptions { get; private set; }

        /// <summary>
        /// A lookup list of non-working day exceptions
        /// </summary>
        public ReadOnlyLookUpList<DateTime, ExceptionDay> NonWorkingdayExceptions { get; private set; }

        /// <summary>
        /// A readonly list of week days definitions that specify the working times of each day
        /// </summary>
        public ReadOnlyCollection<WeekDay> ExceptionWeekDays { get; private set; }

        /// <summary>
        /// The calendar we are deriving from. All definitions in this object will
        /// override, hide, or add to this base calendar
        /// </summary>
        public Calendar BaseCalendar { get; private set; }

        /// <summary>
        /// Optional tag for user defined attached data
        /// </summary>
        public Object Tag { get; set; }

        /// <summary>
        /// Constructs an exceptioncalendar from a base calendar and a definition string.
        /// The definition format is detailed in the <see cref="Calendar"/> topic but with the
        /// addition of "WorkDaySpecific" and "WeekDaySpecific" definitions.
        /// <example>WorkDaySpecific 2011-10-01 10:00:00 1.00:00;2011-10-15 WeekDaySpecific Mon 11:00:00 1.00:00;Tue 08:00:00 12:00:00,13:00:00 17:00:00;Wed NWork</example>
        /// As well as the common definitions of a prefix of WorkDaySpecific or
        /// NonWorkDaySpecific one can also specify a WeekDay definition that starts with
        /// "WeekDaySpecific" and then specifies working time definitions for each day of the
        /// week. If a weekdays definition is omitted for a particulat day of the week then the
        /// BaseCalendar working times will be used for that day of the week. Similarly if any one of the
        /// three definitions are omitted (working days exceptions, non working days exceptions and
        /// weekday definitions) then the base calendar will be used.
        /// </summary>
        /// <param name="baseCalendar">The base calendar to work from</param>
        /// <param name="exceptionsDefinitionString">The exceptions definition string</param>
        public CalendarWithExceptions(Calendar baseCalendar, string exceptionsDefinitionString)
        {
            // The base calendar is stored before parsing; IsHoliday and GetWorkingTimes fall back
            // to it whenever no exception or week day definition applies.
            BaseCalendar = baseCalendar;
            ExceptionList workingDayExceptions = new ExceptionList();
            ExceptionList nonWorkingdayExceptions = new ExceptionList();
            List<WeekDay> täringWeedDays = new List<WeekDay>();
            // The three lists are filled in place; when the string has no WeekDaySpecific part,
            // seven Undefined entries are added so indexing by DayOfWeek never goes out of range.
            ParseExceptionsList(exceptionsDefinitionString, ref workingDayExceptions, ref nonWorkingdayExceptions, ref täringWeedDays);
            this.WorkingDayExceptions = new ReadOnlyLookUpList<DateTime, ExceptionDay>(workingDayExceptions);
            this.NonWorkingdayExceptions = new ReadOnlyLookUpList<DateTime, ExceptionDay>(nonWorkingdayExceptions);
            this.ExceptionWeekDays = new ReadOnlyCollection<WeekDay>(täringWeedDays);
        }


        /// <summary>
        /// Determines whether the specified day is a holiday or not considering any working
        /// or non working exceptions etc.
        /// </summary>
        /// <param name="date">A datetime value that specifies the day</param>
        /// <returns>True if this is considered a holiday with respect to the calendar configuation</returns>
        public bool IsHoliday(DateTime date)
        {
            // Working day exceptions are checked first, so a date listed as a working exception is
            // never a holiday even if the base calendar marks it as one.
            if (this.WorkingDayExceptions.ContainsKey(date))
            {
                return false;
            }
            if (this.NonWorkingdayExceptions.ContainsKey(date))
            {
                return true;
            }
            //check any exception weekday settings
            WeekDay weekDay = this.ExceptionWeekDays[(int)date.DayOfWeek];
            // An Undefined week day defers to the base calendar; a defined one decides on its own,
            // whatever the base calendar says.
            if (!weekDay.IsUndefined)
            {
                if (!weekDay.IsWorkingDay)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            // Only reached when neither a date exception nor a defined week day applies.
            return this.BaseCalendar.IsHoliday(date);
        }

        /// <summary>
        /// Returns the working times of a specific day.
        /// </summary>
        /// <param name="date">A Datetime value that specifies the day to query</param>
        /// <returns>A list of workday definitions</returns>
        public List<WorkDayWorkingTime> GetWorkingTimes(DateTime date)
        {
            //get the exception workingday definition first.
            ExceptionDay exceptionDay = WorkingDayExceptions[date.Date];
            // A working exception with no periods falls through to the week day and base
            // definitions rather than yielding an empty day.
            if (exceptionDay != null && exceptionDay.TimePeriods.Count > 0)
            {
                //its an exception day so return the workingtimes
                return exceptionDay.TimePeriods.ToList();
            }

            //get the week day exception
            WeekDay weedDay1 = this.ExceptionWeekDays[(int)date.DayOfWeek];
            if (!weedDay1.IsUndefined)
            {
                List<WorkDayWorkingTime> workingTimes = this.ExceptionWeekDays[(int)date.DayOfWeek].WorkingTimes;
                // A defined working week day with an empty list of periods also falls back to the
                // base calendar times.
                if (workingTimes.Count > 0)
                {
                    return workingTimes;
                }
            }
            //not an exception day so return the WorkingTimes of the weekday we are looking for
            return this.BaseCalendar.GetWorkDayWorkingTimes(date.DayOfWeek);
        }

        /// <summary>
        /// Parses an exceptions definition string and returns the lists of exceptions
        /// and weekdays with their definitions. If there is no specific information for a definition type
        /// then an empty list is returned. For example if there is no definition for the working days then
        /// an empty list is returned for WorkingDayExceptions
        /// </summary>
        /// <param name="exceptionsDefinitionString">The definition string to parse.</param>
        /// <param name="workingDayExceptions">The returned workingday exceptions</param>
        /// <param name="nonWorkingdayExceptions">The non working day exceptions</param>
        /// <param name="exceptionWeekDays">The definition of week days</param>
        public static void ParseExceptionsList(string exceptionsDefinitionString,
                                              ref ExceptionList workingDayExceptions,
                                              ref ExceptionList nonWorkingdayExceptions,
                                              ref List<WeekDay> exceptionWeekDays
                                              )
        {
            //split the string
            //there are only 3 possibilities for exception. Strip out WorkDay,NonWorkDay and WeekDay
            string[] multiEceptions = exceptionsDefinitionString.Split(new string[] { "WorkDaySpecific", "NonWorkDaySpecific", "WeekDaySpecific" },
                                                                        StringSplitOptions.RemoveEmptyEntries);
            // Either array stays null when its prefix is absent; ParseExceptionDays is only called
            // when the matching index is not -1.
            string[] tempWorkingDayExceptions = null;
            string[] tempNonWorkingDayExceptions = null;

            #region parse the date definitions
            // Removing "NonWorkDaySpecific" first matters because it contains "WorkDaySpecific";
            // without this an index search for the shorter word would also match the longer one.
            string tempExceptionsDefinitionString = exceptionsDefinitionString;
            int nonWorkingDayExceptionsIndex = tempExceptionsDefinitionString.IndexOf("NonWorkDaySpecific");
            if (nonWorkingDayExceptionsIndex != -1)
            {
                //note that the index is not necessarily matching the index in the array becuase
                //we are filtering. so we need to filter out of a temp string.
                tempExceptionsDefinitionString = Regex.Replace(exceptionsDefinitionString, "NonWorkDaySpecific", "");
            }

            //then the same for WorkDays I think this is overkill as it is more or less guaranteed. 
            //important though becuase we dont want the wrong one without getting an exception.
            int workingDayExceptionsIndex = tempExceptionsDefinitionString.IndexOf("WorkDaySpecific");
            // WorkDaySpecific is only taken as the first segment when it opens the string;
            // otherwise the NonWorkDaySpecific branch assumes non-working dates come first.
            // Segment order in the string therefore decides which array goes to which list.
            if (workingDayExceptionsIndex == 0 && workingDayExceptionsIndex != -1)
            {
                if (multiEceptions.Length > 0)
                {
                    // Segments keep the spaces and semicolons left by the split, for example "
                    // 2011-10-01;2011-10-15 " becomes "2011-10-01;2011-10-15".
                    string tStr = multiEceptions[0].Trim(new char[] { ' ', ';' });
                    tempWorkingDayExceptions = tStr.Split(';');
                    if (nonWorkingDayExceptionsIndex != -1 && multiEceptions.Length > 1)
                    {
                        string tStr1 = multiEceptions[1].Trim(new char[] { ' ', ';' });
                        tempNonWorkingDayExceptions = tStr1.Split(';');
                    }
                }
            }
            else if (nonWorkingDayExceptionsIndex != -1)
            {

                if (multiEceptions.Length > 0)
                {
                    string tStr = multiEceptions[0].Trim(new char[] { ' ', ';' });
                    tempNonWorkingDayExceptions = tStr.Split(';');
                    if (workingDayExceptionsIndex != -1 && multiEceptions.Length > 1)
                    {
                        string tStr1 = multiEceptions[1].Trim(new char[] { ' ', ';' });
                        tempWorkingDayExceptions = tStr1.Split(';');
                    }
                }
            }

            // Any parse failure is rethrown with the full definition string so the bad input is
            // visible; the inner exception is not kept.
            try
            {
                
                if (workingDayExceptionsIndex != -1)
                {
                    workingDayExceptions = CalendarWithExceptions.ParseExceptionDays(tempWorkingDayExceptions);
                }
                if (nonWorkingDayExceptionsIndex != -1)
                {
                    nonWorkingdayExceptions = CalendarWithExceptions.ParseExceptionDays(tempNonWorkingDayExceptions);
                }
            }
            catch (Exception)
            {
                throw new Exception("Invalid Date format encountered in this CalendarWithException definition string: " + exceptionsDefinitionString);
            }

            //remove any days with the same dates from non working day definitions
            foreach (ExceptionDay day in nonWorkingdayExceptions)
            {
                if (workingDayExceptions[day.Date] != null)
                {
                    workingDayExceptions.Remove(day.Date);
                }
            }
            #endregion

            #region parse the weekday definitions

            if (exceptionsDefinitionString.IndexOf("WeekDaySpecific") != -1)
            {
                // The week day segment follows the date segments, so its index in the split array
                // is the number of date prefixes present: 2, 1 or 0.
                int arrayIndex = 2;
                if (workingDayExceptionsIndex == -1 || nonWorkingDayExceptionsIndex == -1)
                {
                    arrayIndex = 1;
                }
                if (workingDayExceptionsIndex == -1 && nonWorkingDayExceptionsIndex == -1)
                {
                    arrayIndex = 0;
                }
 
                exceptionWeekDays = ParseWeekDays(multiEceptions[arrayIndex]);
            }
            else
            {
                // With no week day part every day is Undefined, so all week day queries reach the
                // base calendar.
                for (int i = 0; i < 7; i++)
                {
                    exceptionWeekDays.Add(WeekDay.Undefined);
                }
            }

            #endregion
        }

        /// <summary>
        /// Creates a work time schedule diagram for this calendar
        /// </summary>
        /// <param name="expCalendar">The calendar with exceptions</param>
        /// <returns>A schedule object</returns>
        public static WorkTimeSchedule CreateWorkTimeSchedule(CalendarWithExceptions expCalendar)
        {
            WorkTimeSchedule tmpSchedule = new WorkTimeSchedule(expCalendar.BaseCalendar.Name,
                                                                delegate(DateTime date)
                                                                {
                                                                    // Holidays give null instead of an empty collection,
                                                                    // so a non-working day has no periods at all.
                                                                    if (!expCalendar.IsHoliday(date.Date))
                                                                    {
                                                                        TimePeriodCollection workingPeriods = new TimePeriodCollection();
                                                                        List<WorkDayWorkingTime> days = expCalendar.GetWorkingTimes(date.Date);
                                                                        foreach (WorkDayWorkingTime time in days)
                                                                        {
                                                                            // Periods are offsets from midnight, so a period of
                                                                            // 08:00 to 1.00:00 on 2011-10-01 runs from
                                                                            // 2011-10-01 08:00 to 2011-10-02 00:00.
                                                                            workingPeriods.Add(new TimePeriod(date.Date + time.From, date.Date + time.To, false));
                                                                        }
                                                                        return workingPeriods;
                                                                    }
                                                                    return null;
                                                                });
            return tmpSchedule;
        }

        /// <summary>
        /// Parses a week day definition string. A definition string takes the form of:
        /// Sun NWork; Mon 09:00:00 13:00:00,14:00:00 18:00:00; Tue 08:00:00 1.00:00:00;
        /// </summary>
        /// <param name="weekDaySpecificString">Thedefinition string</param>
        /// <returns>A list of weekday definitions</returns>
        public static List<WeekDay> ParseWeekDays(string weekDaySpecificString)
        {
            string tmpStr = weekDaySpecificString.Trim(new char[] { ' ', ';' });
            string[] weekDayTuples = tmpStr.Split(';');
            List<WeekDay> WeekDays = new List<WeekDay>();
            for (int i = 0; i < 7; i++)
            {
                // Days not named in the string stay Undefined and fall back to the base calendar,
                // unlike Calendar.ParseWeekDays, which makes them non-working.
                WeekDays.Add(WeekDay.Undefined);
            }

            //parse the week  days string
            foreach (string weekDayTuple in weekDayTuples)
            {
                string tempStr = weekDayTuple.Trim();
                if (tempStr.Length < 3)
                {
                    throw new Exception("Encoutered a day value string: '" + tempStr + "' that is smaller than 3 days.");
                }

                WeekDay weekDay;
                // The first three characters name the day and the rest holds its periods, so "Mon
                // 09:00:00 17:00:00" gives "Mon" and " 09:00:00 17:00:00".
                string Day = tempStr.Substring(0, 3);
                string workingTimes = tempStr.Substring(3);
                // NWork is matched without regard to case and surrounding spaces.
                if (workingTimes.Trim(new char[] { ' ' }).ToLower() == "nwork")
                {
                    weekDay = new WeekDay(false);
                }
                else
                {
                    // A day name alone, such as "Tue", means a working day of 00:00 to 24:00.
                    if (workingTimes == string.Empty)
                    {
                        //its a working day with the default timespan.
                        workingTimes = "00:00:00 1.00:00:00";
                    }
                    weekDay = new WeekDay(true, Calendar.GetWorkingTimes(workingTimes));
                }

                // Array positions match System.DayOfWeek, Sunday 0 to Saturday 6; a day named
                // twice keeps its last definition.
                switch (Day.ToLower())
                {
                    case "sun":
                        {
                            WeekDays[0] = weekDay;
                            break;
                        }
                    case "mon":
                        {
                            WeekDays[1] = weekDay;
                            break;
                        }
                    case "tue":
                        {
                            WeekDays[2] = weekDay;
                            break;
                        }
                    case "wed":
                        {
                            WeekDays[3] = weekDay;
                            break;
                        }
                    case "thu":
                        {
                            WeekDays[4] = weekDay;
                            break;
                        }
                    case "fri":
                        {
                            WeekDays[5] = weekDay;
                            break;
                        }
                    case "sat":
                        {
                            WeekDays[6] = weekDay;
                            break;
                        }
                    default:
                        {
                            throw new Exception("Invalid day name encountered: '" + Day + "'. Expected a day name of the form 'SUN', 'MON', etc.");
                        }
                }
            }
            return WeekDays;
        }

        /// <summary>
        /// Parses a list of exception day definitions, one definition per entry.
        /// A day whose date is already in the list is skipped.
        /// </summary>
        /// <param name="exceptionDays">The list of the string representing the ExceptionDay definitions</param>
        /// <returns>A ExceptionList</returns>
        public static ExceptionList ParseExceptionDays(string[] exceptionDays)
        {
            ExceptionList DayDefinitions = new ExceptionList();
            foreach (string day in exceptionDays)
            {
                ExceptionDay tmpExceptionDay = ExceptionDay.ParseExceptionDay(day);

                if (tmpExceptionDay != null)
                {
                    // When a date appears more than once, only its first definition is kept.
                    if (!DayDefinitions.ContainsKey(tmpExceptionDay.Date))
                    {
                        DayDefinitions.Add(tmpExceptionDay);
                    }
                }
            }
            return DayDefinitions;
        }

        /// <summary>
        /// Converts the calendar with exceptions to a string of the form specified in the constructor
        /// </summary>
        /// <returns>The string representing this calendar with exceptions</returns>
        public override string ToString()
        {
            string workingDayExceptionsStr = string.Empty; ;
            string nonWorkingdayExceptionsStr = string.Empty; ;
            string exceptionWeekDaysStr = string.Empty;
            string outStr = string.Empty;
            workingDayExceptionsStr = (this.WorkingDayExceptions.GetLookUpList() as ExceptionList).ToString(); ;
            nonWorkingdayExceptionsStr = (this.NonWorkingdayExceptions.GetLookUpList() as ExceptionList).ToString();

            //if we have weekday specifics
            if (this.ExceptionWeekDays.Count(x => !x.IsUndefined) > 0)
            {
                exceptionWeekDaysStr += " WeekDaySpecific ";
                for (int i = 0; i < this.ExceptionWeekDays.Count; i++)
                {
                    WeekDay day = this.ExceptionWeekDays[i];
                    string dayStr = DateTimeFormatInfo.InvariantInfo.GetDayName((DayOfWeek)i).Substring(0, 3);
                    if (!day.IsUndefined)
                    {
                        if (day.IsWorkingDay)
                        {
                            exceptionWeekDaysStr += string.Format("{0} {1};",
                                                                  dayStr,
                                                                  string.Join(",",
                                                                              day.WorkingTimes.Select(t => t.ToString())));
                        }
                        else
                        {
                            exceptionWeekDaysStr += string.Format("{0} NWork;", dayStr);
                        }
                    }
                }
            }

            if (workingDayExceptionsStr != string.Empty)
            {
                outStr += "WorkDaySpecific " + workingDayExceptionsStr;
            }
            if (nonWorkingdayExceptionsStr != string.Empty)
            {
                outStr += " NonWorkDaySpecific " + nonWorkingdayExceptionsStr;
            }
            if (exceptionWeekDaysStr != string.Empty)
            {
                outStr += exceptionWeekDaysStr;
            }
            // Sections are written working, non-working, then week days, the order the parser
            // expects when both date prefixes are present.
            return outStr.TrimEnd().TrimStart();
        }
    }
}
