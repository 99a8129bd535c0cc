using System.Windows;
using Oblatix.ManicTime.Client.Main.Views;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard;

public partial class AddExchangeCalendarSourceTimelineView : ViewControl
{
    public AddExchangeCalendarSourceTimelineView()
    {
        this.InitializeComponent();
    }
}
