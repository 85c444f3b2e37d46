/*
 * Supplies a MAUI handler on iOS whose platform view is a new, empty Google Mobile Ads media view;
 * its mapper adds nothing beyond the base view mapper, and the created view is also kept in
 * _mediaView.
 */
using Microsoft.Maui.Handlers;
using MT.GMA.iOS;
using Plugin.CaltaFen.Interfaces;

namespace Plugin.CaltaFen.Platforms.iOS
{
    internal class MTMediaViewHandler : ViewHandler<IMTMediaView, GADMediaView>
    {
        private static readonly PropertyMapper<IMTMediaView, MTMediaViewHandler> MTMediaViewMapper =
            new(ViewHandler.ViewMapper);

        private GADMediaView _mediaView;

        public MTMediaViewHandler() : base(MTMediaViewMapper)
        {
        }

        public MTMediaViewHandler(IPropertyMapper mapper, CommandMapper commandMapper = null) : base(mapper,
            commandMapper)
        {
        }

        protected override GADMediaView CreatePlatformView()
        {
            _mediaView = new GADMediaView();

            return _mediaView;
        }
    }
}
