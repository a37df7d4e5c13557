/*
 * Loads CRM data for the "start" trigger from the shared server through CrmApi.Instance and checks
 * how the News, Notification, PopUp and TabSpawn models read it. It also checks that a dismissal
 * survives a reload from disk and that no request goes out without a stored user. GetCrm stores a
 * user before each call because of that last rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NorvoNia.Crm;
using NorvoNia.Crm.Models;
using Xunit;

namespace NorvoNia.Tests
{
    [Collection("server")]
    public class CrmTests
    {
        private readonly ServerFixture fixture;

        public CrmTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Stores the given user, or a free default one, then waits for a completed reply and
        /// returns the raw data for the models to load.
        /// </summary>
        private static Dictionary<string, object> GetCrm(Dictionary<string, object> user = null)
        {
            LocalStorage.Instance["user"] = user ?? TestData.User(false, null, null, null);
            var (message, data) = TestData.Wait<(string, Dictionary<string, object>)>(done => CrmApi.Instance.GetCrm("start", (m, d) => done((m, d))));
            Assert.Equal("completed", message);
            return data;
        }

        [Fact]
        public void CrmItemsLoadFromServerAndNewestWins()
        {
            var data = GetCrm();

            // Max relies on how News items compare with each other; here it is expected to pick
            // news-2 with the start date checked below.
            News news = ((Dictionary<string, object>[])data["news"]).Select(item => (News)new News().LoadFrom(item)).Max();
            var notification = (Notification)new Notification().LoadFrom((Dictionary<string, object>)data["notification"]);
            var popUp = (PopUp)new PopUp().LoadFrom((Dictionary<string, object>)data["popUp"]);
            var tabSpawn = (TabSpawn)new TabSpawn().LoadFrom(((Dictionary<string, object>[])data["tabSpawn"])[0]);

            Assert.Equal("news-2", news.Id);
            Assert.Equal(new DateTime(2025, 1, 1, 0, 0, 0, DateTimeKind.Utc), news.StartDate);
            Assert.False(string.IsNullOrEmpty(notification.Text));
            Assert.Equal("Upgrade", popUp.ActionLabel);
            Assert.StartsWith("http", popUp.ActionUrl);
            // The image is expected to be served from the same server as the data.
            Assert.StartsWith(fixture.Server.BaseUrl, popUp.ImageUrl);
            Assert.StartsWith("http", tabSpawn.Url);
            Assert.Equal(3, new[] { news.Priority, notification.Priority, popUp.Priority }.Distinct().Count());
            Assert.All(new Item[] { news, notification, popUp }, item => Assert.True(item.Priority < tabSpawn.Priority));
        }

        [Fact]
        public void DismissedItemStaysDismissedAfterReload()
        {
            var notification = (Notification)new Notification().LoadFrom((Dictionary<string, object>)GetCrm()["notification"]);

            // Setting IsDismissed is expected to reach storage; the half-second pause lets the
            // write finish before LoadFromDisk reads it back.
            notification.IsDismissed = true;
            Thread.Sleep(500);
            LocalStorage.Instance.LoadFromDisk();

            // A newly built item loaded from the same data picks the dismissal up from storage.
            Assert.True(((Notification)new Notification().LoadFrom((Dictionary<string, object>)GetCrm()["notification"])).IsDismissed);
        }

        [Fact]
        public void UserWithoutSubscriptionEntryGetsCrmAndActivityPing()
        {
            var user = TestData.User(false, null, null, null);
            // Removes the key entirely rather than leaving it null, so both GetCrm and
            // ActivityPing meet a user with no subscription entry.
            user.Remove("subscription");

            Assert.True(GetCrm(user).ContainsKey("notification"));
            LocalStorage.Instance["device"] = new Dictionary<string, object> { { "uuid", "device-1" } };
            // Passes as long as it throws nothing; there is no callback to wait for.
            Api.Instance.ActivityPing(false);
        }

        [Fact]
        public void WithoutStoredUserNothingIsSent()
        {
            LocalStorage.Instance.RemoveUserData();
            // Counts the requests the server has seen, so any request GetCrm sends would show as a
            // larger count.
            int before = fixture.Server.Requests.Length;

            // The callback fails the test if it is ever called; the sleep below gives a stray
            // request time to arrive before the counts are compared.
            CrmApi.Instance.GetCrm("start", (message, data) => Assert.True(false, "called back"));

            Thread.Sleep(300);
            Assert.Equal(before, fixture.Server.Requests.Length);
        }
    }
}
