/*
 * Keeps an in-memory list of loaded ads of one type, each stamped with its load time. CanLoadAds
 * first drops ads older than 60 minutes, then refuses when the plugin is unlicensed and any ad is
 * cached, or when the cache limit is reached. GetAd returns the earliest added ad without removing
 * it; RemoveAd takes it out.
 */
namespace Plugin.CaltaFen.Extra;

internal class AdsLoader<TAd>
{
    private readonly List<MyAd<TAd>> _mAdList;

    public AdsLoader()
    {
        _mAdList = new List<MyAd<TAd>>();
    }

    internal void AddMyAd(MyAd<TAd> ad)
    {
        _mAdList.Add(ad);
    }

    internal void RemoveExpiredAds()
    {
        // Iterates over a copy so that RemoveAd can change the list without breaking the loop.
        foreach (var ad in _mAdList.ToList())
        {
            // For example, an ad loaded 60.5 minutes ago is removed; one loaded exactly 60 minutes
            // ago is kept.
            if ((DateTime.Now - ad.LoadTime).TotalMinutes > 60)
            {
                RemoveAd(ad);
            }
        }
    }

    internal void EmptyList()
    {
        _mAdList.Clear();
    }

    internal bool CanLoadAds()
    {
        RemoveExpiredAds();
        if (_mAdList.Count > 0 && !CrossCaltaFen.Current.IsLicensed)
        {
            if (CrossCaltaFen.Current.DebugMode)
            {
                System.Console.WriteLine("In the not licensed version, you can only load one ads per time.");
            }

            return false;
        }

        // A limit of zero or less means no cap; with a limit of 3 and 3 ads cached, this returns
        // false.
        if (CrossCaltaFen.Current.MaximumNumberOfAdsCached > 0 &&
            _mAdList.Count >= CrossCaltaFen.Current.MaximumNumberOfAdsCached)
        {
            if (CrossCaltaFen.Current.DebugMode)
            {
                System.Console.WriteLine(
                    "You have already loaded the maximum number of Ads set by MaximumNumberOfAdsCached");
            }

            return false;
        }

        return true;
    }

    internal bool IsAdLoaded()
    {
        return _mAdList.Any();
    }

    internal MyAd<TAd>? GetAd()
    {
        return _mAdList.FirstOrDefault();
    }

    internal void RemoveAd(MyAd<TAd> ad)
    {
        _mAdList.Remove(ad);
    }

    internal int GetLoadedAds()
    {
        return _mAdList.Count;
    }
}
