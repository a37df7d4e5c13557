/*
 * Drives the account calls of Api.Instance against the server that ServerFixture starts, turning
 * each callback into a return value with TestData.Wait and then checking both the callback's
 * values and what ended up in LocalStorage.Instance or on the server. Most tests first create a
 * fresh account through SignUp so they don't depend on each other. The shared server and storage
 * are why the class sits in the "server" collection, and with parallelization turned off for the
 * assembly the tests run one after another. The last test stops the server and restarts it in
 * finally so later tests still find it running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorvoNia.Model;
using Xunit;

namespace NorvoNia.Tests
{
    /// <summary>
    /// The account jobs through Api.Instance against the stand-in server.
    /// </summary>
    [Collection("server")]
    public class AccountTests
    {
        /// <summary>
        /// Handed in by xUnit for the "server" collection, so every test class in that collection
        /// shares one running server and the users stored on it.
        /// </summary>
        private readonly ServerFixture fixture;

        public AccountTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Uses a new random address each time so repeated runs never hit the taken-email error,
        /// and returns it for a later LogIn; the error callback hands on false, so a failed sign-up
        /// fails the assertion at once instead of waiting out the timeout.
        /// </summary>
        private static string SignUp()
        {
            string email = Guid.NewGuid().ToString("N") + "@norvonia.example";
            var result = TestData.Wait<bool>(done => Api.Instance.SignUpUser("", email, "secret", (success, user, device) => done(success), errors => done(false)));
            Assert.True(result);
            return email;
        }

        /// <summary>
        /// Packs the three callback arguments into one tuple so a test can deconstruct them or take
        /// only the message as Item1.
        /// </summary>
        private static (string, Api.LoginUserFlags, NorvoNiaLocation[]) LogIn(string email, string password)
        {
            return TestData.Wait<(string, Api.LoginUserFlags, NorvoNiaLocation[])>(done =>
                Api.Instance.LogIn(email, password, (message, flags, locations) => done((message, flags, locations))));
        }

        [Fact]
        public void LogInStoresUserDeviceAndDesktopLocations()
        {
            string email = SignUp();
            // Clears the stored user data, so the assertions below show what LogIn itself writes
            // back.
            LocalStorage.Instance.RemoveUserData();

            var (message, flags, locations) = LogIn(email, "secret");

            Assert.Equal("completed", message);
            Assert.False(flags.IsPremium);
            Assert.Equal(email, ((Dictionary<string, object>)LocalStorage.Instance["user"])["email"]);
            Assert.NotNull(((Dictionary<string, object>)LocalStorage.Instance["device"])["token"]);
            // The codes are sorted before comparing, so the server may list the three locations in
            // any order.
            Assert.Equal(new[] { "DE", "NL", "US" }, locations.Select(location => location.CountryCode).OrderBy(code => code));
            // The very array handed to the callback is expected in storage, not an equal copy.
            Assert.Same(locations, LocalStorage.Instance["locations"]);
        }

        [Fact]
        public void LogInWithWrongPasswordIsInvalidCredential()
        {
            string email = SignUp();

            // Item1 is the callback's message; a known address with the wrong password must give
            // the credential error rather than a network or unknown one.
            Assert.Equal("error_invalid_credential", LogIn(email, "wrong").Item1);
        }

        [Fact]
        public void SignUpGivesUserAndDeviceAndRefusesTakenEmail()
        {
            string email = Guid.NewGuid().ToString("N") + "@norvonia.example";
            // Success hands on the user and device dictionaries and failure hands on nulls, so a
            // failed first sign-up throws on the indexing below instead of blocking.
            var created = TestData.Wait<(Dictionary<string, object>, Dictionary<string, object>)>(done =>
                Api.Instance.SignUpUser("", email, "secret", (success, user, device) => done((user, device)), errors => done((null, null))));
            // The second sign-up with the same address must take the error path; its success
            // callback hands on null, so error[0] fails if it unexpectedly succeeds.
            var error = TestData.Wait<object[]>(done =>
                Api.Instance.SignUpUser("", email, "secret", (success, user, device) => done(null), errors => done(errors)));

            Assert.Equal(email, created.Item1["email"]);
            Assert.NotNull(created.Item2["uuid"]);
            Assert.Equal("errors.user.email.taken", error[0]);
        }

        [Fact]
        public void ResetPasswordKnowsOnlyExistingEmails()
        {
            string email = SignUp();

            Assert.Equal("completed", TestData.Wait<string>(done => Api.Instance.ResetPassword(email, done)));
            Assert.Equal("error_email_not_exist", TestData.Wait<string>(done => Api.Instance.ResetPassword("nobody@norvonia.example", done)));
        }

        [Fact]
        public void ResendVerificationNeedsStoredDevice()
        {
            SignUp();
            // Right after SignUp a device is stored and the mail is sent; once RemoveUserData
            // clears it, the same call is expected to answer no_device.
            Assert.Equal("email_sent", TestData.Wait<string>(done => Api.Instance.ResendValidationEmail((success, message) => done(message))));

            LocalStorage.Instance.RemoveUserData();
            Assert.Equal("no_device", TestData.Wait<string>(done => Api.Instance.ResendValidationEmail((success, message) => done(message))));
        }

        [Fact]
        public void RefreshedUserFlagsShowPremiumMadeOnServer()
        {
            string email = SignUp();
            // Changes the account on the server only, so the flags below must come from a fresh
            // request and not from what SignUp stored.
            fixture.Server.MakePremium(email, 30);

            var flags = TestData.Wait<Api.LoginUserFlags>(done => Api.Instance.UpdateCurrentUserFlags((message, userFlags, locations) => done(userFlags)));

            Assert.True(flags.IsPaidPremiumUser);
            // A range rather than exactly 30, since time passes between MakePremium and the reply;
            // 0.1 day leaves about 2.4 hours of slack.
            Assert.InRange(flags.DaysOfPremium, 29.9, 30);
            // The refresh is also expected to store the same value as a double under
            // daysOfPremiumLeft.
            Assert.Equal(flags.DaysOfPremium, (double)LocalStorage.Instance["daysOfPremiumLeft"]);
        }

        [Fact]
        public void RefreshLocationsNeedsDevice()
        {
            SignUp();
            var (success, locations) = TestData.Wait<(bool, NorvoNiaLocation[])>(done =>
                Api.Instance.RefreshLocations((ok, message, list) => done((ok, list))));

            Assert.True(success);
            Assert.All(locations, location => Assert.True(location.DesktopVpnAvailable));
        }

        [Fact]
        public void ProductsComeFromServer()
        {
            var products = TestData.Wait<List<Dictionary<string, object>>>(done => Api.Instance.RefreshProducts((list, ok) => done(list)));

            Assert.NotEmpty(products);
            Assert.All(products, product => Assert.True(product.ContainsKey("product_id")));
        }

        [Fact]
        public void PromoPartnerIdIsStoredOnAccount()
        {
            string email = SignUp();

            Assert.True(TestData.Wait<bool>(done => Api.Instance.UpdateAccountWithPromoCampaignInfo("partner-7", (message, ok) => done(ok))));
            // Asks the server directly, so this checks what the server saved rather than anything
            // kept locally.
            Assert.Equal("partner-7", fixture.Server.GetUser(email)["partner_id"]);
        }

        [Fact]
        public void ExternalIpIsCallersAddress()
        {
            var ip = TestData.Wait<string>(done => Api.Instance.GetMyExternalIp((content, ok) => done(content)));

            // The server reports the address the request came from, which for the local test
            // server is the loopback address.
            Assert.Contains("127.0.0.1", ip);
        }

        [Fact]
        public void UnreachableServerIsNetworkErrorInEachCallback()
        {
            // Signs up first so a device is stored, and the failures below come from the stopped
            // server rather than from missing local data.
            SignUp();
            fixture.Server.Stop();
            try
            {
                // Each call is expected to report the outage in its own shape: error_network
                // messages, error_unknown for the validation mail, a plain network message for
                // RefreshLocations and false flags for the rest.
                Assert.Equal("error_network", TestData.Wait<string>(done => Api.Instance.ResetPassword("a@norvonia.example", done)));
                Assert.Equal("error_network", LogIn("a@norvonia.example", "x").Item1);
                // The error callback hands on true, so the assertion only passes when the success
                // callback runs with false.
                Assert.False(TestData.Wait<bool>(done => Api.Instance.SignUpUser("", "b@norvonia.example", "x", (success, user, device) => done(success), errors => done(true))));
                Assert.Equal("error_unknown", TestData.Wait<string>(done => Api.Instance.ResendValidationEmail((success, message) => done(message))));
                Assert.Equal("network", TestData.Wait<string>(done => Api.Instance.RefreshLocations((ok, message, list) => done(message))));
                Assert.Equal("error_network", TestData.Wait<string>(done => Api.Instance.UpdateCurrentUserFlags((message, flags, list) => done(message))));
                Assert.False(TestData.Wait<bool>(done => Api.Instance.RefreshProducts((list, ok) => done(ok))));
                Assert.False(TestData.Wait<bool>(done => Api.Instance.GetMyExternalIp((content, ok) => done(ok))));
            }
            finally
            {
                // Restarts the shared server even when an assertion above fails, or every later
                // test in the collection would fail with it.
                fixture.Server.Start();
            }
        }
    }
}
