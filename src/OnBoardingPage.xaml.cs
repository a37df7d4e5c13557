/*
 * Hosts a web-based onboarding flow in a WebBrowser and links it to the application. The
 * constructor subscribes to an OnBoardingScriptingObject. Some of its events update local state,
 * such as the language and the onboarding flag, and the others are re-raised from this page for
 * the hosting window. Page_Loaded calls Reset, which builds the onboarding URL from version,
 * install id, display scale, campaign and locale, then navigates to it. Each navigated document
 * gets a window.onerror hook that logs errors, marks them handled and raises ScriptError at most
 * once per document.
 */
using mshtml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using TranslationByMarkupExtension;
using NorvoNia.Localization;
using NorvoNia.Logging;

namespace NorvoNia
{
    public partial class OnBoardingPage : Page
    {
        /// <summary>
        /// Receives the calls that page script makes; each event it raises is handled by a method
        /// of this page.
        /// </summary>
        private OnBoardingScriptingObject objectForScripting;
        /// <summary>
        /// Starts true so that, with once-per-document reporting on, errors before the first
        /// Navigated are not raised; WebBrowser_Navigated resets it to false.
        /// </summary>
        private bool scriptErrorsPresent = true;
        private HTMLDocument htmlDocument;
        mshtml.IHTMLWindow2 currentDocumentWindow;

        public OnBoardingPage()
        {
            InitializeComponent();
            // Set before any navigation, so OnScriptError applies the once-per-document rule from
            // the first document on.
            this.RaiseScriptErrorEventsOncePerDocument = true;
            objectForScripting = new OnBoardingScriptingObject();
            objectForScripting.GoToWindow += ObjectForScripting_GoToWindow;
            objectForScripting.OpenUrl += ObjectForScripting_OpenUrl;
            objectForScripting.CultureChanged += ObjectForScripting_CultureChanged;
            objectForScripting.SetDidPresentOnboarding += ObjectForScripting_SetDidPresentOnboarding;
            objectForScripting.GoToPopup += ObjectForScripting_GoToPopup;
            objectForScripting.SignedUpAccount += ObjectForScripting_SignedUpAccount;
            // Script in the loaded pages reaches this object through window.external; WebBrowser
            // requires the object's class to be COM-visible, as OnBoardingScriptingObject is.
            webBrowser.ObjectForScripting = objectForScripting;
            webBrowser.Navigated += WebBrowser_Navigated;
            webBrowser.LoadCompleted += WebBrowser_LoadCompleted;
        }

