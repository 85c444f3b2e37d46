/*
 * Describes the Ad Manager banner view to its handler. The handler reads the ad unit, size and
 * collapsible mode, and calls the matching raiser when the native banner reports an ad event.
 */
using Microsoft.Maui;
using Plugin.CaltaFen.Extra;

namespace Plugin.CaltaFen.Interfaces
{
    /// <summary>
    /// The Ad Manager banner view as its handler sees it.
    /// </summary>
    public interface IAdMMTAdView : IView
    {
        string? AdsId { get; }

        BannerSize AdSize { get; }

        CollapsibleBannerMode BannerMode { get; }

        void AdLoaded(object sender, EventArgs e);

        void AdFailedToLoad(object sender, MTEventArgs e);

        void AdOpened(object sender, EventArgs e);

        void AdImpression(object sender, EventArgs e);

        void AdClicked(object sender, EventArgs e);

        void AdClosed(object sender, EventArgs e);
    }
}
