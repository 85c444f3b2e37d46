/*
 * Maps an IMTRatingView to a plain UILabel that CreatePlatformView builds and keeps in _view. The
 * mapper only reuses the base ViewMapper, so only standard view properties reach the label.
 */
using Plugin.CaltaFen.Interfaces;
using Microsoft.Maui.Handlers;

namespace Plugin.CaltaFen.Platforms.iOS;

using UIKit;

internal class MTRatingViewHandler : ViewHandler<IMTRatingView, UILabel>
{
    public MTRatingViewHandler() : base(_mtRatingViewMapper)
    {
    }

    public MTRatingViewHandler(IPropertyMapper mapper, CommandMapper commandMapper = null) : base(mapper,
        commandMapper)
    {
    }

    private UILabel _view;

    protected override UILabel CreatePlatformView()
    {
        _view = new UILabel();
        return _view;
    }

    static PropertyMapper<IMTRatingView, MTRatingViewHandler> _mtRatingViewMapper = new PropertyMapper<IMTRatingView, MTRatingViewHandler>(ViewMapper);
}
