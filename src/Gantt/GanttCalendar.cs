using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Windows.Data;
using System.Collections.ObjectModel;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Defines the working times of a week.
    /// </summary>
    public class Calendar
    {
        /// <summary>
        /// Gets the list of holiday.
        /// </summary>
        /// <value>The holiday date-time list</value>
        public DateList HolidayList
        {
            get
            {
                return _holidayList;
            }
        }

        /// <summary>
        /// Gets or sets the name of the Calendar.
        /// </summary>
        /// <value>The name of the Calendar.</value>
        public string Name { get; protected set; }

        /// <summary>
        /// Gets or sets the WeekDay Collection.
        /// </summary>
        /// <value>The week days.</value>
        public ReadOnlyCollection<WeekDay> WeekDays
        {
            get { return _weekDays; }
            protected set { _weekDays = value; }
        }

        /// <summary>
        /// Gets or sets the ID of the Calendar.
        /// </summary>
        /// <value>The ID of the Calendar.</value>
        public int ID
        {
            get { return id; }
            protected set { id = value; }
        }

        /// <summary>
        /// Gets the schedule for this calendar.
        /// </summary>
        /// <value>The schedule.</value>
        public MelleRa.Windows.Controls.Gantt.WorkTimeSchedule Schedule
        {
            get
            {
                // Built once on first access and cached; later changes to the calendar are not
                // seen by the cached schedule.
                if (_schedule == null)
                {
                    _schedule = CreateSchedule(this);
                }

                return _schedule;
            }
        }

        /// <summary>
        /// Creates a Timeline schedule.
        /// </summary>
        /// <param name="calendar">The calendar object.</param>
        /// <returns>A Timeline schedule.</returns>
        public static WorkTimeSchedule CreateSchedule(Calendar calendar)
        {
            WorkTimeSchedule tmpSchedule = new WorkTimeSchedule(calendar.Name,
                                                            delegate(DateTime date)
                                                            {

                                                                return calendar.GetWorkingTimes(date);

                                                            });
            return tmpSchedule;
        }

        /// <summary>
        /// Gets the working times for a specific date.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns>a time period collection consisting of a list of workingtimes</returns>
        public TimePeriodCollection GetWorkingTimes(DateTime date)
        {
            WeekDay day = WeekDays[(int)date.DayOfWeek];
            if (IsHoliday(date))
            {
                // Holidays return null rather than an empty collection.
                return null;
            }
            TimePeriodCollection workingPeriods = new TimePeriodCollection();
            List<WorkDayWorkingTime> days = GetWorkDayWorkingTimes(date.DayOfWeek);
            foreach (WorkDayWorkingTime time in days)
            {
                workingPeriods.Add(new TimePeriod(date.Date + time.From, date.Date + time.To));
            }
            return workingPeriods;
        }

        /// <summary>
        /// Gets the list of WorkDay WorkingTimes.
        /// </summary>
        /// <param name="dayOfWeek">The day of week to query.</param>
        /// <returns>A list of working times for a WeekDay.</returns>
        public List<WorkDayWorkingTime> GetWorkDayWorkingTimes(System.DayOfWeek dayOfWeek)
        {
            WeekDay day = WeekDays[(int)dayOfWeek];
            if (day.WorkingTimes.Count > 0)
            {
                return day.WorkingTimes;
            }
            else
            {
                //default empty working day.
                return new List<WorkDayWorkingTime>() { new WorkDayWorkingTime(TimeSpan.FromHours(0), TimeSpan.FromHours(24)) };
            }
        }

        /// <summary>
        /// Determines whether the specified date is holiday.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns>
        /// 	<c>true</c> if the specified date is a holiday; otherwise, <c>false</c>.
        /// </returns>
        public bool IsHoliday(DateTime date)
        {
            WeekDay weekDay = WeekDays[(int)date.DayOfWeek];
            // Calendars made by the protected constructor may have no holiday list, so only the
            // week day is checked then.
            if (_holidayList == null)
            {
                return !weekDay.IsWorkingDay;
            }
            else
            {
                // Holidays are stored as dates without time, so the date part is compared.
                return !weekDay.IsWorkingDay || _holidayList.Contains(date.Date);
            }
        }

        /// <summary>
        /// Creates the schedule from a calendar definition string.
        /// </summary>
        /// <param name="scheduleDefitionString">The schedule defition string.</param>
        /// <returns>A Timeline schedule.</returns>
        public static WorkTimeSchedule CreateSchedule(string scheduleDefitionString)
        {
            Calendar tmpWTS = new Calendar(scheduleDefitionString);
            return CreateSchedule(tmpWTS);
        }

        private ReadOnlyCollection<WeekDay> _weekDays;
        private DateList _holidayList;
        private int id;
        private WorkTimeSchedule _schedule;

        /// <summary>
        /// Creates an empty calendar for derived classes.
        /// </summary>
        protected Calendar()
        {
        }

        /// <summary>
        /// Initializes a new instance of the Calendar class from a schedule string of the format:
        /// "SUN;MON 09:00:00 13:00:00,14:00:00 18:00:00;TUE 08:00:00 17:00:00;FRI 08:00:00 1.00:00:00;HOL 2010-09-12;2010-11-25"
        /// The week day part is a semi colon seperated list of days, each optionally followed by a comma seperated
        /// list of working periods given as a start and an end time. A day without periods works the whole day
        /// and a day that is omitted is a non working day.
        /// The optional list of holidays follows "HOL" as semi colon seperated dates in the format yyyy-M-d.
        /// </summary>
        /// <param name="scheduleString">The schedule string Definition</param>
        public Calendar(string scheduleString)
        {
            this._holidayList = new DateList();
            // Week days are parsed before holidays; both parse the text before "HOL".
            this.WeekDays = new ReadOnlyCollection<WeekDay>(CreateWeekDayList(scheduleString));
            CreateCalendarFromScheduleString(scheduleString);
            this.id = -1;
            this.Name = string.Empty;

        }

        /// <summary>
        /// Initializes a new instance of the Calendar class with a name and a schedule string
        /// of the format described for <see cref="Calendar(string)"/>.
        /// </summary>
        /// <param name="CalendarName">Name of the Calendar.</param>
        /// <param name="scheduleString">The schedule string.</param>
        public Calendar(string CalendarName, string scheduleString)
            : this(scheduleString)
        {
            this.Name = CalendarName;
        }

        /// <summary>
        /// Initializes a new instance of the Calendar class.
        /// Constructs a calendar from a weekday list with an empty holiday list.
        /// </summary>
        /// <param name="id">Id of the calendar in the database.</param>
        /// <param name="weekDays">The list of weekdays.</param>
        /// <param name="name">The calendar name.</param>
        public Calendar(int id, List<WeekDay> weekDays, string name)
        {
            this.WeekDays = new ReadOnlyCollection<WeekDay>(weekDays);
            this._holidayList = new DateList();
            this.id = id;
            this.Name = name;
        }

        /// <summary>
        /// Creates tje HOliday list from the schedule definition
        /// </summary>
        /// <param name="scheduleDefitionString">String Definition of the calendar</param>
        private void CreateCalendarFromScheduleString(string scheduleDefitionString)
        {
            // Everything after the first "HOL" is taken as the holiday part, so "HOL" must not
            // appear among the week day definitions.
            string[] defTuples = scheduleDefitionString.Split(new string[] { "HOL" }, StringSplitOptions.None);
            string[] holidayTuples = null;
            //the weekdays definitions
            string tempWorkingDays = defTuples[0].Trim(new char[] { ' ', ';' });
            string[] WeekDayTuples = tempWorkingDays.Split(';');
            //parse the exceptions.
            if (scheduleDefitionString.Contains("HOL"))
            {
                string tempHolidays = defTuples[1].Trim(new char[] { ' ', ';' });
                holidayTuples = tempHolidays.Split(';');
            }
                   
            string sBuffer = string.Empty;
            if (holidayTuples != null)
            {
                try
                {
                    foreach (string tStr in holidayTuples)
                    {
                        sBuffer = tStr;
                        // Parsing uses the current culture; the time of day is dropped and
                        // duplicate dates are skipped.
                        DateTime date = DateTime.Parse(tStr).Date;
                        if (!_holidayList.Contains(date))
                            _holidayList.Add(date);
                    }
                }
                catch (System.Exception)
                {
                    // sBuffer holds the entry that failed so the message names it.
                    throw new Exception("Invalid " + sBuffer + " Date value encountered in this Calendar definition string: " + scheduleDefitionString);
                }
            }
        }

        /// <summary>
        /// Parses the schedule defition string and returns the list of working days.
        /// Includes the undefined weekdays (i.e. if a day is missing from the exception string a week day will be added anyway
        /// to represent this missing day.
        /// </summary>
        /// <param name="scheduleDefitionString">The string definition</param>
        /// <returns>A list of week days.</returns>
        private List<WeekDay> CreateWeekDayList(string scheduleDefitionString)
        {
            string[] defTuples = scheduleDefitionString.Split(new string[] { "HOL" }, StringSplitOptions.None);
            return ParseWeekDays(defTuples[0]);
        }

        /// <summary>
        /// Parses a week day definition string and outputs a list of WeekDay objects.
        /// </summary>
        /// <param name="weekDayString">The week day string definition.</param>
        /// <returns>A list of WeekDay objects.</returns>
        public static List<WeekDay> ParseWeekDays(string weekDayString)
        {
            string tmpStr = weekDayString.Trim(new char[] { ' ', ';' });
            string[] weekDayTuples = tmpStr.Split(';');
            List<WeekDay> WeekDays = new List<WeekDay>();
            for (int i = 0; i < 7; i++)
            {
                // Days omitted from the string are non-working, unlike
                // CalendarWithExceptions.ParseWeekDays, where they stay Undefined.
                WeekDays.Add(new WeekDay(false));
            }
            // An empty string gives a week with no working days.
            if (weekDayString == string.Empty)
            {
                return WeekDays;
            }
            
            foreach (string weekDayTuple in weekDayTuples)
            {
                string tempStr = weekDayTuple.Trim();
                if (tempStr.Length < 3)
                {
                    throw new Exception("Encoutered a day value string: '" + tempStr.ToString() + "' that is smaller than 3 days.");
                }
                else
                {
                    string Day = tempStr.Substring(0, 3);
                    switch (Day.ToLower())
                    {
                        case "sun":
                            {
                                WeekDays[0] = new WeekDay(true, GetWorkingTimes(tempStr.Substring(3)));
                                break;
                            }
                        case "mon":
                            {
                                WeekDays[1] = new WeekDay(true, GetWorkingTimes(tempStr.Substring(3)));
                                break;
                            }
                        case "tue":
                            {
                                WeekDays[2] = new WeekDay(true, GetWorkingTimes(tempStr.Substring(3)));
                                break;
                            }
                        case "wed":
                            {
                                WeekDays[3] = new WeekDay(true, GetWorkingTimes(tempStr.Substring(3)));
                                break;
                            }
                        case "thu":
                            {
                                WeekDays[4] = new WeekDay(true, GetWorkingTimes(tempStr.Substring(3)));
                                break;
                            }
                        case "fri":
                            {
                                WeekDays[5] = new WeekDay(true, GetWorkingTimes(tempStr.Substring(3)));
                                break;
                            }
                        case "sat":
                            {
                                WeekDays[6] = new WeekDay(true, GetWorkingTimes(tempStr.Substring(3)));
                                break;
                            }
                        default:
                            {
                                throw new Exception("Invalid day name encountered: '" + Day + "'. Expected a day name of the form 'SUN', 'MON', etc.");
                            }
                    }
                }
            }
            return WeekDays;
        }

        /// <summary>
        /// Parses any working time string with a "," formatter to indicate different time periods in the same day.
        /// </summary>
        /// <param name="workingTimesString">The working times string.</param>
        /// <returns>A list of timespans.</returns>
        static internal List<WorkDayWorkingTime> GetWorkingTimes(string workingTimesString)
        {
            List<WorkDayWorkingTime> WorkingTimes = new List<WorkDayWorkingTime>();
            if (string.IsNullOrEmpty(workingTimesString))
            {
                //Return the default working hours for that day.
                WorkingTimes.Add(new WorkDayWorkingTime(new TimeSpan(0, 0, 0), new TimeSpan(24, 0, 0)));
                return WorkingTimes;
            }
            else
            {
                // A fixed culture keeps parsing of periods independent of the user's locale.
                CultureInfo info = new CultureInfo("en");
                workingTimesString = workingTimesString.Trim();
                string[] timeTuples = workingTimesString.Split(',');
                foreach (string str in timeTuples)
                {
                    string tempT = str.Trim();
                    // Each period is a start and an end separated by one space; extra tokens are
                    // ignored.
                    string[] fromTo = tempT.Split(' ');
                    if (fromTo.Length < 2)
                    {
                        throw new Exception("Expected 2 time span strings of the form '09:00:00 17:00:00'. Encountered string '" + tempT + "'");
                    }
                    
                    TimeSpan from;
                    if (!TimeSpan.TryParse(fromTo[0], info.DateTimeFormat, out from))
                    {
                        throw new Exception("Cannot parse working time string '" + fromTo[0] + "'. Should be of the format 09:00:00.");
                    }

                    TimeSpan to;               
                    if (!TimeSpan.TryParse(fromTo[1], info.DateTimeFormat, out to))
                    {
                        throw new Exception("Cannot parse working time string '" + fromTo[1] + "'. Should be of the format 09:00:00.");
                    }
                    // The end must be after the start, but may exceed a day, as in 08:00:00
                    // 1.00:00:00.
                    if (to <= from)
                    {
                        throw new Exception(string.Format("Error in '{0}' syntax. The end time for a day is earlier than the start time.", workingTimesString));
                    }
                    WorkingTimes.Add(new WorkDayWorkingTime(from, to));
                }
                return WorkingTimes;
            }
        }

        /// <summary>
        /// Creates a definition string for the timespans in WeekDay from a list of timespans.
        /// </summary>
        /// <param name="WorkingTimes">The working times.</param>
        /// <returns>Definition string.</returns>
        private string getWorkingTimesString(List<WorkDayWorkingTime> WorkingTimes)
        {
            string resultStr = string.Empty;
            foreach (WorkDayWorkingTime wTime in WorkingTimes)
            {
                resultStr += wTime.ToString() + ',';
            }
            return resultStr.TrimEnd(new char[] { ',' });
        }

        /// <summary>
        /// Constructs this calendar object to a string representation.
        /// </summary>
        /// <returns>The definition string.</returns>
        public override string ToString()
        {
            string outStr = string.Empty;
            for (int i = 0; i < _weekDays.Count; i++)
            {
                WeekDay day = _weekDays[i];
                // Non-working days are left out, which the parser reads back as non-working.
                if (day.IsWorkingDay)
                {
                    switch (i)
                    {
                        case 0:
                            {
                                outStr += "SUN " + getWorkingTimesString(day.WorkingTimes) + ';';
                                break;
                            }
                        case 1:
                            {
                                outStr += "MON " + getWorkingTimesString(day.WorkingTimes) + ';';
                                break;
                            }
                        case 2:
                            {
                                outStr += "TUE " + getWorkingTimesString(day.WorkingTimes) + ';';
                                break;
                            }
                        case 3:
                            {
                                outStr += "WED " + getWorkingTimesString(day.WorkingTimes) + ';';
                                break;
                            }
                        case 4:
                            {
                                outStr += "THU " + getWorkingTimesString(day.WorkingTimes) + ';';
                                break;
                            }
                        case 5:
                            {
                                outStr += "FRI " + getWorkingTimesString(day.WorkingTimes) + ';';
                                break;
                            }
                        case 6:
                            {
                                outStr += "SAT " + getWorkingTimesString(day.WorkingTimes) + ';';
                                break;
                            }
                    }
                }
            }
            if (_holidayList.Count > 0)
            {
                outStr += "HOL ";
                foreach (DateTime date in _holidayList)
                {
                    // Written as yyyy-M-d, for example 2010-9-12, and read back by DateTime.Parse.
                    outStr += date.ToString("yyyy-M-d") + ";";
                }
                outStr = outStr.TrimEnd(new char[] { ';' });
            }
            return outStr;
        }
    }

    /// <summary>
    /// A converter that converts a definition string into a WorkTimeSchedule object.
    /// </summary>
    public class StringToWorkTimeScheduleConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Converts the specified definition string into a WorkTimeSchedule.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>A WorkTimeSchedule object.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string defStr = (string)value;
            // Null or empty input yields no schedule instead of a calendar with no working days.
            if (String.IsNullOrEmpty(defStr)) return null;
            return Calendar.CreateSchedule(defStr);
        }

        /// <summary>
        /// Converting back is not supported.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>Never returns.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
