/*
 * Wizard page that connects a Google Calendar timeline. For a new timeline, the Authorize command
 * requests credentials under a key generated for this page and then lists the account's calendars.
 * For an edited timeline the command is disabled, and the list is loaded with the timeline's own
 * key, with its saved calendars pre-checked. Moving on runs MoveToNextPage on the UI dispatcher,
 * which builds or updates the timeline from the checked calendars and hands it to the wizard
 * state. The credential, the generated key and the cancellation source are the state these steps
 * share.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Main.Controls;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins.Timelines;
using Google.Apis.Auth.OAuth2;
using Finkit.ManicTime.Shared.Helpers;
using System.Threading;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    /// <exclude />
    public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory timelineFactory;
        private readonly GoogleCalendarService googleCalendarService;

        private DelegateCommand authorizeCommand;
        public DelegateCommand AuthorizeCommand
        {
            get => this.authorizeCommand;
            private set => this.authorizeCommand = value;
        }

        private string title;
        public string Title
        {
            get => this.title;
            set
            {
                if (this.title == value)
                {
                    return;
                }
                this.title = value;
                this.OnPropertyChanged(nameof(Title));
            }
        }

        private bool connectionStatusVisible;
        public bool ConnectionStatusVisible
        {
            get => this.connectionStatusVisible;
            set
            {
                if (this.connectionStatusVisible == value)
                {
                    return;
                }
                this.connectionStatusVisible = value;
                this.OnPropertyChanged(nameof(ConnectionStatusVisible));
                // ConnectionSuccessful has no setter of its own, so it is announced here and the
                // view re-reads it whenever the status area is shown or hidden.
                this.OnPropertyChanged(nameof(ConnectionSuccessful));
            }
        }

        private Exception error;
        public Exception Error
        {
            get => this.error;
            set
            {
                if (this.error == value)
                {
                    return;
                }
                this.error = value;
                this.OnPropertyChanged(nameof(Error));
                // Every change is passed on to ViewHelper.ShowError, including a change back to
                // null.
                ViewHelper.ShowError(this.WindowHost, this.error);
            }
        }

        private GoogleCalendarListItem[] calendarList;
        public GoogleCalendarListItem[] CalendarList
        {
            get => this.calendarList;
            set
            {
                if (this.calendarList == value)
                {
                    return;
                }
                this.calendarList = value;
                this.OnPropertyChanged(nameof(CalendarList));
            }
        }

        private bool calendarListVisible;
        public bool CalendarListVisible
        {
            get => this.calendarListVisible;
            set
            {
                if (this.calendarListVisible == value)
                {
                    return;
                }
                this.calendarListVisible = value;
                this.OnPropertyChanged(nameof(CalendarListVisible));
            }
        }

        /// <summary>
        /// True when an existing timeline is being edited or credentials were obtained, and no
        /// error is set at the same time.
        /// </summary>
        public bool ConnectionSuccessful => 
            (this.State.EditedTimeline != null ||
            this.credential != null) &&
            this.Error == null;

        /// <summary>
        /// Set by GetConnectionStatus and cleared when authorization fails; MoveToNextPage refuses
        /// to create a new timeline while it is null.
        /// </summary>
        private UserCredential credential;
        /// <summary>
        /// Generated once per page and used for the credential request, for the calendar list of a
        /// new timeline and as the new timeline's TimelineKey, so all three use the same key.
        /// </summary>
        private readonly string newTimelineKey = Guid.NewGuid().ToString();
        /// <summary>
        /// Non-null only while an authorization is running; OnCancel relies on that to decide
        /// whether there is anything to cancel.
        /// </summary>
        private CancellationTokenSource cancelSource;

        public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory,
            GoogleCalendarService googleCalendarService)
        {
            this.timelineFactory = timelineFactory;
            this.googleCalendarService = googleCalendarService;
            Name = Translation.Current["Microsoft.Google.Timeline"];
            Title = Translation.Current["Microsoft.Google.Timeline"];
            HelpTopic = WebTopics.HelpAddGoogleTimeline;
            AuthorizeCommand = new DelegateCommand(OnAuthorize);
        }

        /// <summary>
        /// For an edited timeline, shows its name (or a default) and loads its calendar list; a
        /// failure is put into Error instead of leaving the method. For a new timeline nothing is
        /// listed until authorization.
        /// </summary>
        public async override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);
            var isNewTimeline = this.State.EditedTimeline == null;

            if (this.State.EditedTimeline != null)
            {
                Title = string.IsNullOrEmpty(this.State.EditedTimeline.DisplayName) ? 
                    Translation.Current["Microsoft.Google.NewTimeline"] :
                    this.State.EditedTimeline.DisplayName;

                try
                {
                    await LoadCalendarList();
                }
                catch (Exception e)
                {
                    Error = e;
                }
            }

            // Authorization is offered only for a new timeline; an edited one keeps using its
            // saved key.
            this.AuthorizeCommand.CanExecute = isNewTimeline;
        }

        /// <summary>
        /// Runs in two stages: first it gets credentials with a cancellable token, then it loads
        /// the calendars. Cancellation is ignored silently, and any other failure clears the
        /// credential and sets Error. The list load is attempted in every case, and the status area
        /// is shown at the end.
        /// </summary>
        private async void OnAuthorize()
        {
            try
            {
                this.Error = null;
                this.IsRefreshing = true;
                this.ShowCancelButton = true;
                this.cancelSource = new CancellationTokenSource();
                await GetConnectionStatus(this.cancelSource.Token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                credential = null;
                Error = e;
            }
            finally
            {
                ShowCancelButton = false;
                IsRefreshing = false;
                // Cleared so that OnCancel does nothing once the request has finished or failed.
                this.cancelSource = null;
            }

            try
            {
                await LoadCalendarList();
            }
            catch (Exception e)
            {
                Error = e;
            }

            // The CalendarList setter skips a reference equal to the current one, so the list is
            // announced here as well, so the view refreshes after the load either way.
            OnPropertyChanged(nameof(this.CalendarList));
            ConnectionStatusVisible = true;
        }

        /// <summary>
        /// The key decides which list is fetched: the generated one for a new timeline, or the
        /// saved TimelineKey for an edited one.
        /// </summary>
        private async Task LoadCalendarList()
        {
            var timeline = (GoogleCalendarTimeline) this.State.EditedTimeline;
            if (timeline == null)
            {
                // We are creating a new timeline, so list all available
                // calendars.
                this.CalendarList = await this.googleCalendarService.GetCalendarList(this.newTimelineKey);
            }
            else
            {
                // We need to show which calendar(s) are selected for a
                // timeline. We've got existing timeline key.
                this.CalendarList = await this.googleCalendarService.GetCalendarList(timeline.TimelineKey);

                // Checks each listed calendar whose Id is among the saved ones. For example, saved
                // ["a","c"] against a list of a, b and c checks a and c and leaves b unchecked.
                if (timeline.CalendarsToShow != null)
                {
                    this.CalendarList.Each(c =>
                    {
                        if (timeline.CalendarsToShow.Contains(c.Id))
                        {
                            c.IsChecked = true;
                        }
                    });
                }
            }
            
            this.CalendarListVisible = true;
        }

        /// <summary>
        /// Starts MoveToNextPageOnDispatcher on a task, and that task blocks on Dispatcher.Invoke,
        /// so the timeline is built on the UI thread.
        /// </summary>
        public override async Task<bool> CanMoveToNextPage() => await Task.Factory.StartNew(MoveToNextPageOnDispatcher);

        protected override void OnCancel()
        {
            // Acts only while an authorization is in progress: it cancels the credential request
            // and asks for the window to close with Cancel.
            if (this.cancelSource != null)
            {
                this.cancelSource.Cancel();
                OnCloseRequested(MessageButtons.Cancel);
            }
        }

        /// <summary>
        /// Stores the credential for MoveToNextPage and ConnectionSuccessful; cancellation on the
        /// token surfaces as OperationCanceledException in OnAuthorize.
        /// </summary>
        private async Task<bool> GetConnectionStatus(CancellationToken c)
        {
            this.credential = await googleCalendarService.GetCredentialsAsync(this.newTimelineKey, c);

            return this.credential != null;
        }

        private bool MoveToNextPageOnDispatcher()
        {
            return Application.Current.Dispatcher.Invoke(this.MoveToNextPage);
        }

        /// <summary>
        /// Returns false, which keeps the page open, when a new timeline has no credential or when
        /// no calendar is checked; otherwise the timeline is added or updated and the result is
        /// true.
        /// </summary>
        private bool MoveToNextPage()
        {
            // Hidden first and shown again only on the selection error below.
            ConnectionStatusVisible = false;
            var googleCalendarSourceTimeline = (GoogleCalendarTimeline)this.State.EditedTimeline;
            var createNewTimeline = googleCalendarSourceTimeline == null;

            GoogleCalendarTimeline timeline;
            if (createNewTimeline)
            {
                if (this.credential == null)
                {
                    return false;
                }

                timeline = (GoogleCalendarTimeline)this.timelineFactory.Create(
                    GoogleCalendarLoaderPlugin.SourceTypeName,
                    FileDataSourceFactory.FileDataSourceTypeName);
                // New Google timelines get an empty SourceAddress, the plugin's source type and
                // the generated key that the credentials were requested under.
                timeline.SourceAddress = "";
                timeline.SourceTypeName = GoogleCalendarLoaderPlugin.SourceTypeName;
                timeline.TimelineKey = newTimelineKey;
            }
            else
            {
                timeline = googleCalendarSourceTimeline;
            }

            timeline.DisplayName = string.IsNullOrEmpty(this.Title) ? Translation.Current["Bla.Calendar"] : this.Title;
            // The update interval is set to zero each time this page saves a Google timeline.
            timeline.UpdateInterval = TimeSpan.Zero;

            // A list that was never loaded counts as empty, which leads to the selection error.
            var checkedCalendars = (this.CalendarList ?? Array.Empty<GoogleCalendarListItem>()).Where(cal => cal.IsChecked)
                                    .ToArray();
            if (!checkedCalendars.Any())
            {
                this.Error = new ArgumentException("Please select one or more calendars.");
                ConnectionStatusVisible = true;
                return false;
            }
            
            // Only the Ids are saved; LoadCalendarList uses them to re-check the boxes when the
            // timeline is edited again.
            timeline.CalendarsToShow = checkedCalendars
                                    .Select(cal => cal.Id)
                                    .ToArray();
            if (this.State.EditedTimeline == null)
            {
                this.State.AddTimeline(timeline);
            }
            else
            {
                this.State.UpdateTimeline(timeline);
            }

            return true;
        }

        /// <summary>
        /// No page follows this one, so this is the only page of the wizard.
        /// </summary>
        public override WizardModel<TimelineEditorWizardState> GetNextPage() => null;

        public override bool IsLastPage => true;
    }
}
