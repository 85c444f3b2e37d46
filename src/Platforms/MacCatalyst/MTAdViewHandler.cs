using Microsoft.Maui.Handlers;
using UIKit;
using Plugin.CaltaFen.Interfaces;
using Plugin.CaltaFen.Implementations;
using Plugin.CaltaFen.Extra;

namespace Plugin.CaltaFen.Platforms.MacCatalyst;

/// <summary>
/// The Maui AdMob <see cref="MTAdView"/>'s mapping to native <see cref="UIView"/>.
/// </summary>
public partial class MTAdViewHandler : ViewHandler<IMTAdView, UIView>
{

    /// <summary>
    /// The Property Mapper <see cref="MTAdViewHandler"/>'s mapping to native <see cref="UIView"/>.
    /// </summary>
    public static PropertyMapper<IMTAdView, MTAdViewHandler> MTAdViewMapper = new(ViewMapper);

	/// <summary>
	/// Creates a new instance of the <see cref="MTAdView"/> class.
	/// </summary>
	public MTAdViewHandler() : base(MTAdViewMapper, null)
	{

	}

	/// <summary>
	/// Creates a new instance of the <see cref="MTAdView"/> class with the specified property mapper and command mapper.
	/// </summary>
	/// <param name="mapper">The property mapper used for mapping properties of the MTAdView.</param>
	/// <param name="commandMapper">The command mapper used for mapping commands of the MTAdView.</param>
	public MTAdViewHandler(IPropertyMapper mapper, CommandMapper commandMapper = null) : base(mapper, commandMapper)
	{

	}

	/// <summary>
	/// Destroys the MTAdView.
	/// </summary>
	public void Destroy()
    {

    }

	/// <summary>
	/// Loads an ad with the specified banner mode.
	/// </summary>
	/// <param name="collapsibleMode">The banner mode indicating the position of the collapsible banner. Default is <see cref="CollapsibleBannerMode.None"/> if not specified.</param>
	public void LoadAd(CollapsibleBannerMode collapsibleMode = CollapsibleBannerMode.None)
	{

	}

	/// <summary>
	/// Creates a new platform view for the AdMob view.
	/// </summary>
	/// <returns>A new instance of the <see cref="UIView"/> class.</returns>
	protected override UIView CreatePlatformView()
    {
		// The banner is only an empty placeholder on Mac Catalyst. This bare UIView gives MAUI a
		// native view to measure and lay out, but nothing is ever added to it. LoadAd and Destroy
		// are empty, so no ad is ever loaded into this view and there is nothing to release when
		// it goes away.
		return new UIView();
    }
}
