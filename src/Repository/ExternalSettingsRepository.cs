/*
 * Loads and saves the three external settings, campaign name, locale and partner id, through any
 * IValueProvider under fixed key names. Because the provider is passed in, the same settings can
 * live in the registry or in the AppData XML file.
 */
using NorvoNia.Logging;
namespace NorvoNia.Repository
{
    public class ExternalSettingsRepository
    {
        public IValueProvider ValueProvider { get; private set; }
        public const string CAMPAIGN_NAME_KEY = "Campaign";
        public const string PARTNER_ID_KEY = "PartnerId";
        public const string LOCALE_KEY = "Locale";

        public ExternalSettingsRepository(IValueProvider valueProvider)
        {
            ValueProvider = valueProvider;
        }

        public void Save(ExternalSettings externalSettings)
        {
            // Each value is written separately, so an exception partway through leaves the earlier
            // keys already stored.
            ValueProvider.Save(CAMPAIGN_NAME_KEY, externalSettings.CampaignName);
            ValueProvider.Save(LOCALE_KEY, externalSettings.Locale);
            ValueProvider.Save(PARTNER_ID_KEY, externalSettings.PartnerId);
        }

        public ExternalSettings Load()
        {
            // A key the provider has never saved comes back as null in the matching property.
            return new ExternalSettings
            {
                CampaignName = ValueProvider.Load(CAMPAIGN_NAME_KEY),
                Locale = ValueProvider.Load(LOCALE_KEY),
                PartnerId = ValueProvider.Load(PARTNER_ID_KEY)
            };
        }

    }
}
