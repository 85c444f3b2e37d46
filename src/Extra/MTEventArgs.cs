/*
 * Holds ad event details: an optional error code, message and domain, plus a reward amount and
 * type.
 */
using System;

namespace Plugin.CaltaFen.Extra
{
    public class MTEventArgs : EventArgs
    {
        public int? ErrorCode { set; get; }
        public string ErrorMessage { set; get; }
        public string ErrorDomain { set; get; }

        public int RewardAmount { set; get; }
        public string RewardType { set; get; }
    }
}
