using System.Linq;
using TranslationByMarkupExtension;

namespace NorvoNia.ViewModel
{
    /// <summary>
    /// In the mainpage the viewmodel mimics real state changes. 
    /// It can request state changes as well if the model wants to trigger them.
    /// 
    /// Immediate actions:
    /// - State of ConnectionStatus must be enforced exactly as from the model
    /// - When changing to Connecting: There must be a fixed timer, after this timer the state MUST change to connected or error.
    /// </summary>
    public class MainPageViewModel : NorvoNiaBaseViewModel
    {
        #region languages

        /// <summary>
        /// Holds a translation key, not display text; the Translation attribute makes it re-raise
        /// when the language changes.
        /// </summary>
        [Translation]
        public string HeadlineState
        {
            get { return this._HeadlineState; }
            set { this._HeadlineState = value; this.OnPropertyChanged("HeadlineState"); }
        }

        [Translation]
        public string SubtextState
        {
            get { return this._SubtextState; }
            set { this._SubtextState = value; this.OnPropertyChanged("SubtextState"); }
        }
        
        #endregion
        #region Private
        #region Member
        private string _HeadlineState = HeadlineStates.None;
        private string _SubtextState = SubtextStates.None;
        #endregion
        #endregion

        #region Public

        #region Nested types

        /// <summary>
        /// Translation keys for the headline; None is null, meaning no key.
        /// </summary>
        public class HeadlineStates
        {
            public static readonly string None = null;
            public static readonly string Connected = "MainPage_Headline_Connected";
            public static readonly string Disconnected = "MainPage_Headline_Disconnected";
            public static readonly string Connecting = "MainPage_Headline_Connecting";
            public static readonly string NoConnectivity = "MainPage_Headline_NoConnectivity";
        }
        
        public class SubtextStates
        {
            public static readonly string None = null;
            public static readonly string Connected = "MainPage_Subtext_Connected";
            public static readonly string Disconnected = "MainPage_Subtext_Disconnected";
            public static readonly string Connecting = "MainPage_Subtext_Connecting";
            public static readonly string NoConnectivity = "MainPage_Subtext_NoConnectivity";
        }
        #endregion
        #endregion
    }
}
