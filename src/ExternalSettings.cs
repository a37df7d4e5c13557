using NorvoNia.Repository;

namespace NorvoNia
{
    /// <summary>
    /// Campaign, partner and locale values left by the installer, loaded once from the registry.
    /// </summary>
    public class ExternalSettings
    {
        private static readonly ExternalSettings instance = new ExternalSettingsRepository(new RegistryValueProvider()).Load();

        public static ExternalSettings Instance { get { return instance; } }

        public string CampaignName { get; set; }

        public string PartnerId { get; set; }

        public string Locale { get; set; }
    }
}
