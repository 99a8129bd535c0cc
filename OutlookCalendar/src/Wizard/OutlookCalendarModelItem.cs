/*
 * Wizard list item that pairs an Outlook calendar folder with a check state. It raises
 * PropertyChanged so that bound UI stays in step with it. Each setter returns early when the new
 * value equals the current one, so assigning the same value raises no event.
 */
using System.ComponentModel;


namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class OutlookCalendarModelItem : INotifyPropertyChanged
    {
        private bool _isChecked;
        private OutlookCalendarFolder _outlookCalendarFolder;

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

        public OutlookCalendarFolder OutlookCalendarFolder
        {
            get { return _outlookCalendarFolder; }
            set
            {
                if (_outlookCalendarFolder == value)
                {
                    return;
                }

                _outlookCalendarFolder = value;
                OnPropertyChanged("OutlookCalendarFolder");
            }
        }
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Starts with an empty handler, so OnPropertyChanged can invoke it without a null check
        /// even when there are no subscribers.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (sender, e) => {};
    }
}
