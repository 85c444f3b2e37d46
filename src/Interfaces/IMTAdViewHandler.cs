/*
 * MTAdView.LoadAd reaches its banner handler through this contract, when the handler implements
 * it.
 */
using Plugin.CaltaFen.Extra;

namespace Plugin.CaltaFen.Interfaces
{
    public interface IMTAdViewHandler
    {
        void LoadAd(CollapsibleBannerMode bannerMode = CollapsibleBannerMode.None);

        void Destroy();
    }
}
