/*
 * Builds the timeline that the wizard produces, but only after authentication has succeeded. It
 * reuses the edited timeline or creates a new one, copies the title, interval, colour and the held
 * credentials onto it, and then adds it to or updates it in the wizard state.
 */
using System;
using System.Linq;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard;

public partial class AddExchangeCalendarSourceTimelineViewModel
{
    private bool CreateResultTimeline()
    {
        // Without successful authentication no timeline is touched, and false tells the caller to
        // stay on the page.
        if (!this.IsAuthSuccess)
        {
            return false;
        }

        var timeline = (ExchangeCalendarTimeline)this.State.EditedTimeline
                       ?? (ExchangeCalendarTimeline)this._timelineFactory.Create(
                           ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                           ExchangeCalendarLoaderPluginConstants.SourceTypeName);
        timeline.DisplayName = string.IsNullOrEmpty(this.Title) ? Translation.Current["Office365Integration.Calendar.Name"] : this.Title;
        // UpdateInterval holds whole seconds as text, so "120" becomes a two-minute interval.
        timeline.UpdateInterval = TimeSpan.FromSeconds(int.Parse(this.UpdateInterval));
        timeline.Color = this.GetColor();
        timeline.AccessToken = this._credentials.AccessToken;
        timeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(this._credentials.ValidUntilUtc);
        // The token cache is stored as an int array with one int per element of the credential's
        // cache.
        timeline.SerializedTokenCache = this._credentials.SerializedTokenCache.Select(a => (int)a).ToArray();
        timeline.SerializedTokenCacheFormat = this._credentials.SerializedTokenCacheFormat;

        // EditedTimeline decides the outcome: a null value means the timeline above was just
        // created and has to be added.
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
}
