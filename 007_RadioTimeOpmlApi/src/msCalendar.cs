/*
 * Groups a named calendar with its appointments, and declares a delegate type for handlers that
 * receive a list of such calendars.
 */
using System.Collections.Generic;

public delegate void msCalendarAppointmentsEvent(List<msCalendar> calendars);

public class msCalendar
{

    private string _calendarName = "";
    /// <summary>
    /// Created empty with capacity zero. The getter returns this list itself, and the setter can
    /// replace it, even with null.
    /// </summary>
    private List<msAppointment> _appointments = new List<msAppointment>(0);

    public string CalendarName
    {
        get
        {
            return _calendarName;
        }
        set
        {
            _calendarName = value;
        }
    }

    public List<msAppointment> Appointments
    {
        get
        {
            return _appointments;
        }
        set
        {
            _appointments = value;
        }
    }
    
}
