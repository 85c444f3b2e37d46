/*
 * Contract for a handler that loads an Ad Manager banner, optionally collapsible.
 */
using Plugin.CaltaFen.Extra;

namespace Plugin.CaltaFen.Interfaces
{
    public interface IAdMMTAdViewHandler
    {
        void LoadAd(CollapsibleBannerMode bannerMode = CollapsibleBannerMode.None);
    }
}
