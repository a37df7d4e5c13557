/*
 * Checks parsing alone, without the server: how LoginUserFlags reads the premium dates of a user
 * dictionary built by TestData.User, and how ApiBase.SanityTypeCheck turns parsed JSON into plain
 * dictionaries, arrays and longs.
 */
using System;
using System.Collections.Generic;
using RestSharp;
using Xunit;

namespace NorvoNia.Tests
{
    public class ApiTests
    {
        [Fact]
        public void LoginUserFlagsTellPaidTrialAndExpiredApart()
        {
            // Paid premium ends with premium, two and a half days after the server time, so the
            // user is paid with DaysOfPremium 2.5; the trial's paid end lies before the server
            // time, leaving a seven-day trial.
            var paid = new Api.LoginUserFlags(TestData.User(true, "2026-01-01 00:00:00 UTC", "2026-01-03 12:00:00 UTC", "2026-01-03 12:00:00 UTC"));
            var trial = new Api.LoginUserFlags(TestData.User(true, "2026-01-01 00:00:00 UTC", "2026-01-08 00:00:00 UTC", "2025-12-01 00:00:00 UTC"));
            // Not premium, and premium ended before the server time: expired, with -1 as the day
            // count.
            var expired = new Api.LoginUserFlags(TestData.User(false, "2026-01-01 00:00:00 UTC", "2025-12-31 00:00:00 UTC", null));

            Assert.True(paid.IsPaidPremiumUser);
            Assert.False(paid.IsTrialPremiumUser);
            Assert.Equal(2.5, paid.DaysOfPremium);
            Assert.True(trial.IsTrialPremiumUser);
            Assert.Equal(7, trial.DaysOfPremium);
            Assert.True(expired.IsExpired);
            Assert.Equal(-1, expired.DaysOfPremium);
        }

        [Fact]
        public void LoginUserFlagsWithoutServerTimeHaveNoPremiumDays()
        {
            // With no server time nothing can be measured, so even a premium user counts as
            // expired with 0 days.
            var flags = new Api.LoginUserFlags(TestData.User(true, null, "2026-01-03 12:00:00 UTC", "2026-01-03 12:00:00 UTC"));

            Assert.True(flags.IsExpired);
            Assert.Equal(0, flags.DaysOfPremium);
        }

        [Fact]
        public void SanityTypeCheckGivesPlainShapes()
        {
            object parsed = SimpleJson.DeserializeObject(
                "{\"locations\":[{\"a\":1},{\"b\":true}],\"errors\":[\"x\",{\"c\":2.5}],\"user\":{\"id\":7,\"sub\":{\"sku\":\"s\"}}}");

            var data = (Dictionary<string, object>)ApiBase.SanityTypeCheck(parsed);

            // The array of objects comes back as Dictionary<string, object>[], the mixed errors
            // array as object[], and integers as long, nested objects included.
            var locations = Assert.IsType<Dictionary<string, object>[]>(data["locations"]);
            Assert.Equal(1L, locations[0]["a"]);
            var errors = Assert.IsType<object[]>(data["errors"]);
            Assert.Equal("x", errors[0]);
            Assert.IsType<Dictionary<string, object>>(errors[1]);
            var user = Assert.IsType<Dictionary<string, object>>(data["user"]);
            Assert.IsType<long>(user["id"]);
            Assert.Equal("s", ((Dictionary<string, object>)user["sub"])["sku"]);
        }
    }
}
