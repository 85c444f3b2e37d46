using System;

namespace Plugin.CaltaFen.Extra
{
    public enum AdType
    {
        Interstitial = 0,
        Rewarded = 1,
        AppOpen = 2,
        Native = 3
    }

    /// <summary>
    /// MyAd class to store the ad and the time it was loaded
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class MyAd<T>
    {
        public T MyAdvert;
        public DateTime LoadTime;

        /// <summary>
        /// The one-hour expiry counts from this point, so building the wrapper before the ad loads
        /// shortens its life.
        /// </summary>
        public MyAd(T advert)
        {
            this.MyAdvert = advert;
            this.LoadTime = DateTime.Now;
        }
    }
}
