/*
 * Sends JSON messages to OnBoardingScriptingObject.send as the onboarding page would, and records
 * each raised event as one line in raised, so a single assertion checks both the order of events
 * and the argument each carried. send answers ok for a handled message and an error text
 * otherwise.
 */
using System.Collections.Generic;
using Xunit;

namespace NorvoNia.Tests
{
    /// <summary>
    /// The messages the onboarding page sends through window.external.send.
    /// </summary>
    public class OnBoardingScriptingObjectTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with a fresh object,
        /// fresh handlers and an empty list.
        /// </summary>
        private readonly OnBoardingScriptingObject scripting = new OnBoardingScriptingObject();
        private readonly List<string> raised = new List<string>();

        public OnBoardingScriptingObjectTests()
        {
            scripting.SetDidPresentOnboarding += (s, e) => raised.Add("presented " + e.Argument);
            scripting.GoToWindow += (s, e) => raised.Add("window");
            scripting.GoToPopup += (s, e) => raised.Add("popup");
            scripting.OpenUrl += (s, e) => raised.Add("url " + e.Argument);
            scripting.CultureChanged += (s, e) => raised.Add("culture " + e.Argument);
        }

        [Fact]
        public void EachEventIsRaisedWithItsDetail()
        {
            // The JSON boolean reaches the handler as a bool, which prints as True in the recorded
            // line.
            Assert.Equal("ok", scripting.send("{\"event\":\"notify:setDidPresentOnboarding\",\"detail\":true}"));
            Assert.Equal("ok", scripting.send("{\"event\":\"request:goToWindow\",\"detail\":null}"));
            // A request with no detail key at all is still accepted.
            Assert.Equal("ok", scripting.send("{\"event\":\"request:goToPopup\"}"));
            Assert.Equal("ok", scripting.send("{\"event\":\"request:openUrl\",\"detail\":\"https://www.norvonia.example/terms\"}"));
            Assert.Equal("ok", scripting.send("{\"event\":\"request:changeCulture\",\"detail\":\"en-US\"}"));

            Assert.Equal(new[] { "presented True", "window", "popup", "url https://www.norvonia.example/terms", "culture en-US" }, raised);
        }

        [Fact]
        public void SignedUpAccountHandsOnPlainDictionaries()
        {
            IDictionary<string, object> detail = null;
            scripting.SignedUpAccount += (s, e) => detail = e.Argument;

            // The nested user and device objects must reach the handler as plain
            // Dictionary<string, object>, with the numeric id as long.
            string reply = scripting.send("{\"event\":\"notify:signedUpAccount\",\"detail\":{\"user\":{\"id\":5,\"email\":\"a@norvonia.example\"},\"device\":{\"uuid\":\"u\",\"token\":\"t\"}}}");

            Assert.Equal("ok", reply);
            var user = Assert.IsType<Dictionary<string, object>>(detail["user"]);
            Assert.Equal(5L, user["id"]);
            Assert.Equal("t", Assert.IsType<Dictionary<string, object>>(detail["device"])["token"]);
        }

        [Fact]
        public void BadMessagesAreRefused()
        {
            // A string where an object is needed is refused as an invalid argument, while an
            // unknown event name gets its own answer.
            Assert.Equal("invalid argument", scripting.send("{\"event\":\"notify:signedUpAccount\",\"detail\":\"x\"}"));
            Assert.Equal("unrecognized event", scripting.send("{\"event\":\"request:unknown\"}"));
        }
    }
}
