/*
 * Entry ID and name of one Outlook folder whose default items are appointments.
 */
namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarFolder
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
