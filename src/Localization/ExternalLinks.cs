/*
 * Holds the web addresses of the account, purchase, legal and support pages that the program
 * opens, as static strings.
 */
namespace NorvoNia.Localization
{
    /// <summary>
    /// Web pages the program opens in the browser.
    /// </summary>
    public static class ExternalLinks
    {
        /// <summary>
        /// These are mutable static fields, not constants, so any code can replace an address at
        /// run time. The account pages use routes after '#', which the browser does not send to the
        /// server and handles inside the page.
        /// </summary>
        public static string AccountSignUp = "https://secure.vpnclient.example/#/signup";
        public static string ExtendPremiumLink = "https://secure.vpnclient.example/#/upgrade";
        public static string ChangePasswordLink = "https://secure.vpnclient.example/#/change-password";
        public static string AccountDetailsLink = "https://secure.vpnclient.example/#/account";
        /// <summary>
        /// {0} is the product id, {1} the user's e-mail address.
        /// </summary>
        public static string PurchaseProductLink = "https://secure.vpnclient.example/#/purchase?product_id={0}&email={1}";
        /// <summary>
        /// The legal and support pages are on a different host from the account pages.
        /// </summary>
        public static string TermsOfServiceLink = "https://www.norvonia.example/terms";
        public static string PrivacyPolicyLink = "https://www.norvonia.example/privacy";
        public static string ImprintLink = "https://www.norvonia.example/imprint";
        public static string NorvoniaSupportLink = "https://support.norvonia.example/";
    }
}
