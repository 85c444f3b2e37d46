using Microsoft.Maui.Handlers;
using Plugin.CaltaFen.Implementations;
using Plugin.CaltaFen.Interfaces;
using Plugin.CaltaFen.Extra;
using Microsoft.UI.Xaml.Controls;


namespace Plugin.CaltaFen.Platforms.Windows;

/// <summary>
/// The Maui AdMob <see cref="MTAdView"/>'s mapping to native <see cref="Viewbox"/>.
/// </summary>
internal class MTAdViewHandler : ViewHandler<IMTAdView, Viewbox>, IMTAdViewHandler
{
    /// <summary>
    /// The Property Mapper <see cref="MTAdViewHandler"/>'s mapping to native <see cref="Viewbox"/>.
    /// </summary>
    public static PropertyMapper<IMTAdView, MTAdViewHandler> MTAdViewMapper = new(ViewMapper);

    /// <summary>
    /// Creates a new instance of the <see cref="MTAdViewHandler"/> class.
    /// </summary>
    public MTAdViewHandler() : base(MTAdViewMapper, null)
    {

    }

    /// <summary>
    /// Creates a new instance of the <see cref="MTAdViewHandler"/> class with the specified property mapper and command mapper.
    /// </summary>
    /// <param name="mapper">The property mapper used for mapping properties of the MTAdView.</param>
    /// <param name="commandMapper">The command mapper used for mapping commands of the MTAdView.</param>
    public MTAdViewHandler(IPropertyMapper mapper, CommandMapper? commandMapper= null) : base(mapper, commandMapper)
    {

    }

    ~MTAdViewHandler()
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
    /// <param name="bannerMode">The banner mode indicating the position of the collapsible banner. Default is <see cref="CollapsibleBannerMode.None"/> if not specified.</param>
    public void LoadAd(CollapsibleBannerMode bannerMode = CollapsibleBannerMode.None)
	{
        
	}


	/// <summary>
	/// Creates a new platform view for the AdMob view.
	/// </summary>
	/// <returns>A new instance of the <see cref="Viewbox"/> class.</returns>
	protected override Viewbox CreatePlatformView()
    {
        // This empty Viewbox has no Child, so it never shows an ad on Windows. It is only a
        // placeholder that lets the MAUI layout include the banner. The handler still implements
        // IMTAdViewHandler, so LoadAd and Destroy can be called on it like on other platforms, but
        // both return without doing anything.
        return new Viewbox();
    }

    
}
