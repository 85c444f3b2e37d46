/*
 * Binds IMTRatingView to a UILabel and relies entirely on the base handler.
 */
using Microsoft.Maui.Handlers;
using Plugin.CaltaFen.Interfaces;
using UIKit;

namespace Plugin.CaltaFen.Platforms.iOS
{
    class MTRatingViewHandler : ViewHandler<IMTRatingView, UILabel>
    {

    }
}
