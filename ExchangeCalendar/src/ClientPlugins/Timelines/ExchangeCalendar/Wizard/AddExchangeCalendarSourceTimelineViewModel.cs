/*
 * Drives a one-page wizard that adds or edits an Exchange calendar timeline, holding the title,
 * update interval and connection state that the view binds to. When an existing timeline is
 * loaded, its values and stored credentials are copied in and a connection test runs at once. The
 * same test can also be started later through TestConnectionCommand. Finishing the page runs
 * Validate on a worker thread, which returns to the UI dispatcher to normalise the interval and
 * build the timeline.
 */
using Finkit.ManicTime.Client.Main;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Security.Cryptography;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard;

public partial class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState> {
    private readonly ITimelineFactory _timelineFactory;
    private readonly ITimelineEntityFactory _timelineEntityFactory;
    private readonly Office365Authentication _authentication;
    private readonly Office365Credentials _credentials;
    private readonly Office365CalendarService _office365CalenderService;
    private readonly IPE _ipe;
    private readonly GlobalAppSettings _globalAppSettings;
    /// <summary>
    /// Starts false, so a test run before an edited timeline loads passes true to the silent
    /// refresh; once set in OnViewLoaded it stays true for every later test.
    /// </summary>
    private bool _forceModalAuth;
    private DelegateCommand _testConnectionCommand;
    /// <summary>
    /// Kept as text so the bound box can hold any input; Validate replaces empty or non-numeric
    /// values with "60".
    /// </summary>
    private string _updateInterval;
    private string _title;
    private bool _connectionStatusVisible;
    private bool _isAuthSuccess;
    private Exception _error;
    
    public DelegateCommand TestConnectionCommand {
        get => this._testConnectionCommand;
        set => this._testConnectionCommand = value;
    }
    
    public string UpdateInterval {
        get => this._updateInterval;
        set {
            if (this._updateInterval == value) {
                return;
            }
            this._updateInterval = value;
            this.OnPropertyChanged(nameof(this.UpdateInterval));
        }
    }
    
    public string Title {
        get => this._title;
        set {
            if (this._title == value) {
                return;
            }
            this._title = value;
            this.OnPropertyChanged(nameof(this.Title));
        }
    }
    
    public bool ConnectionStatusVisible {
        get => this._connectionStatusVisible;
        set {
            if (this._connectionStatusVisible == value) {
                return;
            }
            this._connectionStatusVisible = value;
            this.OnPropertyChanged(nameof(this.ConnectionStatusVisible));
        }
    }
    
    public bool IsAuthSuccess {
        get => this._isAuthSuccess;
        set {
            if (this._isAuthSuccess == value) {
                return;
            }
            this._isAuthSuccess = value;
            this.OnPropertyChanged(nameof(this.IsAuthSuccess));
        }
    }
    
    /// <summary>
    /// Compared by reference, so assigning a new exception object always raises the change
    /// notification.
    /// </summary>
    public Exception Error {
        get => this._error;
        set {
            if (this._error == value) {
                return;
            }
            this._error = value;
            this.OnPropertyChanged(nameof(this.Error));
        }
    }

    public AddExchangeCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory, ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365Authentication authentication, Office365CalendarService office365CalenderService, IPE ipe, GlobalAppSettings globalAppSettings) {
        this._timelineFactory = timelineFactory;
        this._credentials = credentials;
        this._timelineEntityFactory = timelineEntityFactory;
        this._authentication = authentication;
        this._office365CalenderService = office365CalenderService;
        this._ipe = ipe;
        this._globalAppSettings = globalAppSettings;
        
        // Name and Title both start from the same translation key; OnViewLoaded may replace Title
        // with an edited timeline's display name.
        this.Name = Translation.Current["Office365Integration.Calendar.Name"];
        this.Title = Translation.Current["Office365Integration.Calendar.Name"];
        this.UpdateInterval = "60";
        this.HelpTopic = WebTopics.HelpAddExchangeTimeline;
        
        this.IsAuthSuccess = false;
        // Always executable, so the user can retry the test at any time, including after a
        // failure.
        this.TestConnectionCommand = new DelegateCommand(() => this.TestConnection()) { 
            CanExecute = true
        };
    }
    
    public override void OnViewLoaded(bool isReloaded) {
        base.OnViewLoaded(isReloaded);

        if (this.State.EditedTimeline != null)
        {
            this.Title = string.IsNullOrEmpty(this.State.EditedTimeline.DisplayName) ? Translation.Current["Office365Integration.Calendar.Name"] : this.State.EditedTimeline.DisplayName;
            
            // An edited timeline of any other type makes this cast throw InvalidCastException.
            ExchangeCalendarTimeline timeline = (ExchangeCalendarTimeline)this.State.EditedTimeline;
            if (timeline.AccessToken != null)
            {
                // The interval is shown in seconds, so a five-minute interval is displayed as
                // "300".
                this.UpdateInterval = this.State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();
                
                this._credentials.SetGlobalCredentialsFromTimelineOptions(timeline);
            }
            
            this._forceModalAuth = true;
            this.TestConnection();
        }
    }
    
    /// <summary>
    /// A probe only: the calendar items returned are discarded, and success means both the token
    /// refresh and the fetch finished without throwing.
    /// </summary>
    private async void TestConnection() {
        try {
            this.Error = null;
            this.ConnectionStatusVisible = false;
            
            await this._authentication.RefreshTokenSilentlyAsync(!this._forceModalAuth).ConfigureAwait(false);
            // Start and end are both today's date, which keeps the test fetch to a single day.
            await this._office365CalenderService.GetCalendarItems(Clock.Now().Date, Clock.Now().Date);
            
            // On success ConnectionStatusVisible is left false; the status area is shown only
            // after a failure.
            this.IsAuthSuccess = true;   
        }
        catch (Exception ex) {
            this.Error = ex;
            this.IsAuthSuccess = false;
            this.ConnectionStatusVisible = true;
            // The exception is stored for the view to display and also written to the application
            // log.
            ApplicationLog.WriteError(ex);
        }
    }
    
    public override Task<bool> CanMoveToNextPage() {
        // Validate blocks on Dispatcher.Invoke, so Task.Run keeps that wait off the calling
        // thread.
        return Task.Run(this.Validate);
    }

    private int GetColor()
    {
        if (this.State.EditedTimeline != null)
        {
            // An edited timeline keeps its existing colour; only a new one gets the fixed RGB
            // default.
            return ((ExchangeCalendarTimeline)this.State.EditedTimeline).Color;
        }
        else
        {
            return ColorHelper.RgbValuesToColor(22, 140, 19);
        }
    }
    
    public override WizardModel<TimelineEditorWizardState> GetNextPage() {
        // With IsLastPage true there is no following page, so finishing depends only on
        // CanMoveToNextPage.
        return null;
    }

    public override bool IsLastPage => true;

    private bool Validate() {
        // Bound properties and timeline creation are handled on the UI thread, so the work is
        // marshalled there and its bool result is returned to the worker.
        return Application.Current.Dispatcher.Invoke(() =>
        {
            // "abc" fails the parse and becomes "60"; "-5" parses, so it is kept as it is.
            if (string.IsNullOrEmpty(this.UpdateInterval) || !int.TryParse(this.UpdateInterval, out _))
            {
                this.UpdateInterval = "60";
            }
            
            if (!this.CreateResultTimeline())
            {
                // Reveals the status area and returns false, which keeps the wizard on this page.
                this.ConnectionStatusVisible = true;
                return false;
            }

            return true;
        });
    }
}
