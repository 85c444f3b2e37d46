/*
 * Maps the IMTRatingView virtual view to a UIKit UILabel on iOS, adding no behaviour of its own.
 */
using UIKit;
using Foundation;
using Microsoft.Maui.Handlers;
using Plugin.CaltaFen.Interfaces;
using Microsoft.Maui;

using System.Runtime.CompilerServices;
using Color = Microsoft.Maui.Graphics.Color;

namespace Plugin.CaltaFen.Platforms.iOS
{
    class MTRatingViewHandler : ViewHandler<IMTRatingView, UILabel>
    {
    }
}
