using System.Globalization;
using TranslationByMarkupExtension;

namespace NorvoNia.Localization
{
    /// <summary>
    /// A user interface language the resources hold.
    /// </summary>
    public class Language
    {
        public static Language[] Languages = new Language[] { new Language("en-US") };

        public Language(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The culture name, such as en-US.
        /// </summary>
        public string Name { get; private set; }

        public void SetAsCurrent()
        {
            TranslationManager.Instance.CurrentLanguage = new CultureInfo(Name);
        }

        public override string ToString()
        {
            return new CultureInfo(Name).NativeName;
        }
    }
}
