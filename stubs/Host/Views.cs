// Stand-in for the host's WPF view base and the wizard plumbing that the add/edit wizards use.
namespace Finkit.ManicTime.Client.Main.Views
{
    public class ViewControl : System.Windows.Controls.UserControl
    {
    }
}

namespace Finkit.ManicTime.Client.Main.Controls
{
    public enum MessageButtons
    {
        Ok,
        Cancel
    }

    public static class ViewHelper
    {
        /// <summary>No window here: an error is written to the log.</summary>
        public static void ShowError(object windowHost, Exception error)
        {
            if (error != null)
                Shared.Logging.ApplicationLog.WriteError(error);
        }
    }
}

namespace Finkit.ManicTime.Client.Views
{
    using System.ComponentModel;
    using Finkit.ManicTime.Client.Main.Controls;
    using Finkit.ManicTime.Plugins.Timelines;

    public class TimelineEditorWizardState
    {
        public Timeline EditedTimeline { get; set; }
        public List<Timeline> AddedTimelines { get; } = new();
        public List<Timeline> UpdatedTimelines { get; } = new();

        public void AddTimeline(Timeline timeline) => AddedTimelines.Add(timeline);

        public void UpdateTimeline(Timeline timeline) => UpdatedTimelines.Add(timeline);
    }

    public abstract class WizardModel<TState> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event Action<MessageButtons> CloseRequested;

        public string Name { get; set; }
        public string HelpTopic { get; set; }
        public TState State { get; set; }
        public object WindowHost { get; set; }
        public bool IsRefreshing { get; set; }
        public bool ShowCancelButton { get; set; }
        public abstract bool IsLastPage { get; }

        public virtual void OnViewLoaded(bool isReloaded)
        {
        }

        public abstract Task<bool> CanMoveToNextPage();

        public abstract WizardModel<TState> GetNextPage();

        protected virtual void OnCancel()
        {
        }

        protected void OnCloseRequested(MessageButtons result) => CloseRequested?.Invoke(result);

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
