/*
 * Supplies a plain GADMediaView as the iOS platform view for the media view, with only the base
 * view mapper and no extra wiring.
 */
using Microsoft.Maui.Handlers;
using MT.GMA.iOS;
using Plugin.CaltaFen.Interfaces;

namespace Plugin.CaltaFen.Platforms.iOS;

internal class MTMediaViewHandler : ViewHandler<IMTMediaView, GADMediaView>
{
    private static readonly PropertyMapper<IMTMediaView, MTMediaViewHandler> MTMediaViewMapper =
        new(ViewMapper);

    private GADMediaView _mediaView;

    public MTMediaViewHandler() : base(MTMediaViewMapper)
    {
    }

    public MTMediaViewHandler(IPropertyMapper mapper, CommandMapper commandMapper = null) : base(mapper, commandMapper)
    {
    }

    /// <summary>
    /// Each call creates a fresh view and stores it in _mediaView.
    /// </summary>
    protected override GADMediaView CreatePlatformView()
    {
        _mediaView = new GADMediaView();
        return _mediaView;
    }
}
