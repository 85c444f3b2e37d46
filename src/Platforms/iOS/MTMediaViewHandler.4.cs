/*
 * Ties the IMTMediaView virtual view to the SDK's MediaView on iOS, adding no behaviour of its
 * own.
 */
using Foundation;
using UIKit;
using Microsoft.Maui.Handlers;
using Plugin.CaltaFen.Interfaces;

using Plugin.CaltaFen;

namespace Plugin.CaltaFen.Platforms.iOS
{
    class MTMediaViewHandler : ViewHandler<IMTMediaView, MTAdmob.Google.MobileAds.MediaView>
    {
    }
}
