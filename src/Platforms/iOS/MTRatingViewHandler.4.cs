using Microsoft.Maui.Handlers;
using Plugin.CaltaFen.Interfaces;
using UIKit;
using MT.Admob;
using Foundation;
using Plugin.CaltaFen.Extensions;

namespace Plugin.CaltaFen.Platforms.iOS;

internal partial class MTRatingViewHandler : ViewHandler<IMTRatingView, UILabel>
{
}
