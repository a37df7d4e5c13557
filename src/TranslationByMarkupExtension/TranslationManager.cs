using System;
using System.Globalization;
using NorvoNia;

namespace TranslationByMarkupExtension
{
    /// <summary>
    /// Holds the current user interface language and translates keys through the providers.
    /// </summary>
    public class TranslationManager
    {
        private static readonly TranslationManager instance = new TranslationManager();
        private CultureInfo currentLanguage = CultureInfo.CurrentUICulture;

        public static TranslationManager Instance { get { return instance; } }

        public event EventHandler LanguageChanged;

        public ITranslationProvider TranslationProvider { get; set; }

        public ITranslationProvider OnboardingTranslationProvider { get; set; }

        public CultureInfo CurrentLanguage
        {
            get { return currentLanguage; }
            set
            {
                if (value.Equals(currentLanguage))
                    return;
                currentLanguage = value;
                if (LanguageChanged != null)
                    LanguageChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Looks the key up in the main provider, then in the onboarding one; a key found in
        /// neither is given back.
        /// </summary>
        public object Translate(string key)
        {
            object text = TranslationProvider == null ? null : TranslationProvider.Translate(key);
            if (text == null && OnboardingTranslationProvider != null)
                text = OnboardingTranslationProvider.Translate(key);
            return text ?? key;
        }

        public void PersistCurrentLanguage()
        {
            LocalStorage.Instance["NorvoNia_UICulture"] = CurrentLanguage.Name;
            LocalStorage.Instance.Save();
        }
    }
}
