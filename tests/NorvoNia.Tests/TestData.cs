using System.Collections.Generic;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorvoNia.Tests
{
    /// <summary>
    /// A user dictionary as the server sends it.
    /// </summary>
    internal static class TestData
    {
        public static Dictionary<string, object> User(bool premium, string serverTime, string premiumExpires, string paidExpires)
        {
            return new Dictionary<string, object>
            {
                { "id", 1000L }, { "email", "user@norvonia.example" }, { "country_code", "DE" }, { "account_type", "free" },
                { "connected", false }, { "has_recurring_subscription", false }, { "is_anonymous", false },
                { "is_premium", premium }, { "is_verified", true }, { "subscription", null },
                { "server_time", serverTime }, { "premium_expires_at", premiumExpires }, { "paid_premium_expires_at", paidExpires }
            };
        }
    }
}
