/*
 * A MAUI view that carries an ad unit id, a banner size and a collapsible banner mode as bindable
 * properties, and exposes seven ad lifecycle events. Each public Ad* method raises its matching
 * event with the caller's sender and arguments, so code driving the native ad can pass its
 * notifications to subscribers. LoadAd hands the request to the attached handler only when that
 * handler implements IAdMMTAdViewHandler.
 */
using Plugin.CaltaFen.Extra;
using Plugin.CaltaFen.Interfaces;
using Microsoft.Maui.Controls;

namespace Plugin.CaltaFen.Controls;

public class AdMMTAdView : View, IAdMMTAdView
{
    /// <summary>
    /// No default value is given, so AdsId reads null until it is set.
    /// </summary>
    public static readonly BindableProperty AdsIdProperty =
        BindableProperty.Create(nameof(AdsId), typeof(string), typeof(AdMMTAdView));

    public String? AdsId
    {
        get => (string?)GetValue(AdsIdProperty);
        set => SetValue(AdsIdProperty, value);
    }

    public static readonly BindableProperty AdSizeProperty =
        BindableProperty.Create(nameof(AdSize), typeof(BannerSize), typeof(AdMMTAdView));

    public BannerSize AdSize
    {
        get => (BannerSize)GetValue(AdSizeProperty);
        set => SetValue(AdSizeProperty, value);
    }

    public static readonly BindableProperty BannerModeProperty =
        BindableProperty.Create(nameof(BannerMode), typeof(CollapsibleBannerMode), typeof(AdMMTAdView), CollapsibleBannerMode.None);

    public CollapsibleBannerMode BannerMode
    {
        get => (CollapsibleBannerMode)GetValue(BannerModeProperty);
        set => SetValue(BannerModeProperty, value);
    }

    public event EventHandler? AdsClicked;
    public event EventHandler? AdsClosed;
    public event EventHandler? AdsImpression;
    public event EventHandler? AdsOpened;
    public event EventHandler<MTEventArgs>? AdsFailedToLoad;
    public event EventHandler? AdsLeftApplication;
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

    /// <summary>
    /// Raises AdsLeftApplication; there is no separate swipe event.
    /// </summary>
    public void AdSwipeGestureClicked(object sender, EventArgs e)
    {
        AdsLeftApplication?.Invoke(sender, e);
    }

    public void AdLoaded(object sender, EventArgs e)
    {
        AdsLoaded?.Invoke(sender, e);
    }

    /// <summary>
    /// With no handler attached, or one that does not implement the interface, this silently does
    /// nothing; the bannerMode argument is used in place of the BannerMode property.
    /// </summary>
    public void LoadAd(CollapsibleBannerMode bannerMode = CollapsibleBannerMode.None)
    {
        (Handler as IAdMMTAdViewHandler)?.LoadAd(bannerMode);
    }
}
