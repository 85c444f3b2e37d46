/*
 * Loads native ads on the main thread through a batch of ad loaders and stores each received ad,
 * with its load time, in a static list that all instances share. GetNativeAd hands ads out oldest
 * first, after purging any loaded more than 60 minutes ago. Each loader callback removes its
 * loader from the active list, so a new batch can start only after every loader of the previous
 * one has reported back.
 */
using System;
using System.Collections.Generic;
using MT.GMA.iOS;
using Foundation;
using Microsoft.Maui.ApplicationModel;
using Plugin.CaltaFen.Extra;

namespace Plugin.CaltaFen.Platforms.iOS
{
    class NativeAdManager : NativeAdLoaderDelegate
    {
        private readonly CaltaFen _caltaFen;
        private readonly string _nativeAdsId;
        /// <summary>
        /// Shared by every NativeAdManager; entries are appended as ads arrive, so index 0 is
        /// always the oldest.
        /// </summary>
        static internal List<MyNativeAd> NativeAds = new List<MyNativeAd>();
        /// <summary>
        /// Keeps the current batch's loaders referenced while they work, and blocks a new batch
        /// while any remain.
        /// </summary>
        private readonly List<AdLoader> _activeLoaders = new List<AdLoader>();

        public NativeAdManager(CaltaFen caltaFen, string? nativeAdsId = null)
        {
            _caltaFen = caltaFen;
            _nativeAdsId = nativeAdsId;
        }


        public static NativeAd? GetNativeAd()
        {
            DestroyExpiredAds();

            if (NativeAds.Count > 0)
            {
                var ad = NativeAds[0].NativeAd;
                // Once removed here, DestroyAllAds and DestroyExpiredAds no longer dispose this
                // ad.
                NativeAds.RemoveAt(0);
                return ad;
            }
            return null;
        }

        public static void DestroyAllAds()
        {
            while (NativeAds.Count > 0)
            {
                NativeAds[0].NativeAd.Dispose();
                NativeAds.RemoveAt(0);
            }
        }

        public static void DestroyExpiredAds()
        {
            for (var i = 0; i < NativeAds.Count; i++)
            {
                if (NativeAds[i].LoadTime.AddMinutes(60) < DateTime.Now)
                {
                    NativeAds[i].NativeAd.Dispose();
                    NativeAds.RemoveAt(i);
                    // Stepping back keeps the item that shifted into slot i from being skipped.
                    i--;
                }
            }
        }

        public new void LoadAd()
        {
            LoadAds(1);
        }
        public void LoadAds(int numOfAds)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (_activeLoaders.Count > 0)
                {
                    return;
                }

                // Keeps a batch between one and five loaders: a request for 8 starts 5, and 0 or a
                // negative count still starts 1.
                var length = Math.Clamp(numOfAds, 1, 5);
                for (var i = 0; i < length; i++)
                {
                    var loader = GetLoader();
                    // A missing ad unit id, or a missing request below, ends the whole batch;
                    // loaders already started keep running, but no further ones are created.
                    if (loader == null)
                    {
                        if (CrossCaltaFen.Current.DebugMode)
                        {
                            Console.WriteLine("AdLoader is null. Please check your Ad Unit ID.");
                        }
                        return;
                    }
                    var request = CaltaFen.GetRequest();
                    if (request == null)
                    {
                        return;
                    }

                    _activeLoaders.Add(loader);
                    loader.LoadRequest(request);
                }
            }
            );
        }

        public AdLoader? GetLoader()
        {
            if(_nativeAdsId == null)
            {
                return null;
            }
            return new AdLoader(_nativeAdsId, _caltaFen.GetViewController(), adTypes: [AdLoadAdTypeConstants.Native], options: null)
            {
                Delegate = this
            };
        }

        public override void DidFailToReceiveAd(AdLoader adLoader, NSError error)
        {
            _activeLoaders.Remove(adLoader);

            _caltaFen.MOnNativeAdFailedToLoad(error);
        }

        public override void DidReceiveNativeAd(AdLoader adLoader, NativeAd nativeAd)
        {
            _activeLoaders.Remove(adLoader);

            nativeAd.PaidEventHandler = MTPaidEvents.Create(_caltaFen, MTAdFormat.Native, adLoader.AdUnitID, () => nativeAd.ResponseInfo);

            NativeAds.Add(new MyNativeAd(nativeAd, _caltaFen));
            _caltaFen.MOnNativeAdLoaded();
        }

        public override void DidFinishLoading(AdLoader adLoader)
        {
            _activeLoaders.Remove(adLoader);
        }
    }
}
