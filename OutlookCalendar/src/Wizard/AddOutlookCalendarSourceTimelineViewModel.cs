/*
 * The only page of the wizard for an Outlook calendar timeline. On first load it lists Outlook's
 * calendar folders as check items, checking the only one when there is just one. For an edited
 * timeline it restores the checked folders, the title, the interval in seconds and the categories
 * option. Moving on runs CheckUser on the UI dispatcher: it builds or reuses the timeline and
 * reads today's events from Outlook as a test, so a failing read surfaces as Error. Only after
 * that read succeeds does it store the chosen calendars and add or update the timeline in the
 * wizard state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Threading;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using ClientPlugins.Timelines.OutlookCalendar;


namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory _timelineFactory;
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly GlobalAppSettings _globalAppSettings;

        /// <summary>
        /// Interval in seconds, kept as text for the input box. It is 120 by default and is
        /// replaced with 180 before saving when it is empty or not a whole number.
        /// </summary>
        private string _updateInterval;
        private string _title;
        /// <summary>
        /// One item per Outlook calendar folder; IsChecked marks the calendars that will be saved.
        /// </summary>
        private List<OutlookCalendarModelItem> _outlookCalendars;
        private bool _connectionStatusVisible;
        private Exception _error;
        private bool _useCategories;

        public string UpdateInterval
        {
            get => _updateInterval;
            set
            {
                if (_updateInterval == value)
                {
                    return;
                }

                _updateInterval = value;

                this.OnPropertyChanged(nameof(this.UpdateInterval));
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (_title == value)
                {
                    return;
                }

                _title = value;

                this.OnPropertyChanged(nameof(this.Title));
            }
        }

        public List<OutlookCalendarModelItem> OutlookCalendars
        {
            get => _outlookCalendars;
            set
            {
                if (_outlookCalendars == value)
                {
                    return;
                }

                _outlookCalendars = value;

                this.OnPropertyChanged(nameof(this.OutlookCalendars));
            }
        }

        public bool ConnectionStatusVisible
        {
            get => _connectionStatusVisible;
            set
            {
                if (_connectionStatusVisible == value)
                {
                    return;
                }

                _connectionStatusVisible = value;

                this.OnPropertyChanged(nameof(this.ConnectionStatusVisible));
            }
        }

        public Exception Error
        {
            get => _error;
            set
            {
                if (_error == value)
                {
                    return;
                }

                _error = value;

                this.OnPropertyChanged(nameof(this.Error));
            }
        }

        /// <summary>
        /// True only with two or more folders, and a null list counts as one; for example, a single
        /// folder gives false.
        /// </summary>
        public bool MultipleCalendars => (OutlookCalendars?.Count ?? 1) > 1;

        public bool UseCategories
        {
            get => _useCategories;
            set
            {
                if (_useCategories == value)
                {
                    return;
                }

                _useCategories = value;

                this.OnPropertyChanged(nameof(this.UseCategories));
            }
        }

        public AddOutlookCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory, ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            _timelineFactory = timelineFactory;
            _timelineEntityFactory = timelineEntityFactory;
            _globalAppSettings = globalAppSettings;

            this.Name = Translation.Current["OutlookCalendarTimeline"];
            this.Title = Translation.Current["OutlookCalendarTimeline"];
            // Defaults for a new timeline; OnViewLoaded overwrites them from an edited one.
            this.UpdateInterval = "120";
            this.HelpTopic = WebTopics.HelpAddOutlookTimeline;
            this.UseCategories = true;
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            // A reload keeps the list and the user's choices; only MultipleCalendars is announced
            // again.
            if (!isReloaded)
            {
                base.OnViewLoaded(isReloaded);
                this.OutlookCalendars = OutlookCalendarImporter.GetAllCalendarFolders().Select(a => new OutlookCalendarModelItem
                {
                    OutlookCalendarFolder = a
                }).ToList();

                // With a single folder there is nothing to choose, so it is pre-checked.
                if (this.OutlookCalendars?.Count() == 1)
                {
                    this.OutlookCalendars[0].IsChecked = true;
                }

                if (this.State.EditedTimeline != null)
                {
                    // Checks every listed folder whose Id matches a saved calendar; saved
                    // calendars that Outlook no longer lists get no row.
                    this.OutlookCalendars.Where(a => ((OutlookCalendarTimeline)this.State.EditedTimeline).OutlookCalendars.Any(s => s.OutlookCalendarId == a.OutlookCalendarFolder.Id))
                        .Each(a => a.IsChecked = true);

                    this.Title = string.IsNullOrEmpty(this.State.EditedTimeline.DisplayName) ? Translation.Current["OutlookCalendarTimeline"] : this.State.EditedTimeline.DisplayName;

                    // Whole seconds as text; for example, two minutes gives "120".
                    this.UpdateInterval = this.State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();

                    this.UseCategories = ((OutlookCalendarTimeline)this.State.EditedTimeline).UseCategories;
                }
            }
            // MultipleCalendars is computed and has no setter, so it is announced after the list
            // may have changed.
            this.OnPropertyChanged(nameof(this.MultipleCalendars));
        }

        public override Task<bool> CanMoveToNextPage()
        {
            // Runs on a task that blocks on Dispatcher.Invoke, so validation, the Outlook calls
            // and the state changes happen on the UI thread.
            return Task.Run(() => System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // An empty or non-numeric interval becomes "180" here; for example "abc" becomes
                // "180", as does a number too large for int, since TryParse rejects it.
                if (string.IsNullOrEmpty(this.UpdateInterval))
                {
                    this.UpdateInterval = "180";
                }
                else if (!int.TryParse(this.UpdateInterval, out _))
                {
                    this.UpdateInterval = "180";
                }
                if (this.CheckUser())
                {
                    return true;
                }

                // Shown on every failure, including when no calendar is checked and Error stays
                // unchanged.
                this.ConnectionStatusVisible = true;

                return false;
            }));
        }

        /// <summary>
        /// Keeps the colour of a calendar already saved on the edited timeline; new timelines and
        /// newly checked calendars get orange (255, 165, 0). If two saved calendars share an Id,
        /// SingleOrDefault throws, and CheckUser reports that through Error.
        /// </summary>
        private int GetColor(String calendarId)
        {
            if (this.State.EditedTimeline == null)
            {
                return ColorHelper.RgbValuesToColor(255, 165, 0);
            }

            var existingCalendar = ((OutlookCalendarTimeline)this.State.EditedTimeline).OutlookCalendars.SingleOrDefault(calendar => calendar.OutlookCalendarId == calendarId);

            if (existingCalendar == null)
            {
                return ColorHelper.RgbValuesToColor(255, 165, 0);
            }

            return existingCalendar.Color;
        }

        private bool CheckUser()
        {
            try
            {
                // Built before the timeline is touched, so colours come from the edited timeline
                // as it was saved.
                var checkedCalendars = this.OutlookCalendars.Where(a => a.IsChecked).Select(a => new OutlookCalendar
                {
                    Name = a.OutlookCalendarFolder.Name,
                    OutlookCalendarId = a.OutlookCalendarFolder.Id,
                    Color = GetColor(a.OutlookCalendarFolder.Id),
                }).ToList();

                // With no calendar checked, no timeline is built and Error stays as it was.
                if (checkedCalendars.Count() == 0)
                {
                    return false;
                }

                OutlookCalendarTimeline timeline;

                if (this.State.EditedTimeline == null)
                {
                    timeline = (OutlookCalendarTimeline)this._timelineFactory.Create(OutlookCalendarLoaderPlugin.TimelineTypeName, OutlookCalendarLoaderPlugin.SourceTypeName);
                    timeline.SourceTypeName = OutlookCalendarLoaderPlugin.SourceTypeName;
                }
                else
                {
                    timeline = (OutlookCalendarTimeline)this.State.EditedTimeline;
                }
                
                timeline.DisplayName = !string.IsNullOrEmpty(this.Title) ? this.Title : Translation.Current["OutlookCalendarTimeline"];
                // The text was already checked in CanMoveToNextPage, so for example "180" becomes
                // three minutes.
                timeline.UpdateInterval = TimeSpan.FromSeconds(string.IsNullOrEmpty(this.UpdateInterval) ? 120 : int.Parse(this.UpdateInterval));

                // The events are not kept. The call reads today's appointments of the checked
                // calendars, and any exception it throws reaches the catch below, so the timeline
                // is then not added or updated.
                OutlookCalendarImporter.GetEvents(checkedCalendars, this.UseCategories,
                () => _timelineEntityFactory.Create<Group>(timeline),
                () => _timelineEntityFactory.Create<Activity>(timeline), Clock.Now().Date, Clock.Now().Date.AddDays(1), _globalAppSettings.GetSnapshot(null, false).GetDayStartShift());

                // The calendars and the categories option are assigned only after the test read
                // has succeeded.
                timeline.UseCategories = this.UseCategories;
                timeline.OutlookCalendars = checkedCalendars;
                timeline.SourceAddress = "";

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
            catch (Exception ex)
            {
                // Any failure, from Outlook or from parsing, is shown through Error and keeps the
                // page open.
                this.Error = ex;

                return false;
            }
        }

        /// <summary>
        /// No page follows this one.
        /// </summary>
        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            return null;
        }

        public override bool IsLastPage
        {
            get
            {
                return true;
            }
        }
    }
}
