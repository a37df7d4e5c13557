using System.Reflection;
using System.Resources;

namespace TranslationByMarkupExtension
{
    /// <summary>
    /// Translates keys from an embedded .resx in the current language.
    /// </summary>
    public class ResxTranslationProvider : ITranslationProvider
    {
        private readonly ResourceManager resourceManager;

        public ResxTranslationProvider(string baseName, Assembly assembly)
        {
            resourceManager = new ResourceManager(baseName, assembly);
        }

        public object Translate(string key)
        {
            return resourceManager.GetString(key, TranslationManager.Instance.CurrentLanguage);
        }
    }
}
