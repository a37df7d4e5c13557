/*
 * Holds the sign-up form state as one shared instance, with a private constructor and a static
 * Instance, and exposes it to the UI through property-change notifications. Validate checks the
 * email, then the password length, then that both passwords match, and stops at the first failure.
 * Each check, on failure, stores a translation key in ValidationError and sets
 * HasValidationErrors. Assigning a changed email or password value marks IsDirty. User and Device
 * are plain holders that the onboarding window passes on after sign-up.
 */
namespace NorvoNia.Onboarding.Models
{
    using System.Collections.Generic;
    using System.Net.Mail;
    using NorvoNia.ViewModel;

    public class SignUpModel : NorvoNiaBaseViewModel
    {
        public static SignUpModel Instance = new SignUpModel();

        /// <summary>
        /// Each value is a translation key rather than display text. None is null and means that no
        /// error is set.
        /// </summary>
        public class ValidationErrorStates
        {
            public static readonly string None = null;
            public static readonly string ValidationErrorEmail = "onboarding.signup.error.invalidEmail";
            public static readonly string ValidationErrorPassword = "onboarding.signup.error.invalidPassword";
            public static readonly string ValidationErrorPasswordDiffer = "onboarding.signup.error.passwordsDiffer";
            public static readonly string EmailTaken = "onboarding.signup.error.emailTaken";
            public static readonly string NetworkError = "onboarding.signup.error.networkProblem";
           
        }

        private string _email;
        public string Email
        {
            get { return _email; }
            // OnPropertyChanged is raised even when the value is unchanged; only IsDirty depends
            // on an actual change.
            set { if (_email != value) { _email = value; IsDirty = true; } OnPropertyChanged("Email"); }
        }

        private string _password;

        public string Password
        {
            get { return _password; }
            set { if (_password != value) { _password = value; IsDirty = true; } OnPropertyChanged("Password"); }
        }

        private string _confirmPassword;

        public string ConfirmPassword
        {
            get { return _confirmPassword; }
            set { if (_confirmPassword != value) { _confirmPassword = value; IsDirty = true; } OnPropertyChanged("ConfirmPassword"); }
        }

        private double _daysOfTrial = 7;
        public double DaysOfTrial
        {
            get { return _daysOfTrial; }
            set { _daysOfTrial = value; OnPropertyChanged("DaysOfTrial"); }
        }

        private string _validationError = ValidationErrorStates.None;
        
        [Translation]
        public string ValidationError {
            get { return _validationError; }
            set { _validationError = value; OnPropertyChanged("ValidationError"); }
        }

        private bool _hasValidationErrors = false;
        public bool HasValidationErrors
        {
            get { return _hasValidationErrors; }
            set { _hasValidationErrors = value; OnPropertyChanged("HasValidationErrors");}
        }
        

        /// <summary>
        /// User and Device have no defaults and stay null until assigned.
        /// </summary>
        public Dictionary<string, object> User { get; set; }

        public Dictionary<string, object> Device { get; set; }

        public bool IsDirty { get; set; }
        
        private SignUpModel() { }

        /// <summary>
        /// Resets the three text fields and hides the error, but leaves ValidationError,
        /// DaysOfTrial, User, Device and IsDirty as they are. Nulling fields that held values sets
        /// IsDirty to true.
        /// </summary>
        public void Clear()
        {
            Email = null;
            Password = null;
            ConfirmPassword = null;
            HasValidationErrors = false;
        }

        public bool Validate()
        {
            // Both are cleared first, so a fully passing run leaves no earlier error in place.
            HasValidationErrors = false;
            ValidationError = ValidationErrorStates.None;
            
            if (!ValidateEmail())
                return false;

            if (!ValidatePassword())
                return false;

            if (!ValidatePasswordMatch())
                return false;
            
            return true;
        }

        public bool ValidateEmail()
        {

            // A null email is rejected here, before LoginPage.IsValidEmail is called.
            var emailValid = this.Email != null && LoginPage.IsValidEmail(this.Email);
            
            // Each check resets HasValidationErrors itself, so a check called alone and passing
            // hides an earlier error, while ValidationError keeps its old key.
            HasValidationErrors = false;
            
            if (!emailValid) {
                ValidationError = ValidationErrorStates.ValidationErrorEmail;
                HasValidationErrors = true;
            }

            return emailValid;
        }

        public bool ValidatePassword()
        {
            var passwordValid = true;
            // At least 6 Characters
            if(!string.IsNullOrEmpty(this.Password))
            {
                // The only rule is a minimum of 6 characters. For example, "abc12" (5 characters)
                // fails and "abc123" passes. Null or empty also fails, and there is no upper limit
                // or character rule.
                if (this.Password.Length < 6)
                    passwordValid = false;
            }
            else
            {
                passwordValid = false;
            }

            HasValidationErrors = false;
        
            if (!passwordValid)
            {
                ValidationError = ValidationErrorStates.ValidationErrorPassword;
                HasValidationErrors = true;
            }

            return passwordValid;

        }

        public bool ValidatePasswordMatch()
        {
            // Requires a non-null Password, which Validate ensures by running ValidatePassword
            // first. The comparison is ordinal and case-sensitive, and a null ConfirmPassword
            // gives false.
            var doPasswordsMatch = this.Password.Equals(this.ConfirmPassword);

            HasValidationErrors = false;

            if (!doPasswordsMatch){
                ValidationError = ValidationErrorStates.ValidationErrorPasswordDiffer;
                HasValidationErrors = true;
            }

            return doPasswordsMatch;
        }
    }
}
