/*
 * Contract that maps a translation key to a translated object.
 */
namespace TranslationByMarkupExtension
{
    public interface ITranslationProvider
    {
        object Translate(string key);
    }
}
