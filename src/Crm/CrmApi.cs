/*
 * Builds a query of user, device, client and connection details and sends it as a GET to the "crm"
 * endpoint, reporting the result through a callback as a status string plus the parsed dictionary.
 * The server URL is chosen once, when the shared Instance is created, from the CRM_API_SERVER app
 * setting or the built-in default. GetCrm reads the stored user, install id and device entries
 * from LocalStorage, and the connection state and target location from the controller. Those must
 * be populated before the call for the optional fields to be sent.
 */
using RestSharp;
using System;
using System.Collections.Generic;
using System.Configuration;
using TranslationByMarkupExtension;
using NorvoNia.Vpn;

namespace NorvoNia.Crm
{
    public class CrmApi : ApiBase
    {

        #region Private Methods

        private const string ApiUrl = "https://crm.norvonia.example";
        /// <summary>
        /// An empty or missing CRM_API_SERVER setting falls back to ApiUrl; because only the
        /// constructor calls this, a change to the setting after startup is not picked up.
        /// </summary>
        private static string GetUrl()
        {
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["CRM_API_SERVER"]))
            {
                return ConfigurationManager.AppSettings["CRM_API_SERVER"];
            }
            return ApiUrl;
        }

        #endregion
        /// <summary>
        /// The constructor is private, so every request goes through the single Instance and shares
        /// its base URL.
        /// </summary>
        private CrmApi() : base(GetUrl())
        {
        }

        public static CrmApi Instance = new CrmApi();

        /// <summary>
        /// Returns without ever invoking callback when no user dictionary is stored, so callers
        /// cannot rely on the callback firing.
        /// </summary>
        public void GetCrm(string reason, Action<string, Dictionary<string, object>> callback)
        {
            Dictionary<string, object> user = LocalStorage.Instance["user"] as Dictionary<string, object>;
            if (user == null)
            {
                return;
            }

            string lang = TranslationManager.Instance.CurrentLanguage.TwoLetterISOLanguageName;

            // A null controller counts as not connected, so zm_connected is then sent as "false".
            bool isConnected = NorvoNiaController.Instance != null && NorvoNiaController.Instance.CurrentStatus == ConnectionStatus.Connected;
            // The architecture token is "x64;" on a 64-bit OS and is left out entirely otherwise.
            string userAgent = string.Format("NorvoNia-WindowsClient/{0} {1};{2}.NET CLR {3};NorvoNia GmbH; http://www.norvonia.example/)", Util.GetApplicationVersionString(), Environment.OSVersion.ToString(), Environment.Is64BitOperatingSystem ? "x64;" : string.Empty, Environment.Version);
            // Boolean values are lowercased, e.g. True becomes "true", and install_source falls
            // back to "unknown" when partner_id is absent or null.
            Dictionary<string, string> crmParams = new Dictionary<string, string>
            {
                {"real_location", user["country_code"].ToString()},
                {"platform_name", "desktop"},
                {"client_name","windows"},
                {"user_agent_string",userAgent},
                {"client_env",ApiWindowsVersion},
                {"isPremium", user["is_premium"].ToString().ToLower()},
                {"isVerified", user["is_verified"].ToString().ToLower()},
                {"isAnonymous", user["is_anonymous"].ToString().ToLower()},
                {"zm_connected", isConnected.ToString().ToLower()},
                {"install_source", user.ContainsKey("partner_id") && user["partner_id"] != null ? user["partner_id"].ToString() : "unknown"},
                {"os_name", "windows"},
                {"os_ver", Environment.OSVersion.ToString()},
                {"client_ver", Util.GetApplicationVersionString()},
                {"app_ver",Util.GetApplicationVersionString()},
                {"locations_scope", "full"},
                {"show_premium", "true"},
                {"locale", lang},
                {"platform", "windows"},
                {"version", Util.GetApplicationVersionString()},
                {"account_type", user["account_type"].ToString().ToLower()},
                {"norvonia_user_id", user["id"].ToString()},
                {"reason",reason}
            };

            // The optional keys below are added only when their source exists, so the server sees
            // them missing rather than empty.
            if (LocalStorage.Instance["install_id"] != null)
            {
                crmParams.Add("install_id", LocalStorage.Instance["install_id"].ToString());
            }

            if (NorvoNiaController.Instance != null && NorvoNiaController.Instance.LocationToConnect != null)
            {
                crmParams.Add("selected_location", NorvoNiaController.Instance.LocationToConnect.CountryCode);
            }

            // A sku is sent only when the user has a subscription dictionary.
            Dictionary<string, object> subscription = user.ContainsKey("subscription") ? user["subscription"] as Dictionary<string, object> : null;
            if (subscription != null)
            {
                crmParams.Add("sku", subscription["sku"].ToString());
            }
            
            Dictionary<string, object> device = (Dictionary<string, object>)LocalStorage.Instance["device"];
            if (device != null && device.ContainsKey("uuid") && device["uuid"] != null)
            {
                crmParams.Add("uuid", device["uuid"].ToString());
            }

            // A completed request with HTTP 200 yields "completed" and the data. Any other status
            // code yields "error_unknown", and a request that did not complete yields
            // "error_network"; both error cases pass null data.
            Instance.InvokeAsync<Dictionary<string, object>>("crm", Method.GET, null, crmParams, response =>
            {
                if (response.ResponseStatus == ResponseStatus.Completed)
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        callback("completed", response.Data);
                    }
                    else
                    {
                        callback("error_unknown", null);
                    }
                }
                else
                {
                    callback("error_network", null);
                }
            });
        }
    }
}
