using Plugin.CaltaFen.Extra;
using Plugin.CaltaFen.Interfaces;
using Microsoft.Maui.Controls;

namespace Plugin.CaltaFen.Controls;

/// <summary>
/// The AdMob banner view. Its handler loads the ad and forwards the native ad events through the
/// public methods below, which re-raise them as events.
/// </summary>
public class MTAdView : View, IMTAdView
{
    public static readonly BindableProperty AdsIdProperty =
        BindableProperty.Create(nameof(AdsId), typeof(string), typeof(MTAdView));

    public String? AdsId
    {
        get => (string?)GetValue(AdsIdProperty);
        set => SetValue(AdsIdProperty, value);
    }

    public event EventHandler? AdsClicked;
    public event EventHandler? AdsClosed;
    public event EventHandler? AdsImpression;
    public event EventHandler? AdsOpened;
    public event EventHandler<MTEventArgs>? AdsFailedToLoad;
    public event EventHandler? AdsLoaded;

    public void AdClicked(object sender, EventArgs e)
    {
        AdsClicked?.Invoke(sender, e);
    }

    public void AdClosed(object sender, EventArgs e)
    {
        AdsClosed?.Invoke(sender, e);
    }

    public void AdImpression(object sender, EventArgs e)
    {
        AdsImpression?.Invoke(sender, e);
    }

    public void AdOpened(object sender, EventArgs e)
    {
        AdsOpened?.Invoke(sender, e);
    }

    public void AdFailedToLoad(object sender, MTEventArgs e)
    {
        AdsFailedToLoad?.Invoke(sender, e);
    }

    public void AdLoaded(object sender, EventArgs e)
    {
        AdsLoaded?.Invoke(sender, e);
    }

    /// <summary>
    /// Does nothing until a handler that implements IMTAdViewHandler is attached.
    /// </summary>
    public void LoadAd(CollapsibleBannerMode bannerMode = CollapsibleBannerMode.None)
    {
        (Handler as IMTAdViewHandler)?.LoadAd(bannerMode);
    }
}