        private void ObjectForScripting_CultureChanged(object sender, EventArgs<string> e)
        {
            // The script's culture name must match a Language.Name exactly; an unknown name
            // changes nothing.
            Language newLanguage = NorvoNia.Localization.Language.Languages.FirstOrDefault(a => a.Name == e.Argument);
            if (newLanguage != null)
            {
                // Queued rather than run inline, so the language switch happens on the dispatcher
                // after the script's call into send has returned.
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    newLanguage.SetAsCurrent();
                }));
            }
        }

        private void WebBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            // Each new document gets its own error hook and may report one script error again.
            htmlDocument = webBrowser.Document as HTMLDocument;
            if (htmlDocument == null)
                return;
            currentDocumentWindow = htmlDocument.parentWindow;
            // Replaces the document's onerror with a managed object whose Invoke routes each error
            // into WindowEvents_onerror.
            currentDocumentWindow.onerror = new ScriptErrorHandler(WindowEvents_onerror);
            scriptErrorsPresent = false;
        }

        /// <summary>
        /// Set as the page's window.onerror; the page calls its default member.
        /// </summary>
        [ComVisible(true)]
        [ClassInterface(ClassInterfaceType.AutoDispatch)]
        public class ScriptErrorHandler
        {
            private readonly Action<string, string, int> handler;

            public ScriptErrorHandler(Action<string, string, int> handler)
            {
                this.handler = handler;
            }

            [DispId(0)]
            public bool Invoke(string description, string url, int line)
            {
                handler(description, url, line);
                return true;
            }
        }

        private void WebBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            ZenDebugger.Log("WebBrowser_LoadCompleted");
        }

        public void Reset()
        {
            if (IsLoaded)
            {
                PresentationSource source = PresentationSource.FromVisual(this);
                // Device-pixel scale sent to the page; stays 1.0 without a presentation source or
                // composition target, and a display at 150% gives 1.5 for both axes.
                double scaleX = 1.0, scaleY = 1.0;
                if (source != null)
                {
                    CompositionTarget target = source.CompositionTarget;
                    if (target != null)
                    {
                        Matrix m = target.TransformToDevice;
                        scaleX = m.M11;
                        scaleY = m.M22;
                    }
                }

                // Null and empty campaign names both become an empty string in the URL.
                string campaignName = !string.IsNullOrEmpty(ExternalSettings.Instance.CampaignName) ? ExternalSettings.Instance.CampaignName : string.Empty;
                string locale = GetLocaleOrDefault("en");
                // Arguments must stay in the order of ONBOARDING_URL's placeholders; the tick
                // count gives each Reset a distinct URL, and a null install_id entry would make
                // ToString throw.
                Uri url = new Uri(string.Format(Api.ONBOARDING_URL, Util.GetApplicationVersionString(), LocalStorage.Instance["install_id"].ToString(), DateTime.Now.Ticks, scaleX, scaleY, campaignName, locale));

                // The status is written only for a campaign install that has none yet, and saved
                // immediately.
                if (!string.IsNullOrEmpty(campaignName) && LocalStorage.Instance["CampaignRegistrationStatus"] == null)
                {
                    LocalStorage.Instance["CampaignRegistrationStatus"] = "NeedPartnerId";
                    LocalStorage.Instance.Save();
                }

                webBrowser.Navigate(url);
            }
        }

        private string GetLocaleOrDefault(string defaultLocale)
        {
            if (TranslationManager.Instance.CurrentLanguage != null)
            {
                string locale = TranslationManager.Instance.CurrentLanguage.Name;
                // Keeps only the language part: "pt-BR" returns "pt", while a name with no hyphen,
                // such as "de", falls through to the default.
                int hyphenPosition = locale.IndexOf("-");
                if (hyphenPosition >= 0)
                {
                    return locale.Substring(0, hyphenPosition);
                }
            }
            return defaultLocale;
        }

        public bool RaiseScriptErrorEventsOncePerDocument { get; set; }
        private void WindowEvents_onerror(string description, string url, int line)
        {
            ZenDebugger.Log("WindowEvents_onerror Description:" + description + " Url:" + url + "Line: " + line);
            if (currentDocumentWindow != null && currentDocumentWindow.@event != null)
            {
                // Marks the browser's current event as handled, alongside Invoke returning true.
                currentDocumentWindow.@event.returnValue = true;
            }
            OnScriptError(description, url, line);
        }

        private void ObjectForScripting_SignedUpAccount(object sender, EventArgs<IDictionary<string, object>> e)
        {
            if (this.SignedUpAccount != null)
                this.SignedUpAccount(this, e);
        }

        private void ObjectForScripting_GoToPopup(object sender, EventArgs e)
        {
            if (this.GoToPopup != null)
                this.GoToPopup(this, e);
        }

        public event EventHandler GoToWindow;
        public event EventHandler GoToPopup;
        public event EventHandler<EventArgs<IDictionary<string, object>>> SignedUpAccount;
        public event EventHandler<EventArgs<ScriptErrorDetails>> ScriptError;
        private void OnScriptError(string description, string url, int lineNumber)
        {
            // With RaiseScriptErrorEventsOncePerDocument true, errors pass only while
            // scriptErrorsPresent is false: the first error after a navigation gives true^false
            // and is raised; the flag is then set, so the next gives true^true and returns.
            if (!(RaiseScriptErrorEventsOncePerDocument ^ scriptErrorsPresent))
            {
                return;
            }

            scriptErrorsPresent = true;

            if (ScriptError != null)
            {
                ScriptError(this, new EventArgs<ScriptErrorDetails>(new ScriptErrorDetails(description, url, lineNumber)));
            }  
        }

        private void ObjectForScripting_SetDidPresentOnboarding(object sender, EventArgs<bool> e)
        {
            // False stores null rather than a "False" string.
            LocalStorage.Instance["did_present_onboarding"] = e.Argument ? "True" : null;
            LocalStorage.Instance.Save();
        }

        private void ObjectForScripting_OpenUrl(object sender, EventArgs<string> e)
        {
            Uri uri;
            // Only absolute http or https URLs are opened; relative URLs and other schemes are
            // dropped, though the script has already been answered "ok".
            if (Uri.TryCreate(e.Argument, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                Api.OpenUrl(e.Argument);
            }
        }

        private void ObjectForScripting_GoToWindow(object sender, EventArgs e)
        {
            if (this.GoToWindow != null)
                this.GoToWindow(this, e);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Reset does nothing until IsLoaded is true, so the first navigation starts here.
            this.Reset();
        }
    }
}
