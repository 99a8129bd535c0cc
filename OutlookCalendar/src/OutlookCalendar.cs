/*
 * Plain data record for one calendar: its display name, an integer color and its Outlook calendar
 * id.
 */
namespace ClientPlugins.Timelines.OutlookCalendar
{


    public class OutlookCalendar
    {
        public string Name { get; set; }
        public int Color { get; set; }
        public string OutlookCalendarId { get; set; }
    }
}
