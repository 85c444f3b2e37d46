/*
 * Contract for a handler whose one action shows a native ad.
 */
namespace Plugin.CaltaFen.Interfaces
{
    public interface IMTNativeAdViewHandler
    {
        void ShowNativeAd();
    }
}
