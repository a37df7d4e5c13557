/*
 * Sets up both resx providers and English in the constructor, which xUnit runs before every test,
 * then checks lookups in both resource sets, the fallback for an unknown key, storing the chosen
 * language and the country name of a location.
 */
using System.Globalization;
using NorvoNia.Localization;
using NorvoNia.Model;
using TranslationByMarkupExtension;
using Xunit;

namespace NorvoNia.Tests
{
    public class TranslationTests
    {
        /// <summary>
        /// The providers as App.Application_Startup sets them up, in English.
        /// </summary>
        public TranslationTests()
        {
            var assembly = typeof(Api).Assembly;
            TranslationManager.Instance.TranslationProvider = new ResxTranslationProvider("NorvoNia.Properties.Resources", assembly);
            TranslationManager.Instance.OnboardingTranslationProvider = new ResxTranslationProvider("NorvoNia.Onboarding.Resources.Resources", assembly);
            TranslationManager.Instance.CurrentLanguage = new CultureInfo("en-US");
        }

        [Fact]
        public void MainAndOnboardingKeysAreTranslated()
        {
            // The first key comes from the main resources and the second from the onboarding ones,
            // so both providers are exercised.
            Assert.Equal("Sign out", TranslationManager.Instance.Translate("UserPage_Labels_SignOut"));
            Assert.Equal("Please check your email address", TranslationManager.Instance.Translate("onboarding.signup.error.invalidEmail"));
        }

        [Fact]
        public void UnknownKeyIsGivenBack()
        {
            // A key found in neither resource set is handed back unchanged.
            Assert.Equal("No_Such_Key", TranslationManager.Instance.Translate("No_Such_Key"));
        }

        [Fact]
        public void ChosenLanguageIsStored()
        {
            // Starts from the invariant culture with no stored value, so both assertions can only
            // pass because of the two calls below.
            TranslationManager.Instance.CurrentLanguage = CultureInfo.InvariantCulture;
            LocalStorage.Instance.Remove("NorvoNia_UICulture");

            // The first entry of Language.Languages is expected to be en-US.
            Language.Languages[0].SetAsCurrent();
            TranslationManager.Instance.PersistCurrentLanguage();

            Assert.Equal("en-US", TranslationManager.Instance.CurrentLanguage.Name);
            Assert.Equal("en-US", LocalStorage.Instance["NorvoNia_UICulture"]);
        }

        [Fact]
        public void LocationShowsItsCountryName()
        {
            var location = new NorvoNiaLocation { CountryCode = "DE" };

            // Only the country code is set; the name comes from the current English translations.
            Assert.Equal("Germany", location.TranslatedLocation);
        }
    }
}
