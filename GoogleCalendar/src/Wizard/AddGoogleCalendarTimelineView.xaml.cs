/*
 * Code-behind for the wizard view that adds a Google Calendar timeline; its constructor only
 * builds the control from its XAML markup.
 */
using Finkit.ManicTime.Client.Main.Views;
using System.Web;
using System.Windows;
using System.Windows.Controls;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    /// <summary>
    /// Interaction logic for AddGoogleCalendarTimelineView.xaml
    /// </summary>
    public partial class AddGoogleCalendarTimelineView : ViewControl
    {
        public AddGoogleCalendarTimelineView()
        {
            InitializeComponent();
        }
    }
}
