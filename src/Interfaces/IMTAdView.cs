using Microsoft.Maui;
using Plugin.CaltaFen.Extra;

namespace Plugin.CaltaFen.Interfaces
{
    /// <summary>
    /// The banner view as its handler sees it: the ad unit and the raisers of its events.
    /// </summary>
    public interface IMTAdView : IView
    {
        string? AdsId { get; }

        void AdLoaded(object sender, EventArgs e);

        void AdFailedToLoad(object sender, MTEventArgs e);

        void AdOpened(object sender, EventArgs e);

        void AdImpression(object sender, EventArgs e);

        void AdClicked(object sender, EventArgs e);

        void AdClosed(object sender, EventArgs e);
    }
}
