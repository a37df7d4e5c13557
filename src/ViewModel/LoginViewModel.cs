/*
 * Holds the login page's display state as translation keys rather than text. Each [Translation]
 * property stores a key taken from the nested classes of static fields, and the view resolves it.
 * Every setter raises PropertyChanged, so the base class can re-raise these properties on a
 * language change and the bound text updates. ResetErrorMessage clears the error key and both
 * invalid-input flags together.
 */
using TranslationByMarkupExtension;

namespace NorvoNia.ViewModel
{
    public class LoginViewModel : NorvoNiaBaseViewModel
    {


        #region LoginButtonState

        /// <summary>
        /// The attribute marks this property for the base class's language-change refresh; without
        /// it the shown text would keep the old language after a switch.
        /// </summary>
        [Translation]
        public string LoginButtonState
        {
            get { return _LoginButtonState; }
            set
            {
                _LoginButtonState = value;
                OnPropertyChanged("LoginButtonState");
            }
        }
        /// <summary>
        /// Starts in the plain login state; assign only values from LoginButtonStates so the
        /// property always holds a known key.
        /// </summary>
        private string _LoginButtonState = LoginButtonStates.Login;

        /// <summary>
        /// Each field holds a translation key, and the class acts as the set of allowed values for
        /// LoginButtonState while the property stays a plain string.
        /// </summary>
        public class LoginButtonStates
        {
            public static readonly string Login = "LoginPage_LoginText";
            public static readonly string ResetPassword = "LoginPage_ResetPassword";
            public static readonly string ResendVerificationLink = "LoginPage_ResendVerificationLink";
            public static readonly string UpgradeNow = "LoginPage_UpgradeNow";
            public static readonly string VerifyNow = "LoginPage_VerifyNow";

        }

        #endregion

        #region EmailTextboxState

        [Translation]
        public string EmailTextboxState
        {
            get { return _emailTextboxState; }
            set
            {
                _emailTextboxState = value;
                OnPropertyChanged("EmailTextboxState");
            }
        }

        /// <summary>
        /// Starts as the username label; the email variant is the other allowed value.
        /// </summary>
        private string _emailTextboxState = EmailTextBoxStates.Username;

        public class EmailTextBoxStates
        {
            public static readonly string Username = "LoginPage_Username";
            public static readonly string Email = "LoginPage_Email";
        }

        #endregion

        #region TitleState
        [Translation]
        public string TitleState
        {
            get { return _titleState; }
            set
            {
                _titleState = value;
                OnPropertyChanged("TitleState");
            }
        }
        private string _titleState = TitleStates.Login;
        public class TitleStates
        {
            public static readonly string Login = "LoginPage_Title_Login";
            /// <summary>
            /// Same key as EmailTextBoxStates.Email, so the title and the email box label resolve
            /// to the same text.
            /// </summary>
            public static readonly string Email = "LoginPage_Email";
        }
        #endregion

        #region ErrorMessageState
        [Translation]
        public string ErrorMessageState
        {
            get { return _errorMessageState; }
            set
            {
                _errorMessageState = value;
                OnPropertyChanged("ErrorMessageState");
            }
        }
        private string _errorMessageState = ErrorMessageStates.None;
        public class ErrorMessageStates
        {
            /// <summary>
            /// None is null, meaning no key is set; it is the initial value and the one
            /// ResetErrorMessage restores.
            /// </summary>
            public static readonly string None = null;
            public static readonly string EnterEmail = "LoginPage_Messages_EnterEmail";
            public static readonly string UpgradePremium = "LoginPage_Messages_UpgradePremium";
            public static readonly string ResetLink = "LoginPage_Messages_ResetLinkSent";
        }
        #endregion

        #region LoginTitle
        [Translation]
        public string LoginTitle
        {
            get { return _LoginTitle; }
            set
            {
                _LoginTitle = value;
                OnPropertyChanged("LoginTitle");
            }
        }
        /// <summary>
        /// LoginTitle and LoginButtonState both have login and reset-password keys, and each must
        /// be set on its own to change view.
        /// </summary>
        private string _LoginTitle = LoginTitleStates.Login;
        
        public class LoginTitleStates
        {
            public static readonly string Login = "Login_Title1";
            public static readonly string ResetPassword = "Login_Title2";
        }
        #endregion

        #region ConfirmEmailLabelState
        [Translation]
        public string ConfirmEmailLabelState
        {
            get { return _confirmEmailLabelState; }
            set
            {
                _confirmEmailLabelState = value;
                OnPropertyChanged("ConfirmEmailLabelState");
            }
        }

        private string _confirmEmailLabelState = ConfirmEmailLabelStates.None;
        public class ConfirmEmailLabelStates
        {
            /// <summary>
            /// Null like ErrorMessageStates.None and the initial value, so no label key is set
            /// until a caller picks one.
            /// </summary>
            public static readonly string None = null;
            public static readonly string ConfirmEmailForPremium = "LoginPage_Messages_ConfirmEmailForPremium";
            public static readonly string VerificationEmailSent = "LoginPage_Messages_VerificationEmailSent";
            public static readonly string NeedPremium = "LoginPage_NeedUpgradeMsg";
        }
        #endregion

        #region Textbox state
        /// <summary>
        /// Set true to flag the username field as invalid; ResetErrorMessage clears it. Each set
        /// raises PropertyChanged even if the value is the same.
        /// </summary>
        public bool UsernameTextboxInvalid
        {
            get { return _UsernameTextboxInvalid; }
            set { _UsernameTextboxInvalid = value; OnPropertyChanged("UsernameTextboxInvalid"); }
        }
        private bool _UsernameTextboxInvalid = false;

        /// <summary>
        /// Same pattern as UsernameTextboxInvalid, for the password field.
        /// </summary>
        public bool PasswordTextboxInvalid
        {
            get { return _PasswordTextboxInvalid; }
            set { _PasswordTextboxInvalid = value; OnPropertyChanged("PasswordTextboxInvalid"); }
        }
        private bool _PasswordTextboxInvalid = false;

        #endregion


        /// <summary>
        /// Deactivates any state that might be active
        /// </summary>
        public void ResetErrorMessage()
        {
            // The error key and both field flags are cleared together so no highlighted field
            // stays beside a cleared message; the other state properties keep their values.
            this.ErrorMessageState = ErrorMessageStates.None;
            this.UsernameTextboxInvalid = false;
            this.PasswordTextboxInvalid = false;
        }
    }
}
