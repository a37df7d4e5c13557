using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ApiServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorvoNia.Tests
{
    internal static class TestData
    {
        /// <summary>
        /// A user dictionary as the server sends it.
        /// </summary>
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

        /// <summary>
        /// Starts a call and waits for the value its callback hands on.
        /// </summary>
        public static T Wait<T>(Action<Action<T>> start)
        {
            var result = new TaskCompletionSource<T>();
            start(result.SetResult);
            Assert.True(result.Task.Wait(15000), "no callback");
            return result.Task.Result;
        }
    }

    /// <summary>
    /// The stand-in server on the port of the tests' App.config, a stored install id and the
    /// language, as the program sets them up.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public readonly StandInServer Server = new StandInServer(8741);

        public ServerFixture()
        {
            Server.Start();
            LocalStorage.Instance["install_id"] = "test-install";
            TranslationByMarkupExtension.TranslationManager.Instance.CurrentLanguage = new System.Globalization.CultureInfo("en-US");
            // The clients read their server from appSettings once, at first use; under Mono a request
            // whose query holds a URL can leave the test assembly's appSettings empty afterwards.
            Assert.NotNull(Api.Instance);
            Assert.NotNull(Crm.CrmApi.Instance);
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
