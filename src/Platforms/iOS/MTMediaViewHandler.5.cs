using Microsoft.Maui.Handlers;
using Plugin.CaltaFen.Interfaces;
using MT.Admob;
using Plugin.CaltaFen.Extensions;

namespace Plugin.CaltaFen.Platforms.iOS;

internal partial class MTMediaViewHandler : ViewHandler<IMTMediaView, MediaView>
{
}
