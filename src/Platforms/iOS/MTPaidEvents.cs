using MT.GMA.iOS;
using Plugin.CaltaFen.Extra;

namespace Plugin.CaltaFen.Platforms.iOS;

/// <summary>
/// Builds the SDK paid-event handler that every ad type shares, raising OnAdPaid.
/// </summary>
internal static class MTPaidEvents
{
    /// <summary>
    /// The response info is read when the paid event fires, through the given function.
    /// </summary>
    internal static GADPaidEventHandler Create(CaltaFen caltaFen, MTAdFormat adFormat, string? adUnitId, Func<GADResponseInfo?> responseInfo)
    {
        return adValue => caltaFen.MOnAdPaid(new MTPaidEventArgs
        {
            Value = adValue.Value,
            CurrencyCode = adValue.CurrencyCode,
            Precision = (int)adValue.Precision,
            AdFormat = adFormat,
            AdUnitId = adUnitId,
            ResponseId = responseInfo()?.ResponseIdentifier
        });
    }
}
