/*
 * Declares the fixed names of tracked page views and events, and the ICustomEvent contract through
 * which callers record events, page views, errors, traces and metrics, tie them to a user and
 * profile, and open operation scopes. The interface only declares members, so how names and
 * payload dictionaries are sent is left to implementations.
 */
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using TimeSpan = System.TimeSpan;

namespace wpfcoretest
{
    /// <summary>
    /// Members have implicit values counting from 0 in declared order, so inserting one before the
    /// end renumbers every member after it, while appending keeps existing values.
    /// </summary>
    public enum CustomPageViewNames
    {
        HomePage,
        PlaylistPage,
        UserPage,
        PeoplePage,
        PersonPage,
        MovieDetailPage,
        LoginPage,
        CollectionPage,
        DashboardServersPage,
        ProfileControl,
        SubscriptionPage
    }

    public enum CustomEventNames
    {
        Search,
        ShellPageWatchlistClick,
        ShellPageSignInClick,
        ItemContextMenu,
        MoviePageAddWatchlist,
        MoviePageRemoveWatchlist,
        TrailerPlayClick,
        PlayClick,
        SearchResult,
        ShellPageBrowseHistoryClick,
        ShellPageProfileClick,
        ShellPageSubscriptionClick,
        ShellPageMediaSourceManagerClick,
        ShellPageSettingsClick,
        ShellPageAboutClick,
        ShellPageSignOutClick,
        MoviePageChangeSeasonClick,
        MoviePageMoreClick,
        MoviePageTrailerClick,
        MoviePagePlaybackClick,
        PersonPageUpdatePictureSource,
        MoviePageChangeSeasonSelected,
        MoviePagePlaySeasonSelected,
        MoviePagePlayEpisodeSelected,
        MoviePagePlaybackSelected,
        MoviePagePlaybackEntriesSelected,
        MoviePageMenuAddWatchlist,
        MoviePageMenuRemoveWatchlist,
        MoviePageMenuResources,
        MoviePageUpdatePictureSource,
        UserServerVersion,
        TransportControl,
        Command,
        BrandNewSettings,
        SignOutClick,
        RightTappedHeader,
        ContextMenu,
        TitleBarRemoveWatchlist,
        TitleBarAddWatchlist,
        SearchIMDbID,
        DirectoryContentChanged,
        SearchIMDbIDEmpty
    }

    public interface ICustomEvent
    {
        /// <summary>
        /// The enum overload takes a fixed name, while the string overload accepts any name and
        /// lets the payload be omitted, in which case it is null.
        /// </summary>
        void TrackEvent(CustomEventNames name, Dictionary<string, string> payload);
        void TrackEvent(string name, Dictionary<string, string> payload = null);
        void TrackView(CustomPageViewNames name, Dictionary<string, string> payload);
        void UpdateUser(string userId, string profileId);

        void TrackError(Exception error, Dictionary<string, string> payload);

        void TrackError(Exception error);

        void TrackTrace(string name);

        void TrackMetrics(string name, byte[] bytes, double? min, double? max, Dictionary<string, string> payload);

        /// <summary>
        /// Returns an IDisposable, so callers can wrap work in a using block whose end disposes the
        /// scope.
        /// </summary>
        IDisposable StartOp(string name);
    }
}
