/*
 * Keeps loaded ads in named lists, each entry stamped with its load time. A caller checks
 * CanLoadAds before loading, stores the result with AddMyAd, takes the oldest with GetAd and drops
 * it with RemoveAd after use. CanLoadAds first purges entries older than 60 minutes from every
 * list, then applies the license rule and the per-list cap. Unknown list names give false, zero or
 * null rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.CaltaFen.Extra
{
    internal class AdsLoader<TAd>
    {
        readonly Dictionary<string, List<MyAd<TAd>>> _adLists;
        const string DefaultListName = "default";

        public AdsLoader()
        {
            _adLists = new Dictionary<string, List<MyAd<TAd>>>();
            // The default list exists from construction, so its lookups never miss.
            _adLists[DefaultListName] = new List<MyAd<TAd>>();
        }

        internal void AddMyAd(MyAd<TAd> ad, string listName = DefaultListName)
        {
            if (!_adLists.ContainsKey(listName))
                _adLists[listName] = new List<MyAd<TAd>>();
            _adLists[listName].Add(ad);
        }

        internal void RemoveExpiredAds()
        {
            foreach (var list in _adLists.Values)
            {
                // Iterating a copy lets items leave the live list without breaking the enumerator.
                foreach (var item in list.ToList()) // toList to allow remove
                {
                    var expirationTime = DateTime.Now - item.LoadTime;
                    // Strictly over 60 minutes: an ad 60.5 minutes old is dropped, one exactly 60
                    // stays.
                    if (expirationTime.TotalMinutes > 60)
                        list.Remove(item);
                }
            }
        }

        internal void EmptyList(string listName = DefaultListName)
        {
            if (_adLists.ContainsKey(listName))
            {
                _adLists[listName].Clear();
            }
        }

        internal bool CanLoadAds(string listName = DefaultListName)
        {
            RemoveExpiredAds();
            // Sums every list, not just listName, so when unlicensed any cached ad anywhere blocks
            // loading.
            if (_adLists.Values.Sum(list => list.Count) > 0 && !CrossCaltaFen.Current.IsLicensed)
            {
                if (CrossCaltaFen.Current.DebugMode)
                    Console.WriteLine("In the not licensed version, you can only load one ads per time.");
                return false;
            }

            // A cap of zero or less means no limit; with a cap of 2 and two ads cached, loading is
            // refused.
            if (_adLists.ContainsKey(listName) && CrossCaltaFen.Current.MaximumNumberOfAdsCached > 0 && _adLists[listName].Count >= CrossCaltaFen.Current.MaximumNumberOfAdsCached)
            {
                if (CrossCaltaFen.Current.DebugMode)
                    Console.WriteLine("You have already loaded the maximum number of Ads set by MaximumNumberOfAdsCached");
                return false;
            }
            return true;
        }

        internal bool IsAdLoaded(string listName = DefaultListName)
        {
            if (!_adLists.ContainsKey(listName))
                return false;
            return _adLists[listName].Any();
        }

        internal MyAd<TAd> GetAd(string listName = DefaultListName)
        {
            if (!_adLists.ContainsKey(listName))
                return null;
            // Lists are appended to, so the first element is the oldest ad.
            return _adLists[listName].FirstOrDefault();
        }

        internal void RemoveAd(MyAd<TAd> ad, string listName = DefaultListName)
        {
            if (_adLists.ContainsKey(listName))
                _adLists[listName].Remove(ad);
        }

        internal int GetLoadedAds(string listName = DefaultListName)
        {
            if (!_adLists.ContainsKey(listName))
                return 0;
            return _adLists[listName].Count;
        }
    }
}
