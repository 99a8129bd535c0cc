/*
 * Code-behind for the wizard view that adds an Outlook calendar timeline; its only work is
 * building the controls declared in the XAML.
 */
using System.Windows;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Ioc;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    /// <summary>
    /// Interaction logic for AddOutlookCalendarSourceTimelineView.xaml
    /// </summary>
    public partial class AddOutlookCalendarSourceTimelineView : ViewControl
    {
        public AddOutlookCalendarSourceTimelineView()
        {
            // Creates the elements declared in the XAML; any code that touches those controls must
            // run after this call.
            InitializeComponent();
        }
    }
}
