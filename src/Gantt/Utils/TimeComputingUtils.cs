using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MelleRa.Windows.Controls.Gantt.Utils
{
/// <summary>
/// Converts time amounts between time scale units and turns unit offsets into dates, using a
/// WorkTimeSchedule where one is given. Without a schedule a day is 24 hours, a week 7 days, a
/// month 30 days and a year 365 days.
/// </summary>
public class TimeComputingUtils
{
    /// <summary>
    /// Add the specified number of units defined by tsType to the time.
    /// </summary>
    /// <param name="tsType"></param>
    /// <param name="time"></param>
    /// <param name="units"></param>
    /// <returns></returns>
    internal static DateTime AddTimeScaleUnit( TimeScaleType tsType, DateTime time, int units )
    {
        // Weeks are 7 calendar days. AddMonths and AddYears clamp to the last valid day, so Jan 31
        // plus one month gives the last day of February. Any other scale throws.
        switch ( tsType )
        {
            case TimeScaleType.Years:
                return time.AddYears( units );
            case TimeScaleType.Months:
                return time.AddMonths( units );
            case TimeScaleType.Weeks:
                return time.AddDays( 7 * units );
            case TimeScaleType.Days:
                return time.AddDays( units );
            case TimeScaleType.Hours:
                return time.AddHours( units );
            case TimeScaleType.Minutes:
                return time.AddMinutes( units );
            default:
                throw new Exception( string.Format( "Specified tsType:{0} not supported in AddTimeScaleUnit.", tsType ) );
        }
    }


    /// <summary>
    /// A canonical method for converting units from one timescale type to another.
    /// </summary>
    /// <param name="baseTimeScaleType"></param>
    /// <param name="sourceType"></param>
    /// <param name="sourceUnits"></param>
    /// <returns></returns>
    internal static double ConvertToApproxUnitsOfBaseType( TimeScaleType baseTimeScaleType, TimeScaleType sourceType, double sourceUnits )
    {
        // These are approximate factors: a year is 365 days or 52 weeks. For example, 2 years in
        // hours is 2 * 365 * 24 = 17520. A Years or Months source with any other base falls
        // through to ConvertToUnitsOfBaseType, which throws.
        if ( sourceType == TimeScaleType.Years )
        {
            switch ( baseTimeScaleType )
            {
                case TimeScaleType.Minutes:
                    return sourceUnits * 365 * 24 * 60;
                case TimeScaleType.Hours:
                    return sourceUnits * 365 * 24;
                case TimeScaleType.Days:
                    return sourceUnits * 365;
                case TimeScaleType.Weeks:
                    return sourceUnits * 52;
                case TimeScaleType.Months:
                    return sourceUnits * 12;
                case TimeScaleType.Years:
                    return sourceUnits;
            }
        }

        // A month is 30 days when converting to minutes or hours, 31 when converting to days and 4
        // when converting to weeks. For example, 1 month is 30 * 24 * 60 = 43200 minutes. Months
        // to Years returns 1 whatever sourceUnits is.
        if ( sourceType == TimeScaleType.Months )
        {
            switch ( baseTimeScaleType )
            {
                case TimeScaleType.Minutes:
                    return sourceUnits * 30 * 24 * 60;
                case TimeScaleType.Hours:
                    return sourceUnits * 30 * 24;
                case TimeScaleType.Days:
                    return sourceUnits * 31;
                case TimeScaleType.Weeks:
                    return sourceUnits * 4;
                case TimeScaleType.Months:
                    return sourceUnits;
                case TimeScaleType.Years:
                    return 1;
            }
        }
        // Weeks, Days, Hours and Minutes sources reach here and use fixed factors.
        return ConvertToUnitsOfBaseType( baseTimeScaleType, sourceType, sourceUnits );
    }

    /// <summary>
    /// Another variation
    /// </summary>
    /// <param name="baseTimeScaleType"></param>
    /// <param name="sourceType"></param>
    /// <param name="sourceUnits"></param>
    /// <returns></returns>
    internal static double ConvertToUnitsOfBaseType( TimeScaleType baseTimeScaleType, TimeScaleType sourceType, double sourceUnits )
    {
        // Fixed-length conversions between weeks, days, hours and minutes; 90 minutes to hours
        // gives 1.5. Converting any of these to Months or Years returns 1 whatever the amount. Any
        // other source type throws.
        if ( sourceType == TimeScaleType.Weeks )
        {
            switch ( baseTimeScaleType )
            {
                case TimeScaleType.Minutes:
                    return sourceUnits * 60 * 24 * 7;
                case TimeScaleType.Hours:
                    return sourceUnits * 24 * 7;
                case TimeScaleType.Days:
                    return sourceUnits * 7;
                case TimeScaleType.Weeks:
                    return sourceUnits;
                case TimeScaleType.Months:
                case TimeScaleType.Years:
                    return 1;
            }
        }
        if ( sourceType == TimeScaleType.Days )
        {
            switch ( baseTimeScaleType )
            {
                case TimeScaleType.Minutes:
                    return sourceUnits * 60 * 24;
                case TimeScaleType.Hours:
                    return sourceUnits * 24;
                case TimeScaleType.Days:
                    return sourceUnits;
                case TimeScaleType.Weeks:
                    return sourceUnits / 7;
                case TimeScaleType.Months:
                case TimeScaleType.Years:
                    return 1;
            }
        }
        if ( sourceType == TimeScaleType.Hours )
        {
            switch ( baseTimeScaleType )
            {
                case TimeScaleType.Minutes:
                    return sourceUnits * 60;
                case TimeScaleType.Hours:
                    return sourceUnits;
                case TimeScaleType.Days:
                    return sourceUnits / 24;
                case TimeScaleType.Weeks:
                    return sourceUnits / 7 / 24;
                case TimeScaleType.Months:
                case TimeScaleType.Years:
                    return 1;
            }
        }
        if ( sourceType == TimeScaleType.Minutes )
        {
            switch ( baseTimeScaleType )
            {
                case TimeScaleType.Minutes:
                    return sourceUnits;
                case TimeScaleType.Hours:
                    return sourceUnits / 60;
                case TimeScaleType.Days:
                    return sourceUnits / 24 / 60;
                case TimeScaleType.Weeks:
                    return sourceUnits / 7 / 24 / 60;
                case TimeScaleType.Months:
                case TimeScaleType.Years:
                    return 1;
            }
        }
        throw new NotSupportedException( "Not yet supported 2" );
    }

    /// <summary>
    /// Calculate the ending time given the starting DateTime 
    /// and timeunits for the base scale and starting and ending 
    /// time units expressed in that base scale.  For instance, 
    /// suppose baseScale is TimeScaleType.Days and startTime 
    /// represents 5/22/2008 0:0:0, startTimeUnits is .5 and 
    /// endTimeUnits is 1.5.  The starting time would therefore is
    /// 5/22/2008 12:0:0 and the ending time would be 5/23/2008 12:0:0.  
    /// Without a calendar, the calculation 
    /// assumes that 1 day == 24 hours and ignores the possibility of 
    /// weekends, non-working time, daylight savings switches, etc.  
    /// </summary>
    /// <param name="baseScaleType">base scale to use in the discourse</param>
    /// <param name="startTime">starting "time" value</param>
    /// <param name="startTimeUnits">starting time units as expressed in baseScale</param>
    /// <param name="endTimeUnits">ending time units as expressed in baseScale</param>
    /// <param name="calendar">object representing any working time or non-working time</param>
    /// <returns>Calculated ending time.</returns>
    public static DateTime ConvertToEndTimeInBaseScaleType( TimeScaleType baseScaleType, DateTime startTime, double startTimeUnits,
                                                            double endTimeUnits, WorkTimeSchedule calendar )
    {
        // Minutes and Hours add the unit difference as wall-clock time. With a calendar the result
        // is then moved forward to the next working time. For Days, the whole part of a unit value
        // picks the calendar day and the fractional part is a share of that day's working hours.
        // Other scales throw.
        switch ( baseScaleType )
        {
            case TimeScaleType.Minutes:
                if ( calendar == null )
                {
                    return startTime + TimeSpan.FromMinutes( endTimeUnits - startTimeUnits );
                }
                else
                {
                    var effortDuration = TimeSpan.FromMinutes( endTimeUnits - startTimeUnits );
                    DateTime xx = startTime + effortDuration;
                    return calendar.ConvertToNextWorkingTime( xx );
                }
            case TimeScaleType.Hours:
                if ( calendar == null )
                {
                    return startTime + TimeSpan.FromHours( endTimeUnits - startTimeUnits );
                }
                else
                {
                    var effortDuration = TimeSpan.FromHours( endTimeUnits - startTimeUnits );
                    DateTime xx = startTime + effortDuration;
                    return calendar.ConvertToNextWorkingTime( xx );
                }

            case TimeScaleType.Days:
                double startingTimeFloorInDays = Math.Floor( startTimeUnits );
                double endingTimeFloorInDays = Math.Floor( endTimeUnits );
                // Both values fall on the same day index, so only the fraction of one day is added
                // to startTime.
                if ( startingTimeFloorInDays == endingTimeFloorInDays )
                {
                    return startTime + TimeSpan.FromHours( ConvertToFractionalDurationInHours( startTime, endTimeUnits - startTimeUnits, calendar ) );
                }
                else
                {
                    if ( endTimeUnits > startTimeUnits )
                    {
                        DateTime calculatedStartDate = startTime.Date;
                        // Days counted from the start of the starting day to the ending day.
                        // Without a calendar, start 0.5 and end 1.5 gives floor(1.5 - 0) = 1 day,
                        // then 0.5 * 24 = 12 hours, so the result is 12:00 on the next day.
                        int daysToStartDate = ( int )Math.Floor( endTimeUnits - startingTimeFloorInDays );

                        //first advance the starting date by the number of calendar days given 
                        //by the endTimeUnits
                        calculatedStartDate += TimeSpan.FromDays( daysToStartDate );

                        //next, advance the starting date by the number of leading nonworking hours
                        //for the nonworking day.  The main reason for doing this is so that the
                        //starting date falls into a working period.  From that point on, we can
                        //get a good estimation of where the task ends.
                        calculatedStartDate +=
                            GetLeadingNonWorkingHours( calculatedStartDate.Date, calendar ) + TimeSpan.FromHours
                                                                                              ( ConvertToFractionalDurationInHours( calculatedStartDate.Date, endTimeUnits - endingTimeFloorInDays, calendar ) );
                        return calculatedStartDate;
                    }
                    else
                    {
                        DateTime calculatedStartDate = startTime.Date;
                        // Going backwards, start 1.2 and end -0.5 give ceil(1 - (-0.5)) = 2 days
                        // back. The fraction is then -0.5 - floor(-0.5) = 0.5 of that day,
                        // measured forward from its start.
                        int daysToStartDate = ( int )Math.Ceiling( startingTimeFloorInDays - endTimeUnits );

                        //first move the starting date back by the number of calendar days given 
                        //by the endTimeUnits
                        calculatedStartDate -= TimeSpan.FromDays( daysToStartDate );

                        //next, advance the starting date by the number of leading nonworking hours
                        //for the nonworking day.  The main reason for doing this is so that the
                        //starting date falls into a working period.  From that point on, we can
                        //get a good estimation of where the task ends.
                        calculatedStartDate +=
                            GetLeadingNonWorkingHours( calculatedStartDate.Date, calendar ) + TimeSpan.FromHours
                                                                                              ( ConvertToFractionalDurationInHours( calculatedStartDate.Date, endTimeUnits - endingTimeFloorInDays, calendar ) );
                        return calculatedStartDate;
                    }
                }
            default:
                throw new Exception( "Not supported yet." );
        }
    }

    /// <summary>
    /// Convert the specified value of timeUnits to a timespan.
    /// </summary>
    /// <param name="scaleType"></param>
    /// <param name="timeUnits"></param>
    /// <returns></returns>
    public static TimeSpan ConvertTimeUnitsToTimeSpan( TimeScaleType scaleType, double timeUnits )
    {
        // The inverse of ConvertTimeSpanToTimeUnits, using the same 30-day month and 365-day year,
        // so a round trip returns the original value.
        switch ( scaleType )
        {
            case TimeScaleType.Minutes:
                return TimeSpan.FromMinutes( timeUnits );
            case TimeScaleType.Hours:
                return TimeSpan.FromHours( timeUnits );
            case TimeScaleType.Days:
                return TimeSpan.FromDays( timeUnits );
            case TimeScaleType.Months:
                return TimeSpan.FromDays( timeUnits * 30 );
            case TimeScaleType.Weeks:
                return TimeSpan.FromDays( timeUnits * 7 );
            case TimeScaleType.Years:
                return TimeSpan.FromDays( timeUnits * 365 );
            default:
                throw new Exception( "Missing case for TimeScaleType: " + scaleType.ToString() + " in ConvertTimeUnitsToTimeSpan" );
        }
    }

    /// <summary>
    /// Convert the specified timespan to its equivalent value in time units.  
    /// </summary>
    /// <param name="baseScaleType"></param>
    /// <param name="ts"></param>
    /// <returns></returns>
    public static double ConvertTimeSpanToTimeUnits( TimeScaleType baseScaleType, TimeSpan ts )
    {
        // Months and years are divided by 30 and 365 days, which mirrors
        // ConvertTimeUnitsToTimeSpan.
        switch ( baseScaleType )
        {
            case TimeScaleType.Minutes:
                return ts.TotalMinutes;
            case TimeScaleType.Hours:
                return ts.TotalHours;
            case TimeScaleType.Days:
                return ts.TotalDays;
            case TimeScaleType.Months:
                return ts.TotalDays / 30;

            case TimeScaleType.Weeks:
                return ts.TotalDays / 7;

            case TimeScaleType.Years:
                return ts.TotalDays / 365;

            default:
                throw new Exception( "Missing case for TimeScaleType: " + baseScaleType.ToString() + " in ConvertTimeSpanToTimeUnits" );
        }
    }


    /// <summary>
    /// Calculates how many hours lie between two timestamps given the start time.
    /// </summary>
    /// <param name="baseScaleType">Time scale to use.</param>
    /// <param name="startTime">starting datetime</param>
    /// <param name="startTimeUnits">starting time in units as expressed in baseScaleType</param>
    /// <param name="endTimeUnits">ending time in units as expressed in baseScaleType</param>
    /// <param name="calendar">Object representing any working/nonworking time</param>
    /// <returns>Returns how many hours lie between the proposed starting time and the proposed ending
    /// time, which may be in the past or future</returns>
    public static double ConvertUnitsInBaseScaleTypeToDurationInHours( TimeScaleType baseScaleType, DateTime startTime, double startTimeUnits,
                                                                                double endTimeUnits, WorkTimeSchedule calendar )
    {
        // The result is signed: it is negative when endTimeUnits is before startTimeUnits. With a
        // calendar, Minutes and Hours count only working effort between the two wall-clock times.
        double result = 0;
        switch ( baseScaleType )
        {
            case TimeScaleType.Minutes:
                if ( calendar == null )
                {
                    return ( endTimeUnits - startTimeUnits ) / 60.0;
                }
                DateTime xx = startTime + TimeSpan.FromMinutes( endTimeUnits - startTimeUnits );
                var effort = calendar.GetEffort( startTime, xx );
                return effort.TotalHours;
            case TimeScaleType.Hours:
                if ( calendar == null )
                {
                    return endTimeUnits - startTimeUnits;
                }
                DateTime zz = startTime + TimeSpan.FromHours( endTimeUnits - startTimeUnits );
                var effort1 = calendar.GetEffort( startTime, zz );
                return effort1.TotalHours;
            case TimeScaleType.Days:
                double startingTimeFloorInDays = Math.Floor( startTimeUnits );
                double endingTimeFloorInDays = Math.Floor( endTimeUnits );
                if ( startingTimeFloorInDays == endingTimeFloorInDays )
                {
                    //the distance is all within the same day
                    return ConvertToFractionalDurationInHours( startTime, endTimeUnits - startTimeUnits, calendar );
                }
                else
                {
                    // This sums the rest of the first day, then each whole day in between, then
                    // the fraction of the last day, each scaled by that day's working hours.
                    // Without a calendar, start 0.25 and end 2.5 gives 18 + 24 + 12 = 54 hours,
                    // which is 2.25 * 24.
                    if ( endTimeUnits > startTimeUnits )
                    {
                        //for the start date, first take into account the fractional distance
                        //between the startingTimeFloorInDays and startTimeUnits, and take that
                        //into account
                        DateTime calculatedStartDate = startTime.Date;
                        result = ConvertToFractionalDurationInHours( calculatedStartDate.Date, ( 1 - ( startTimeUnits - startingTimeFloorInDays ) ), calendar );
                        // The loop runs floor(end - startFloor) - 1 times, once for each full day
                        // strictly between the first and the last day.
                        for ( int i = ( ( int )Math.Floor( endTimeUnits - startingTimeFloorInDays ) - 1 ); i >= 1; i-- )
                        {
                            calculatedStartDate += TimeSpan.FromDays( 1 );
                            result += ConvertToFractionalDurationInHours( calculatedStartDate.Date, 1, calendar );
                        }
                        //finally, take into account the fractional day portion for the ending date
                        calculatedStartDate += TimeSpan.FromDays( 1 );
                        result += ConvertToFractionalDurationInHours( calculatedStartDate.Date, ( endTimeUnits - endingTimeFloorInDays ), calendar );
                    }
                    else
                    {
                        //for the start date, first take into account the fractional distance
                        //between the startingTimeFloorInDays and startTimeUnits, and take that
                        //into account
                        DateTime calculatedStartDate = startTime.Date;
                        // Going backwards, start 1.5 and end -0.25 give 12 (the elapsed part of
                        // day 1) + 24 (day 0) + 6 (the last quarter of day -1) = 42 hours. This is
                        // negated to -42 below.
                        result = ConvertToFractionalDurationInHours( calculatedStartDate.Date, ( startTimeUnits - startingTimeFloorInDays ), calendar );
                        // floor(-1.25) + 1 = -1, so Abs gives 1 whole day to walk back across.
                        for ( int i = Math.Abs( ( int )Math.Floor( endTimeUnits - startingTimeFloorInDays ) + 1 ); i >= 1; i-- )
                        {
                            calculatedStartDate -= TimeSpan.FromDays( 1 );
                            result += ConvertToFractionalDurationInHours( calculatedStartDate.Date, 1, calendar );
                        }
                        //finally, take into account the fractional day portion for the ending date
                        calculatedStartDate -= TimeSpan.FromDays( 1 );
                        result += ConvertToFractionalDurationInHours( calculatedStartDate.Date, 1 - ( endTimeUnits - endingTimeFloorInDays ), calendar );
                        result = -1 * result;
                    }
                }
                break;
            default:
                throw new Exception( "Not supported yet." );
        }
        return result;
    }


    /// <summary>
    /// Computes the effort in terms of units of the base scale type for the given interval.
    /// </summary>
    /// <param name="baseScaleType">The base scale type for the units being computed. Units change from left to right.</param>
    /// <param name="left">Start time</param>
    /// <param name="right">End time</param>
    /// <param name="schedule">Schedule of the resource.</param>
    /// <returns></returns>
    public static double ConvertToUnitsOfBaseScaleType( TimeScaleType baseScaleType, DateTime left, DateTime right,
                                                            WorkTimeSchedule schedule )
    {
        // The bounds are swapped so every branch works on left <= right. The sign is restored
        // before returning.
        bool negative = left > right;
        double units = 0;
        if ( negative )
        {
            var dt = right;
            right = left;
            left = dt;
        }
        switch ( baseScaleType )
        {
            case TimeScaleType.Minutes:
                var ts = right - left;
                units = ts.TotalMinutes;
                break;
            case TimeScaleType.Hours:
                var ts1 = right - left;
                units = ts1.TotalHours;
                break;
            case TimeScaleType.Days:
                // On a single date this is the share of that date's working time covered. Across
                // dates it is the first partial day, plus whole calendar days in between counted
                // as 1 each regardless of schedule, plus the last partial day.
                if ( right.Date == left.Date )
                {
                    units = ConvertToFractionalWorkingDay( right.Date, left - left.Date, right - right.Date, schedule );
                }
                else
                {
                    double ufrd = ConvertToFractionalWorkingDay( left.Date, left - left.Date, TimeSpan.FromHours( 24 ), schedule );
                    // For example, 18:00 on day 0 to 06:00 on day 2 without a schedule: 0.25 + (2
                    // - 1) + 0.25 = 1.5 days.
                    ufrd += ( right - left.Date ).Days - 1;
                    ufrd += ConvertToFractionalWorkingDay( right.Date, TimeSpan.Zero, right - right.Date, schedule );

                    units = ufrd;
                }
                break;
            case TimeScaleType.Months:
                // Months throws here instead of using an approximation.
                throw new ArgumentException( "Not supported yet" );
            case TimeScaleType.Weeks:
                // Weeks and years reuse the Days result divided by 7 and 365.
                units = ConvertToUnitsOfBaseScaleType( TimeScaleType.Days, left, right, schedule ) / 7;
                break;
            case TimeScaleType.Years:
                units = ConvertToUnitsOfBaseScaleType( TimeScaleType.Days, left, right, schedule ) / 365;
                break;
        }
        if ( negative )
            units = -units;
        return units;
    }


    /// <summary>
    /// Returns valid time breaks for zooming views.
    /// </summary>
    /// <param name="viewStart">Current view start time</param>
    /// <param name="viewEnd">Current view end time</param>
    /// <param name="schedule">Schedule of the resource.</param>
    /// <param name="TimeBreaks"></param>
    /// <returns>true if the viewStart and viewEnd intervals don't break any working and nonworking periods</returns>
    public static bool GetTimeBreaks( DateTime viewStart, DateTime viewEnd, WorkTimeSchedule schedule, ref List<DateTime> TimeBreaks )
    {
        // Breaks are appended to the caller's list, never cleared. The order is viewStart, then
        // each working/non-working boundary inside the view, then viewEnd. An empty or reversed
        // view adds nothing and returns false.
        var period = viewEnd - viewStart;
        if ( period <= TimeSpan.Zero )
        {
            return false;
        }
        if ( schedule != null )
        {
            // true only when viewStart already lies in working time. This is the method's return
            // value when a schedule exists.
            bool result = schedule.ConvertToNextWorkingTime( viewStart ) == viewStart;
            TimeBreaks.Add( viewStart );
            var intervals
                = schedule.ConvertToNextWorkingTimeIntervals(
                    viewStart, period );
            // With no working interval in the view, only viewStart has been added, and the method
            // returns false.
            if ( intervals.Count == 0 )
            {
                return false;
            }
            if ( !result )
            {
                // viewStart is non-working, so the first working start is a break when it lies
                // inside the view.
                if ( intervals [ 0 ].Start < viewEnd )
                {
                    TimeBreaks.Add( intervals [ 0 ].Start );
                }
            }
            int n;
            // Wherever consecutive intervals leave a gap, the end of one and the start of the next
            // are both breaks. The loop stops at the first boundary at or past viewEnd.
            for ( n = 1; n < intervals.Count; n++ )
            {
                if ( intervals [ n ].Start != intervals [ n - 1 ].End )
                {
                    if ( intervals [ n - 1 ].End >= viewEnd )
                    {
                        break;
                    }
                    TimeBreaks.Add( intervals [ n - 1 ].End );
                    if ( intervals [ n ].Start >= viewEnd )
                    {
                        break;
                    }
                    TimeBreaks.Add( intervals [ n ].Start );
                }
            }
            // if all the records reviewed
            if ( n == intervals.Count )
            {
                if ( intervals [ n - 1 ].End < viewEnd )
                {
                    TimeBreaks.Add( intervals [ n - 1 ].End );
                }
            }
            TimeBreaks.Add( viewEnd );
            return result;
        }
        // Without a schedule the whole view is one unbroken span.
        TimeBreaks.Add( viewStart );
        TimeBreaks.Add( viewEnd );
        return true;
    }


    /// <summary>
    /// Creates a new instance of DateTime from the specified DateTime value, with its Kind property set to DateTimeKind.Utc.
    /// </summary>
    /// <remarks>
    /// This method allows you to set the Kind property of a DateTime instance without performing date and time conversions. 
    /// This method mirrors the SpecifyKind method.
    /// </remarks>
    /// <param name="dt">The DateTime value to be converted.</param>
    /// <returns></returns>
    public static DateTime ToUtcKind( DateTime dt )
    {
        // Ticks are kept, so the clock value is unchanged; only Kind is replaced.
        return new DateTime( dt.Ticks, DateTimeKind.Utc );
    }


    public static double GetRemainingDaysInMonth( DateTime startDate )
    {
        // This holds the last day of the month at midnight. The count includes startDate's own
        // day: 2008-05-22 00:00 gives 9 + 1 = 10, and a time of day makes it fractional.
        DateTime nextMonthFirstDay = ( new DateTime( startDate.Year, startDate.Month, 1, 0, 0, 0, DateTimeKind.Utc ) ).AddMonths( 1 ).AddDays( -1 );
        TimeSpan ts = nextMonthFirstDay - startDate;
        return ts.TotalDays + 1;
    }

    public static DateTime GetStartOfNextMonth( DateTime startDate )
    {
        return ( new DateTime( startDate.Year, startDate.Month, 1, 0, 0, 0, DateTimeKind.Utc ) ).AddMonths( 1 );
    }

    public static int GetDaysInMonth( DateTime startDate )
    {
        // The day number of the month's last day is the number of days in that month.
        DateTime nextMonthFirstDay = ( new DateTime( startDate.Year, startDate.Month, 1, 0, 0, 0, DateTimeKind.Utc ) ).AddMonths( 1 ).AddDays( -1 );
        return nextMonthFirstDay.Day;
    }

    internal static double GetRemainingDaysInYear( DateTime startDate )
    {
        // Same rule as GetRemainingDaysInMonth, counted to Dec 31.
        DateTime nextYearFirstDay = ( new DateTime( startDate.Year, 1, 1, 0, 0, 0, DateTimeKind.Utc ) ).AddYears( 1 ).AddDays( -1 );
        TimeSpan ts = nextYearFirstDay - startDate;
        return ts.TotalDays + 1;
    }

    public static DateTime GetStartOfNextYear( DateTime startDate )
    {
        return ( new DateTime( startDate.Year, 1, 1, 0, 0, 0, DateTimeKind.Utc ) ).AddYears( 1 );
    }

    internal static double GetRemainingDaysInWeek( DateTime startTime )
    {
        // The week start comes from the current UI culture, unlike FirstDayOfWeek, which always
        // uses Sunday.
        var ci = Thread.CurrentThread.CurrentUICulture;
        // set day of the week start index
        int dayIndex = ( int )startTime.DayOfWeek;
        dayIndex -= ( int )ci.DateTimeFormat.FirstDayOfWeek;

        if ( dayIndex < 0 )
        {
            // Wraps the index into 0..6 when the week starts after the given day's enum value.
            dayIndex = 7 + dayIndex;
        }
        // With a Sunday start, Wednesday 06:00 gives 7 - 3 - 0.25 = 3.75 days. Seconds are
        // ignored.
        return 7 - dayIndex - startTime.Hour / 24.0 - startTime.Minute / 1440.0;
    }

    public static DateTime GetStartOfNextWeek( DateTime startDate )
    {
        // Counting whole days from midnight of startDate's day, the result lands on midnight.
        DateTime dt = startDate.Date + TimeSpan.FromDays( GetRemainingDaysInWeek( startDate.Date ) );
        return CeilToNextDay( dt );
    }


    internal static int GetRemainingHoursInDay( DateTime startTime )
    {
        // Minutes are ignored, so any time in hour 0 gives 24.
        return 24 - startTime.Hour;
    }

    /// <summary>
    /// Utility method to add lag to an end time.  A lag is a time period that can either be
    /// positive or negative.  When lag is positive, it means produce a time that is that
    /// much into the future.  When negative, it means produce a time that is in the past.
    /// </summary>
    /// <param name="startTime">datetime that represents the starting time</param>
    /// <param name="lag">timespan that represents the desired lag span</param>
    /// <param name="schedule">Informs how to interpret working vs. nonworking time</param>
    /// <returns>A DateTime instance that accounts for the lag.</returns>
    public static DateTime AddLagToStartTime( DateTime startTime, TimeSpan lag, WorkTimeSchedule schedule )
    {
        // Without a schedule the lag is plain wall-clock time. With one, a zero or positive lag is
        // counted forward in working time and a negative lag backward.
        if ( schedule == null )
        {
            return startTime + lag;
        }
        if ( lag >= TimeSpan.Zero )
        {
            return schedule.GetEnd( startTime, lag );
        }
        return schedule.GetStart( startTime, -lag );
    }

    #region Private methods
    /// <summary>
    /// Utility method to compute a fractional value expected in numerous calculations.
    /// </summary>
    /// <param name="day">Day we're calculating</param>
    /// <param name="fractionalDay">A value between 0 and 1 that represents the fraction of the day</param>
    /// <param name="calendar">Base calendar</param>
    /// <returns>A value, in hours, that represents the length of day that would be appropriately used 
    /// for doing calculations.  Here are some example values, working from a period duration of 7.5 hours per day:
    /// c:null, d:11/1/2007, f:1.0 == 24
    /// c:null, d:11/2/2007, f:.5 == 12
    /// c:null, d:11/1/2007, f:.5 == 12
    /// c:my calendar, d:11/1/2007, f:1.0 == 7.5
    /// c:my calendar, d:11/2/2007, f:.5 == 3.75
    /// c:my calendar, d:11/1/2007, f:.5 == 3.75
    /// </returns>
    static double ConvertToFractionalDurationInHours( DateTime day, double fractionalDay, WorkTimeSchedule calendar )
    {
        if ( calendar == null )
        {
            //there is no calendar so don't even bother querying
            return 24 * fractionalDay;
        }
        // When the provider returns null for the day, it counts as having no working hours, so the
        // result is 0.
        var periods = calendar.WorkTimeScheduleProvider( day );
        if ( periods != null )
        {
            return ( periods.Duration.TotalHours * fractionalDay );
        }
        else
        {
            return 0;
        }
    }


    /// <summary>
    /// Utility method that takes into account a work schedule and the passed-in day 
    /// to see what the leading non-working interval is so that it can be taken into account
    /// when calculating project task dates.
    /// </summary>
    /// <param name="day">Day to lookup</param>
    /// <param name="calendar">WorkTimeScheduleProvider</param>
    /// <returns></returns>
    static TimeSpan GetLeadingNonWorkingHours( DateTime day, WorkTimeSchedule calendar )
    {
        if ( calendar == null )
        {
            return TimeSpan.Zero;
        }
        var periods = calendar.WorkTimeScheduleProvider( day.Date );
        if ( periods != null )
        {
            // The offset from midnight to the first working start of the day, for example 8 hours
            // for a day starting at 8:00.
            return periods.Start - day.Date;
        }
        else
        {
            return TimeSpan.Zero;
        }
    }
    static double ConvertToFractionalWorkingDay( DateTime day, TimeSpan dayStart, TimeSpan dayEnd, WorkTimeSchedule calendar )
    {
        // An empty window is 0 even with a schedule, so the division below never sees it.
        if ( dayStart == dayEnd )
        {
            return 0;
        }
        if ( calendar == null )
        {
            return ( dayEnd - dayStart ).TotalHours / 24;
        }
        // combine with the work schedule
        TimePeriod myPeriod = new TimePeriod( day + dayStart, day + dayEnd );
        TimeSpan TimeSpanDate = TimeSpan.Zero;
        var periods = calendar.WorkTimeScheduleProvider( day );
        if ( periods != null )
        {
            foreach ( var p in periods )
            {
                var per = p.Intersect( myPeriod );
                if ( per != null )
                    TimeSpanDate += per.Value.Duration;
            }
            return TimeSpanDate.TotalHours / periods.Duration.TotalHours;
        }
        // With no periods for the day, the window is taken as a plain fraction of 24 hours.
        return ( double )( dayEnd.Ticks - dayStart.Ticks ) / ( double )( TimeSpan.FromDays( 1 ).Ticks );
    }

    #endregion

    /// <summary>
    /// Compute the first day of the week, relative to the date time requested. Assumes
    /// Sunday == first day of week.
    /// </summary>
    /// <param name="date"></param>
    /// <returns></returns>
    public static DateTime FirstDayOfWeek( DateTime date )
    {
        // must return the date at midnight
        return ( date.Date - TimeSpan.FromDays( ( int )date.DayOfWeek ) );
    }


    /// <summary>
    /// Computes the next full day if the time value represented by the DateTime is not precisely midnight.  If the time value is midnight,
    /// no adjustment is made.
    /// </summary>
    /// <param name="dt">Datetime to convert</param>
    /// <returns>Converted DateTime instance.</returns>
    public static DateTime CeilToNextDay( DateTime dt )
    {
        // Midnight is returned unchanged; any later time rounds up to the next midnight.
        if ( dt.Date < dt )
        {
            return dt.Date + TimeSpan.FromDays( 1 );
        }
        return dt;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="dt"></param>
    /// <returns></returns>
    public static DateTime CeilToNextHour( DateTime dt )
    {
        // The result always has Kind Utc, whatever dt's Kind is.
        DateTime ret = new DateTime( dt.Year, dt.Month, dt.Day, dt.Hour, 0, 0, DateTimeKind.Utc );
        if ( ret < dt )
        {
            ret += TimeSpan.FromHours( 1 );
        }
        return ret;
    }


    /// <summary>
    /// 
    /// </summary>
    /// <param name="dt"></param>
    /// <returns></returns>
    public static DateTime CeilToNextMinute( DateTime dt )
    {
        // Seconds and below are dropped, then one minute is added back if anything was dropped.
        // The result always has Kind Utc.
        DateTime ret = new DateTime( dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0, DateTimeKind.Utc );
        if ( ret < dt )
        {
            ret += TimeSpan.FromMinutes( 1 );
        }
        return ret;
    }


    /// <summary>
    /// Determines whether the subject time falls within a working time period given
    /// the specified context.
    /// </summary>
    /// <param name="time">Date and time to evaluate.</param>
    /// <param name="tsType">Tells what the context of the explicit timestamp is.</param>
    /// <param name="schedule">Schedule that would be used to lookup any work day boundaries.</param>
    /// <returns></returns>
    public static bool IsWorkingTime( DateTime time, TimeScaleType tsType, WorkTimeSchedule schedule )
    {
        // Without a schedule every time counts as working. With one, the time is working when
        // moving it to the next working time stays in the same minute, hour, day, week, month or
        // year, as set by tsType.
        if ( schedule != null )
        {
            DateTime testDate = schedule == null ? time : schedule.ConvertToNextWorkingTime( time );
            switch ( tsType )
            {
                case TimeScaleType.Minutes:
                    return testDate.Date == time.Date && testDate.Hour == time.Hour && testDate.Minute == time.Minute;
                case TimeScaleType.Hours:
                    return testDate.Date == time.Date && testDate.Hour == time.Hour;
                case TimeScaleType.Days:
                    return testDate.Date == time.Date;
                case TimeScaleType.Weeks:
                    // Weeks are compared by their Sunday start.
                    return TimeComputingUtils.FirstDayOfWeek( testDate ) == TimeComputingUtils.FirstDayOfWeek( time );
                case TimeScaleType.Months:
                    return testDate.Year == time.Year && testDate.Month == time.Month;
                case TimeScaleType.Years:
                    return testDate.Year == time.Year;
                default:
                    return true;
            }
        }
        return true;
    }
}
}
