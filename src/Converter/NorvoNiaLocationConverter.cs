/*
 * Builds a NorvoNiaLocation from one location entry that has already been parsed into a
 * string-keyed dictionary. Each property is read under a fixed key, so a key that changes on the
 * server side must be changed here too. The converter keeps no state, so one instance can be
 * reused for any number of entries.
 */
using System.Collections.Generic;
using NorvoNia.Model;
using NorvoNia.Logging;

namespace NorvoNia.Converter
{
    /// <summary>
    /// Maps the server's snake_case keys onto NorvoNiaLocation. Boolean and string fields go
    /// through different Util extractors.
    /// </summary>
    public class NorvoNiaLocationConverter
    {
        /// <summary>
        /// Reads all thirteen properties from the single dictionary passed in. What a missing key
        /// or a mistyped value produces is up to the Util extractor used for that field.
        /// </summary>
        public NorvoNiaLocation convert(Dictionary<string, object> location)
        {
            return new NorvoNiaLocation
            {
                Location = Util.ExtractAsString(location, "location"),
                CountryCode = Util.ExtractAsString(location, "country_code"),
                CountryName = Util.ExtractAsString(location, "country_name"),
                Preferred = Util.ExtractAsBool(location, "preferred"),
                Available = Util.ExtractAsBool(location, "available"),
                VpnAvailable = Util.ExtractAsBool(location, "vpn_available"),
                MobileVpnAvailable = Util.ExtractAsBool(location, "mobile_vpn_available"),
                DesktopVpnAvailable = Util.ExtractAsBool(location, "desktop_vpn_available"),
                ProxyAvailable = Util.ExtractAsBool(location, "proxy_available"),
                VpnProfileTimestamp = Util.ExtractAsString(location, "vpn_profile_timestamp"),
                IpsecProfileTimestamp = Util.ExtractAsString(location, "ipsec_profile_timestamp"),
                IpsecHostname = Util.ExtractAsString(location, "ipsec_hostname"),
                PremiumOnly = Util.ExtractAsBool(location, "premium_only"),
            };
        }
    }
}
