using System;

namespace ObdaRo
{
    /// <summary>
    /// Maps subscription intervals to and from the names the API server uses; the two methods must
    /// stay exact inverses of each other.
    /// </summary>
    public static class SubscriptionIntervalExtensions
    {
        /// <summary>
        /// Any interval without a server name throws, so a new enum value needs a case here before
        /// it can be sent.
        /// </summary>
        public static string ToApiServerName(this SubscriptionInterval i) 
        {
            switch (i)
            {
                case SubscriptionInterval.Monthly: return "Month1";
                case SubscriptionInterval.PerQuartal: return "Month3";
                case SubscriptionInterval.Annual: return "Year1";
                default: throw new Exception();
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive; an unknown or null name throws, which aborts
        /// parsing of the whole plan list in UpdatePrices.
        /// </summary>
        public static SubscriptionInterval FromApiServerName(string s)
        {
            if (s == "Month1") return SubscriptionInterval.Monthly;
            if (s == "Month3") return SubscriptionInterval.PerQuartal;
            if (s == "Year1") return SubscriptionInterval.Annual;
            throw new Exception();
        }
    }
}
