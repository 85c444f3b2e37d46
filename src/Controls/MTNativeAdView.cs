/*
 * A MAUI view that holds a bindable ControlTemplate for its ad content. When asked to show a
 * native ad, it passes the request on to its current handler, but only if that handler implements
 * IMTNativeAdViewHandler.
 */
using Plugin.CaltaFen.Interfaces;
using Microsoft.Maui.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Primitives;

namespace Plugin.CaltaFen.Controls
{
    public class MTNativeAdView: View, IMTNativeAdView
    {
        public MTNativeAdView()
        {
        }

        public static readonly BindableProperty ContentTemplateProperty =
	        BindableProperty.Create(nameof(ContentTemplate), typeof(ControlTemplate), typeof(MTNativeAdView));

        public ControlTemplate ContentTemplate
        {
	        get => (ControlTemplate)GetValue(ContentTemplateProperty);
	        set => SetValue(ContentTemplateProperty, value);
        }

        public void ShowNativeAd()
        {
	        // If no handler is attached yet, or the handler lacks that interface, the call does
	        // nothing and raises no error.
	        if (Handler is IMTNativeAdViewHandler handler)
	        {
		        handler.ShowNativeAd();
	        }
        }
    }
}
