/*
 * Registers an iOS handler for each of the plug-in's five views. When MAUI turns one of these
 * views into a platform view, it then builds the matching banner, native ad, media or rating view.
 * This must run on the builder before Build.
 */
using Microsoft.Maui.Hosting;
using Plugin.CaltaFen.Controls;
using Plugin.CaltaFen.Platforms.iOS;

namespace Plugin.CaltaFen
{
    public static class MauiAppBuilderExtensions
    {
        /// <summary>
        /// Registers the handlers of the plugin's views; call it in MauiProgram.CreateMauiApp.
        /// </summary>
        public static MauiAppBuilder UseCaltaFen(this MauiAppBuilder builder)
        {
            // Returning the builder lets calls chain, as in
            // UseUIKitHandlers().UseCaltaFen().Build().
            return builder.ConfigureMauiHandlers(handlers =>
            {
                handlers.AddHandler<MTAdView, MTAdViewHandler>();
                handlers.AddHandler<AdMMTAdView, AdMMTAdViewHandler>();
                handlers.AddHandler<MTNativeAdView, MTNativeAdViewHandler>();
                handlers.AddHandler<MTMediaView, MTMediaViewHandler>();
                handlers.AddHandler<MTRatingView, MTRatingViewHandler>();
            });
        }
    }
}
