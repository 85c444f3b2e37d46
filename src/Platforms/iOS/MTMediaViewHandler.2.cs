/*
 * Binds IMTMediaView to a native GADMediaView and adds no behavior beyond the base handler.
 */
using Foundation;
using Microsoft.Maui.Handlers;
using Plugin.CaltaFen.Extra;
using Plugin.CaltaFen.Interfaces;
using UIKit;

namespace Plugin.CaltaFen.Platforms.iOS
{
    class MTMediaViewHandler : ViewHandler<IMTMediaView, MT.GMA.iOS.GADMediaView>
    {

    }
}
