/*
 * One selectable row in the Google calendar list. Only IsChecked raises PropertyChanged; changes
 * to Summary, Id, Description or BackgroundColor are not announced.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    public class GoogleCalendarListItem : INotifyPropertyChanged
    {
        private bool _isChecked;

        public bool IsChecked
        {
            get { return _isChecked; }

            set
            {
                if (_isChecked == value)
                {
                    return;
                }

                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public string Summary { get; set; }

        public string Id { get; set; }

        public string Description { get; set; }

        public Brush BackgroundColor { get; set; }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Starts with an empty handler, so OnPropertyChanged can raise the event with no null
        /// check even when nothing has subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (sender, e) => {};
    }
}
