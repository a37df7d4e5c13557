/*
 * Receives JSON messages from page script through send and turns each recognised event name into a
 * .NET event. send deserializes the text into a dictionary, reads its "event" entry and dispatches
 * to a private handler. That handler raises the matching event synchronously, so subscribers run
 * before send returns its status string to the script. Replies are "ok", "invalid argument" or,
 * for unknown names, "unrecognized event".
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace NorvoNia
{
    /// <summary>
    /// COM visibility lets the WebBrowser hand this object to script.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]

    public class OnBoardingScriptingObject
    {
        public event EventHandler<EventArgs<bool>> SetDidPresentOnboarding;
        public event EventHandler GoToWindow;
        public event EventHandler GoToPopup;
        public event EventHandler<EventArgs<string>> OpenUrl;
        public event EventHandler<EventArgs<IDictionary<string, object>>> SignedUpAccount;
        public event EventHandler<EventArgs<string>> CultureChanged;

        public OnBoardingScriptingObject()
        {
        }

        /// <summary>
        /// This method is called by the Javascript.
        /// </summary>
        /// <returns>Result of processing the request</returns>
        public string send(string jsonObject)
        {
            Dictionary<string, object> jsonDict = (Dictionary<string, object>)Api.SanityTypeCheck(
                RestSharp.SimpleJson.DeserializeObject<Dictionary<string, object>>(jsonObject));

            // A message without an "event" entry makes the dictionary indexer throw
            // KeyNotFoundException; names are compared case-sensitively.
            string eventSelector = jsonDict["event"].ToString();
            if (eventSelector == "notify:setDidPresentOnboarding")
            {
                // false is passed to Util.AsBool as its fallback value.
                return OnSetDidPresentOnboarding(Util.AsBool(jsonDict["detail"], false));
            }
            else if (eventSelector == "request:goToWindow")
            {
                return OnGoToWindow();
            }
            else if (eventSelector == "request:goToPopup")
            {
                return OnGoToPopup();
            }
            else if (eventSelector == "request:openUrl")
            {
                // The "detail" entry must be present or the indexer throws; ToString passes
                // whatever value arrives on as text.
                return OnOpenUrl(jsonDict["detail"].ToString());
            }
            else if (eventSelector == "notify:signedUpAccount")
            {
                // The as cast yields null for a detail that is not a dictionary, which
                // OnSignedUpAccount answers with "invalid argument".
                return OnSignedUpAccount(jsonDict["detail"] as IDictionary<string, object>);
            }
            else if (eventSelector == "request:changeCulture")
            {
                return OnCultureChanged(jsonDict["detail"].ToString());
            }
            return "unrecognized event";
        }

        private string OnCultureChanged(string detail)
        {
            if (this.CultureChanged != null)
            {
                this.CultureChanged(this, new EventArgs<string>(detail));
            }

            return "ok";
        }

        private string OnOpenUrl(string detail)
        {
            if (this.OpenUrl != null)
            {
                // "ok" is returned even with no subscriber; the page checks the URL, not this
                // method.
                this.OpenUrl(this, new EventArgs<string>(detail));
            }
            return "ok";
        }

        /// <summary>
        /// Handler for request:goToWindow event - navigates the WPF window to 
        /// the connect page in the actual application
        /// </summary>
        private string OnGoToWindow()
        {
            if (this.GoToWindow != null)
            {
                // Raised on the thread that called send; the page's handler re-raises it for the
                // window.
                this.GoToWindow(this, new EventArgs());
            }
            return "ok";
        }

        /// <summary>
        /// Handler for request:goToPopup event - navigates the WPF popup to 
        /// the connect page in the actual application
        /// </summary>
        private string OnGoToPopup()
        {
            if (this.GoToPopup != null)
            {
                this.GoToPopup(this, new EventArgs());
            }
            return "ok";
        }

        /// <summary>
        /// Handler for notify:setDidPresentOnboarding event - signals that the
        /// user has seen the onboarding story.
        /// </summary>
        private string OnSetDidPresentOnboarding(bool didPresentOnboarding)
        {
            if (this.SetDidPresentOnboarding != null)
                this.SetDidPresentOnboarding(this, new EventArgs<bool>(didPresentOnboarding));
            return "ok";
        }

        /// <summary>
        /// Handler for notify:signedUpAccount
        /// </summary>
        private string OnSignedUpAccount(IDictionary<string, object> detail)
        {
            // A null detail raises no event, so subscribers never receive a null dictionary.
            if (detail != null)
            {
                if (this.SignedUpAccount != null)
                    this.SignedUpAccount(this, new EventArgs<IDictionary<string, object>>(detail));
                return "ok";
            }
            else
            {
                return "invalid argument";
            }
        }
    }
}
