/*
 * Describes a recurring time window and decides whether a given moment falls inside it. Start, end
 * and duration are kept as serialized strings and parsed on each read. IsOccuring first checks the
 * start and end bounds, then the daily time-of-day window, and finally the day rule for the
 * recurrence type.
 */
using System;
using UnityEngine;

[Serializable]
public class ScheduleData
{
	public enum Recurrence
	{
		None,
		Daily,
		Weekly,
		Monthly,
		Yearly,
		Special,
	};

	public enum MonthlyRecurrence
	{
		First_Day,
		Last_Day,
		Specific_Day,
	}

	public Recurrence			recurrence	= new Recurrence();
	public MonthlyRecurrence	monthlyRecurrence	= new MonthlyRecurrence();
	public int					hour	= 0;
	public int					minute	= 0;
	/// <summary>
	/// Indexed by DayOfWeek, so index 0 is Sunday and the array has seven entries.
	/// </summary>
	public bool[]				weekdays	= new bool[Enum.GetValues(typeof(DayOfWeek)).Length];
	public int					monthlyDay	= 1;
	public int					yearlyMonth	= 1;
	public int					yearlyDay	= 1;
	public bool					allDay = true;
	public bool					hasStart = false;
	public bool					hasEnd = false;

	[SerializeField]
	private string				startString	= null;
	[SerializeField]
	private string				endString	= null;
	[SerializeField]
	private string				durationString	= null;

	public DateTime				start {
		get {
			// A null or unparsable string reads back as the default DateTime.
			return ToDateTime(startString);
		}
		set {
			startString = value.ToString();
		}
	}
	public DateTime				end {
		get {
			return ToDateTime(endString);
		}
		set {
			endString = value.ToString();
		}
	}
	public TimeSpan				duration {
		get {
			return ToTimeSpan(durationString);
		}
		set {
			durationString = value.ToString();
		}
	}

	public bool IsOccuring(DateTime checkTime)
	{
		// With no recurrence the schedule always applies, and the bounds are not checked.
		if(recurrence == Recurrence.None)
		{
			return true;
		}
		else if(hasStart && start > checkTime)
		{
			return false;
		}
		else if(hasEnd && end < checkTime)
		{
			return false;
		}

        if (recurrence != Recurrence.Special && !allDay)
        {
            // The window is built on the check date. With hour 23 and a 2 hour duration, 00:30
            // comes before 23:00 that day, so it is rejected.
            DateTime startTime = new DateTime(checkTime.Year, checkTime.Month, checkTime.Day, hour, minute, 0);
            if(checkTime < startTime || checkTime > startTime + duration)
			{
				return false;
			}
        }

        switch (recurrence)
        {
            case Recurrence.Daily:
            case ScheduleData.Recurrence.Special:
                return true;
            case Recurrence.Weekly:
                if (weekdays[(int)checkTime.DayOfWeek])
                {
                    return true;
                }
                break;
            case Recurrence.Monthly:
                switch (monthlyRecurrence)
                {
                    case MonthlyRecurrence.First_Day:
                        if (checkTime.Day == 1)
                        {
                            return true;
                        }
                        break;
                    case MonthlyRecurrence.Last_Day:
                        // In February 2024 DaysInMonth returns 29, so the last day is the 29th.
                        if (checkTime.Day == DateTime.DaysInMonth(checkTime.Year, checkTime.Month))
                        {
                            return true;
                        }
                        break;
                    case MonthlyRecurrence.Specific_Day:
                        // The day number must match exactly, so monthlyDay 31 never matches a
                        // 30-day month.
                        if (checkTime.Day == monthlyDay)
                        {
                            return true;
                        }
                        break;
                }
                break;
            case ScheduleData.Recurrence.Yearly:
                if (checkTime.Month == yearlyMonth && checkTime.Day == yearlyDay)
                {
                    return true;
                }
                break;
        }

        // Any recurrence whose day rule does not match reaches this line and returns false.
        return false;
	}

	private static DateTime ToDateTime(string dateString)
	{
		DateTime structure;
		if(DateTime.TryParse(dateString, out structure))
		{
			return structure;
		}
		else
		{
			return new DateTime();
		}
	}

	private static TimeSpan ToTimeSpan(string timeString)
	{
		TimeSpan structure;
		if(TimeSpan.TryParse(timeString, out structure))
		{
			return structure;
		}
		else
		{
			// A null or unparsable string reads back as a zero duration.
			return new TimeSpan();
		}
	}
}
