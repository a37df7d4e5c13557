/*
 * Wraps the client's REST calls as a singleton. Each public method builds string-valued request
 * fields, passes them with a path and HTTP method to the inherited InvokeAsync, and turns the
 * response status into a result string or flag handed to a callback. Responses that carry user,
 * device or location data are written into the LocalStorage singleton and saved, and later calls
 * read the stored device's uuid and token back as device credentials. LoginUserFlags derives
 * premium state from the stored user fields, and ApiItem fills attributed properties from a
 * response dictionary by reflection.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Windows;
using NorvoNia.Converter;
using NorvoNia.Crm.Models;
using NorvoNia.Model;
using RestSharp;
using RestSharp.Serialization.Json;
using TranslationByMarkupExtension;

namespace NorvoNia
{
    public class Api : ApiBase
    {
        /// <summary>
        /// Format string used by LoginUserFlags to parse the expiry and server time fields of a
        /// user record.
        /// </summary>
        public const String SERVER_DATE_FORMAT = "yyyy-MM-dd HH:mm:ss UTC";
        public const double POLL_USER_INTERVAL = 3000;

        /// <summary>
        /// Reads the API_SERVER app setting on each access, passing the literal as the second
        /// argument to Util.AsString; the base constructor receives this value once, when the
        /// singleton is built.
        /// </summary>
        private static String API_SERVER
        {
            get
            {
                return Util.AsString(ConfigurationManager.AppSettings["API_SERVER"], "https://api.vpnclient.example/v2");
            }
        }

        /// <summary>
        /// Returns a format string with placeholders {0} to {6} for version, install id, ticks, x
        /// and y scale, campaign and locale, to be filled with String.Format.
        /// </summary>
        public static String ONBOARDING_URL
        {
            get
            {
                return Util.AsString(
                           ConfigurationManager.AppSettings["ONBOARDING_URL"],
                           "https://desktop-onboarding.vpnclient.example/onboarding.html")
                       + "?ver={0}&install_id={1}&os=windows&ticks={2}&scalex={3}&scaley={4}&campaign={5}&locale={6}";
            }
        }

        /// <summary>
        /// Format string where {0} is the route after the hash, {1} the device uuid and {2} the
        /// device token.
        /// </summary>
        private static String DASHBOARD_URL
        {
            get
            {
                return Util.AsString(
                           ConfigurationManager.AppSettings["DASHBOARD_URL"],
                           "https://secure.vpnclient.example/#/{0}") + "?uuid={1}&token={2}&utm_medium=settings&utm_source=windows&utm_campaign=Desktop&src=Windows";
            }
        }

        /// <summary>
        /// Created during type initialisation, so the constructor and its settings read run once
        /// per process; all request methods call through Instance.
        /// </summary>
        private static Api instance = new Api();
        private NorvoNiaLocationConverter norvoNiaLocationConverter = new NorvoNiaLocationConverter();		

        /// <summary>
        /// A setting of "no", in any case and with surrounding spaces, leaves the host as given by
        /// API_SERVER; any other non-null value is set as OverrideHost on the rest client.
        /// </summary>
        private Api() : base(API_SERVER)
        {
            var overrideRemoteHost = Properties.Settings.Default.OVERRIDE_API_HOST;
            if (overrideRemoteHost != null && overrideRemoteHost.ToLower().Trim() != "no")
            {
                restClient.OverrideHost = overrideRemoteHost;
            }
        }
		
        /// <summary>
        /// Maps the result to a string: 204 gives "completed", 404 gives "error_email_not_exist",
        /// any other status "error_unknown", and a request that did not complete gives
        /// "error_network".
        /// </summary>
        public void ResetPassword(String email, Action<String> callback)
        {
			Instance.InvokeAsync<Dictionary<String, Object>>("account/password_reset", Method.POST, null, new Dictionary<String, String>() {
                { "email", email }
            }, (response) =>
            {
                if (response.ResponseStatus == ResponseStatus.Completed)
                {
                    if (response.StatusCode == HttpStatusCode.NoContent)
                    {
                        callback("completed");
                        return;
                    }
                    else if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        callback("error_email_not_exist");
                        return;
                    }
                    else
                    {
                        callback("error_unknown");
                        return;
                    }
                }
                else
                {
                    callback("error_network");
                    return;
                }
            });
        }

		/// <summary>
		/// On 201 the callback gets true plus the user and device dictionaries; on 403 only
		/// errorCallback runs, with the response's "errors" array, and callback is not called; any
		/// other status or an incomplete request gives false with two nulls.
		/// </summary>
		public void SignUpUser(String campaign, String email, String password, Action<bool, Dictionary<String, Object>,Dictionary<String, Object> > callback, Action<Object[]> errorCallback)
		{
			Instance.InvokeAsync<Dictionary<String, Object>>("account", Method.POST, null, new Dictionary<String, String>() {
				{ "campaign", campaign },
                { "client_name", "Windows" },
                { "client_ver", Util.GetApplicationVersionString() },
                { "email", email },
                { "password", password },
				{ "install_id", LocalStorage.Instance["install_id"].ToString() },
                { "os_name", "Windows" },
                { "platform_name", "Windows" },
                { "client_env",  Api.ApiWindowsVersion }
            }, (response) =>
            {
                if (response.ResponseStatus == ResponseStatus.Completed)
                {
                    if (response.StatusCode == HttpStatusCode.Created)
                    {
						var user = response.Data["user"] as Dictionary<String, Object>;
						var device = response.Data["device"] as Dictionary<String, Object>;
						// Stored at once, so the verification page's poll and resend find the device.
						PersistUserAndDevice(user, device);
						callback(true, user, device);
                    }
                    else if (response.StatusCode == HttpStatusCode.Forbidden)
                    {
                        var data = response.Data;
						var errors =  data["errors"] as object[];
                        errorCallback(errors);
                    }
                    else
                    {
                        callback(false, null, null);
                    }
                }
                else
                {
                    callback(false, null, null);
                }
            });
        }

        /// <summary>
        /// Needs a device stored by sign-up or login; without one the callback gets "no_device" and
        /// no request is sent.
        /// </summary>
        public void ResendValidationEmail(Action<bool, String> callback)
        {
			var device = LocalStorage.Instance["device"] as Dictionary<String, Object>;
            if (device == null)
            {
                callback(false, "no_device");
                return;
            }
			Instance.InvokeAsync<Dictionary<String, Object>>("account/confirmations", Method.POST, null, new Dictionary<String, String>() {
                { "auth_method", "device" },
                { "auth_id", device["uuid"] as String },
                { "auth_secret", device["token"] as String },
                { "os_name", "Windows" },
                { "os_ver", Environment.OSVersion.ToString() },
                { "client_name", "Windows" },
                { "client_ver", Util.GetApplicationVersionString() },
                { "client_env", Api.ApiWindowsVersion }
            }, (response) =>
            {
                // Only a completed request with status 201 counts as sent; every other outcome is
                // reported as "error_unknown".
                if (response.ResponseStatus == ResponseStatus.Completed && response.StatusCode == HttpStatusCode.Created)
                {
                    callback(true, "email_sent");
                }
                else
                {
                    callback(false, "error_unknown");
                }
            });
        }
		
        /// <summary>
        /// Reports false with "no_device" when nothing is stored, "response_format" when the body
        /// has no "locations" key, "invalid_credential" on 403, "unknown" on other statuses and
        /// "network" when the request did not complete.
        /// </summary>
        public void RefreshLocations(Action<bool, String, NorvoNiaLocation[]> callback)
        {
			var device = LocalStorage.Instance["device"] as Dictionary<String, Object>;
            if (device == null)
            {
                callback(false, "no_device", null);
                return;
            }
			Instance.InvokeAsync<Dictionary<String, Object>>("locations", Method.GET, null, new Dictionary<String, String>() {
                { "auth_method", "device" },
                { "auth_id", device["uuid"] as String },
                { "auth_secret", device["token"] as String },
                { "locations_scope", "partial" },
                { "client_type", "desktop" },
                { "show_premium", "true" }
            }, (response) =>
            {
                if (response.ResponseStatus == ResponseStatus.Completed)
                {
                    if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created)
                    {
                        var data = response.Data;
						if (data.ContainsKey("locations")) {

							// Filters, converts and stores the list before the callback, so
							// LocalStorage already holds the new locations when the caller runs.
							var locations = FilterAndPersistLocations(data["locations"]);

							callback(true, null, locations);
						} else
						{
							callback(false, "response_format", null);
						}
                    }
                    else if (response.StatusCode == HttpStatusCode.Forbidden)
                    {
                        callback(false, "invalid_credential", null);
                    }
                    else
                    {
                        callback(false, "unknown", null);
                    }
                }
                else
                {
                    callback(false, "network", null);
                }
            });
        }

		/// <summary>
		/// Combines the two steps that follow; the stored value ends up as the filtered list plus
		/// any configured extra locations, while the returned array holds only the filtered server
		/// list.
		/// </summary>
		private NorvoNiaLocation[] FilterAndPersistLocations(object responseLocations)
		{
			// filter locations
			var locations  = CastAndFilterLocations(responseLocations);
			
			PersistLocations(locations);
			return locations;
		}
		
		private NorvoNiaLocation[] CastAndFilterLocations(object responseLocations)
		{
			// filter locations
			var locations = SanityTypeCheck(responseLocations) as object[];
			// Keeps only elements that are dictionaries; other element types are dropped without
			// error.
			var filterlocations = locations.Where((location) => {
						return location is Dictionary<String, Object>;
					}).Select((location) => {
						return location as Dictionary<String, Object>;
					}).ToArray().Where((location) => {
						// true.Equals passes only a boxed bool true, so a string "true" or a
						// missing value fails the filter; a dictionary with no such key makes the
						// indexer throw KeyNotFoundException.
						return true.Equals(location["desktop_vpn_available"]);
					}).Select((location) => {
						return norvoNiaLocationConverter.convert(location);
					}).ToArray();
			
			// This write is replaced by PersistLocations when called through
			// FilterAndPersistLocations, which stores the same list with any configured extras
			// appended.
			LocalStorage.Instance["locations"] = filterlocations;
			LocalStorage.Instance.Save();
			
			return filterlocations;
		}

		/// <summary>
		/// The reassigned locations parameter affects only the stored value; the caller keeps its
		/// own array reference.
		/// </summary>
		private void PersistLocations(NorvoNiaLocation[] locations)
		{
			// if there are some custom locations put them to list too
			if (System.Configuration.ConfigurationManager.AppSettings["ADDITIONAL_LOCATIONS"] != null) {
				var customLocations = System.Configuration.ConfigurationManager.AppSettings["ADDITIONAL_LOCATIONS"];
				// The setting's JSON text is wrapped in a RestResponse because RestSharp's
				// JsonDeserializer reads its input from the response Content.
				var restResponse = new RestResponse ();
				restResponse.Content = customLocations;
				var customLocationsList = new JsonDeserializer ().Deserialize<List<NorvoNiaLocation>> (restResponse);
				// A null or empty list leaves the server list unchanged; otherwise the extras are
				// appended after the server entries, e.g. 12 server locations and 2 extras give
				// 14.
				if (customLocationsList != null && customLocationsList.Count > 0) {
					var combinedLocations = locations.ToList ();
					combinedLocations.AddRange (customLocationsList);
					locations = combinedLocations.ToArray ();
				}
			}
			LocalStorage.Instance ["locations"] = locations;
			LocalStorage.Instance.Save ();
		}

        /// <summary>
        /// Posts the user's credentials to register this install as a device; the reply is handled
        /// with resetUserSettings true, so a successful login also restores the autoStart and
        /// everSecure settings.
        /// </summary>
        public void LogIn(String username, String password, Action<String, LoginUserFlags, NorvoNiaLocation[]> callback)
        {
			Instance.InvokeAsync<Dictionary<String, Object>>("devices", Method.POST, null, new Dictionary<String, String>() {
                { "auth_method", "user" },
                { "auth_id", username },
                { "auth_secret", password },
				{ "install_id", LocalStorage.Instance["install_id"].ToString() },
                { "os_name", "Windows" },
                { "os_ver", Environment.OSVersion.ToString() },
                { "client_name", "Windows" },
                { "client_ver", Util.GetApplicationVersionString() },
                { "client_env", Api.ApiWindowsVersion },
                { "locations_scope", "true" },
                { "client_type", "desktop" },
                { "show_premium", "true" }
            }, (response) =>
            {
                HandleDevicesResponse(callback, true, response);
            });
        }

		/// <summary>
		/// Sends the short language and country codes of the current UI language; the callback gets
		/// the product list and true only on status 200, otherwise null and false.
		/// </summary>
		public void RefreshProducts(Action<List<Dictionary<String, Object>>, bool> callback)
		{
			Instance.InvokeAsync<List<Dictionary<String, Object>>>("products", Method.GET, null, new Dictionary<String, String>()
			{
				{ "locale", Util.ToShortLanguageCode(TranslationManager.Instance.CurrentLanguage)},
				{ "country_code", Util.ToShortCountryCode(TranslationManager.Instance.CurrentLanguage)},
				{ "store", "adyen"}
			}, (response) =>
			{
				if (response.StatusCode == HttpStatusCode.OK) {
					callback(response.Data,true);
				} else {
					callback(null,false);
				}		
			});

		}
		
		 /// <summary>
		 /// The string passed to the callback is "completed" whether or not the PATCH succeeds;
		 /// only the bool, true on status 200, tells the outcome, and "no_device" is reported when
		 /// no device is stored.
		 /// </summary>
		 public void UpdateAccountWithPromoCampaignInfo(string partnerId, Action<String, bool> callback)
		{
			var device = LocalStorage.Instance["device"] as Dictionary<String, Object>;
            if (device == null)
            {
				callback("no_device", false);
                return;
            }
			Instance.InvokeAsync<Dictionary<String, Object>>("account", Method.PATCH, null, new Dictionary<String, String>() {
                { "auth_method", "device" },
                { "auth_id", device["uuid"] as String },
                { "auth_secret", device["token"] as String },
				{ "partner_id", partnerId }				
            }, (response) =>
            {
				if (response.StatusCode == HttpStatusCode.OK) {
					callback("completed", true);

				} else {
					callback("completed", false);
				}
            });
			
		}

        /// <summary>
        /// Fetches the user record for this install's device and refreshes the stored user, device
        /// and locations; unlike LogIn it passes false, so user settings stay as they are.
        /// </summary>
        public void UpdateCurrentUserFlags(Action<String, LoginUserFlags, NorvoNiaLocation[]> callback)
        {
			var device = LocalStorage.Instance["device"] as Dictionary<String, Object>;
            if (device == null)
            {
                callback("error_invalid_credential", null, null);
                return;
            }
			// Here the credential fields go in the third argument and the fourth is null, the
			// opposite of the login and location calls.
			Instance.InvokeAsync<Dictionary<String, Object>>("devices/" + LocalStorage.Instance["install_id"], Method.GET, new Dictionary<String, String>() {
                { "auth_method", "device" },
                { "auth_id", device["uuid"] as String },
                { "auth_secret", device["token"] as String },
                { "locations_scope", "true" },
                { "client_type", "desktop" },
                { "show_premium", "true" }
            }, null, (response) =>
            {
                HandleDevicesResponse(callback, false, response);
            });
        }

        /// <summary>
        /// Returns the raw response body rather than the parsed dictionary; any status other than
        /// 200 gives null and false.
        /// </summary>
        public void GetMyExternalIp(Action<String, bool> callback)
        {
			Instance.InvokeAsync<Dictionary<String, Object>>("ips/mine", Method.GET, null, new Dictionary<String, String>() {
            }, (response) =>
            {
                if (response.StatusCode == HttpStatusCode.OK) {
					callback(response.Content, true);
				} else {
					callback(null, false);
				}
            });
        }

        /// <summary>
        /// Shared by LogIn and UpdateCurrentUserFlags: on 200 or 201 it stores user and device
        /// first, then optionally resets settings, then stores locations if present, and reports
        /// "completed" with the derived flags.
        /// </summary>
        private void HandleDevicesResponse(Action<String, LoginUserFlags, NorvoNiaLocation[]> callback, bool resetUserSettings, IRestResponse<Dictionary<String, Object>> response)
        {
            if (response.ResponseStatus == ResponseStatus.Completed)
            {
                if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created)
                {
                    var data = response.Data as Dictionary<String, Object>;
                    if (data.ContainsKey("user") && data.ContainsKey("device"))
                    {
                        // The explicit casts throw InvalidCastException when the checked value is
                        // not a dictionary, so a malformed user or device ends in an exception
                        // rather than a callback.
                        var user = (Dictionary<String, Object>) SanityTypeCheck(data["user"]);
                        var device = (Dictionary<String, Object>) SanityTypeCheck(data["device"]);
						var loginUserFlags = PersistUserAndDevice(user, device);

                        if (resetUserSettings)
                        {
                            ResetUserSettings();
                        }

						// A reply without "locations" still succeeds; the callback then gets null
						// in place of the list and the stored locations stay as they were.
						if (data.ContainsKey("locations"))
						{
							var locations = FilterAndPersistLocations(data["locations"]);

							callback("completed", loginUserFlags, locations);
						} else {
							callback("completed", loginUserFlags, null);
						}
                    }
                    else
                    {
                        callback("error_unknown", null, null);
                    }
                }
                else if (response.StatusCode == HttpStatusCode.Forbidden)
                {
                    callback("error_invalid_credential", null, null);
                }
                else
                {
                    callback("error_unknown", null, null);
                }
            }
            else
            {
                callback("error_network", null, null);
            }
        }
		
		/// <summary>
		/// Snapshot of a user record's premium state; the derived properties compare the expiry
		/// fields against the server's own time rather than the local clock.
		/// </summary>
		public class LoginUserFlags
		{
			public LoginUserFlags() {}
			/// <summary>
			/// Each of the eight keys must be present, because the dictionary indexer throws
			/// KeyNotFoundException on a missing key; a null user leaves every flag false and every
			/// date null.
			/// </summary>
			public LoginUserFlags(Dictionary<String, Object> user) {
				if (user != null) {
					this.Connected = Util.AsBool(user["connected"], false);
					this.HasRecurringSubscription = Util.AsBool(user["has_recurring_subscription"], false);
					this.IsAnonymous = Util.AsBool(user["is_anonymous"], false);
					this.IsPremium = Util.AsBool(user["is_premium"], false);
					this.IsVerified = Util.AsBool(user["is_verified"], false);
					this.PaidPremiumExpiresAt = Util.AsDateTime(user["paid_premium_expires_at"], SERVER_DATE_FORMAT);
					this.PremiumExpiresAt = Util.AsDateTime(user["premium_expires_at"], SERVER_DATE_FORMAT);
					this.ServerTime = Util.AsDateTime(user["server_time"], SERVER_DATE_FORMAT);
				}
			}

            public bool HasRecurringSubscription { get; set; }
            public bool Connected { get; set; }
            public bool IsAnonymous { get; set; }
            public bool IsPremium { get; set; }
            public bool IsVerified { get; set; }

            /// <summary>
            /// Only this setter is internal, so outside the assembly this expiry can be set only
            /// through the constructor.
            /// </summary>
            public DateTime? PremiumExpiresAt { get; internal set; }
            public DateTime? PaidPremiumExpiresAt { get; set; }
            public DateTime? ServerTime { get; set; }

			/// <summary>
			/// True when premium and the paid expiry is at or after server time, e.g. a paid expiry
			/// one day after server time gives true; a missing date gives false.
			/// </summary>
			public bool IsPaidPremiumUser {
				get {
					if (this.IsPremium) {
						if (this.ServerTime != null && this.PaidPremiumExpiresAt != null) {
							return this.PaidPremiumExpiresAt >= this.ServerTime;
						}
					}
					return false;
				}
			}
								
			/// <summary>
			/// True when premium with a known server time and either no paid expiry or one already
			/// past; a premium user with no server time is neither trial nor paid.
			/// </summary>
			public bool IsTrialPremiumUser {
				get {
					if (this.IsPremium) {
						if (this.ServerTime != null) {
							if (this.PaidPremiumExpiresAt != null) {
								return this.PaidPremiumExpiresAt < this.ServerTime;
							} else {
								return true;
							}
						}
					}
					return false;
				}
			}
			
			/// <summary>
			/// So a premium user whose ServerTime is null counts as expired, as do all non-premium
			/// users.
			/// </summary>
			public bool IsExpired {
				get {
					return ! this.IsPaidPremiumUser && ! this.IsTrialPremiumUser;
				}
			}
							
			/// <summary>
			/// Fractional days from server time to premium expiry, e.g. an expiry 36 hours ahead
			/// gives 1.5 and a past expiry gives a negative value; a missing date gives 0.
			/// </summary>
			public double DaysOfPremium {
				get {
					if (this.ServerTime != null) {
						if (this.PremiumExpiresAt != null) {
							return this.PremiumExpiresAt.Value.Subtract (this.ServerTime.Value).TotalDays;
						}
					}
					return 0;
				}
			}
			
			override public String ToString() {
				return new StringBuilder()
					.AppendLine("{")
					.Append("HasRecurringSubscription").Append(":").Append(this.HasRecurringSubscription).AppendLine(",")
					.Append("Connected").Append(":").Append(this.Connected).AppendLine(",")
					.Append("IsAnonymous").Append(":").Append(this.IsAnonymous).AppendLine(",")
					.Append("IsPremium").Append(":").Append(this.IsPremium).AppendLine(",")
					.Append("PaidPremiumExpiresAt").Append(":").Append(this.PaidPremiumExpiresAt).AppendLine(",")
					.Append("ServerTime").Append(":").Append(this.ServerTime).AppendLine(",")
					.Append("IsTrialPremiumUser").Append(":").Append(this.IsTrialPremiumUser).AppendLine(",")
					.Append("IsPaidPremiumUser").Append(":").Append(this.IsPaidPremiumUser).AppendLine()
					.AppendLine("}")
					.ToString();
			}
			
		}
		
		/// <summary>
		/// Turns auto start on both in storage and through Util.ToggleAutoStart, sets everSecure,
		/// then saves once for both stored values.
		/// </summary>
		public static void ResetUserSettings()
		{
            LocalStorage.Instance["autoStart"] = true;
			Util.ToggleAutoStart(true);
            LocalStorage.Instance["everSecure"] = true;
            LocalStorage.Instance.Save();
		}
		
		/// <summary>
		/// Derives the flags from the user record, then stores user, device, remaining premium days
		/// and trial state and saves; the flags are returned so callers need not parse the user
		/// again.
		/// </summary>
		public static LoginUserFlags PersistUserAndDevice(Dictionary<String, Object> user, Dictionary<String, Object> device)  {
			var loginUserFlags = new LoginUserFlags(user);
            if (loginUserFlags.IsPremium)
            {
                // Premium and non-premium users store the same four values, and both save them.
                LocalStorage.Instance["user"] = user;
                LocalStorage.Instance["device"] = device;
				LocalStorage.Instance["daysOfPremiumLeft"] = loginUserFlags.DaysOfPremium;
				LocalStorage.Instance["isTrialPremium"] = loginUserFlags.IsTrialPremiumUser;
				LocalStorage.Instance.Save();
            
            }
            else
            {
                LocalStorage.Instance["user"] = user;
                LocalStorage.Instance["device"] = device;
				LocalStorage.Instance["daysOfPremiumLeft"] = loginUserFlags.DaysOfPremium;
				LocalStorage.Instance["isTrialPremium"] = loginUserFlags.IsTrialPremiumUser;	
				LocalStorage.Instance.Save();
            }
			return loginUserFlags;
		}

        public void GetLocations()
        {
        }
				
		/// <summary>
		/// Fire-and-forget install report; the data goes in the third argument of a GET and the
		/// response is ignored.
		/// </summary>
		public void InstallPing()
		{
			var data = new Dictionary<String, String>() {
				{ "install_id", LocalStorage.Instance["install_id"].ToString() },
                { "locale", CultureInfo.CurrentCulture.TwoLetterISOLanguageName },
				{ "platform_name", "Windows" },
				{ "user_agent_string", "Windows " + Environment.OSVersion.ToString() },
                { "client_name", "Windows" },
                { "zm_version", Util.GetApplicationVersionString() }
				};
			Instance.InvokeAsync<Object>("et/install/download", Method.GET, data, null, (response) =>
			{
				// noop
			});
		}
		
		/// <summary>
		/// Always sends platform, client and OS fields; account fields are added only when both a
		/// user and a device are stored.
		/// </summary>
		public void ActivityPing(Boolean isConnected)
		{
			var user = LocalStorage.Instance["user"] as Dictionary<String, Object>;
			var device = LocalStorage.Instance["device"] as Dictionary<String, Object>;
			
			var data = new Dictionary<String, String>() {
				{ "platform_name", "desktop" },
                { "client_name", "WindowsDesktop" },
				{ "zm_version", Util.GetApplicationVersionString() },
				{ "client_ver", Util.GetApplicationVersionString() },
				{ "os_name", "Windows" },
				{ "os_ver", Environment.OSVersion.ToString() },
				{ "client_env", Environment.OSVersion.ToString() }
			};
			if(user != null && device != null) {
				
				data.Add("real_location", user["country_code"].ToString());
				data.Add("uuid", device["uuid"].ToString());
				// bool.ToString yields "True" or "False", so the values are lowered to "true" or
				// "false" before sending.
				data.Add("isPremium", user["is_premium"].ToString().ToLower());
				data.Add("isVerified", user["is_verified"].ToString().ToLower());
				data.Add("isAnonymous", user["is_anonymous"].ToString().ToLower());
				data.Add("zm_connected", isConnected ? "true" : "false");
			
				var lastUsedLocation = LocalStorage.Instance["lastUsedLocation"] as NorvoNiaLocation;
				if(lastUsedLocation != null){
					data.Add("selected_location", lastUsedLocation.CountryCode);
				}
				// The subscription is read only when the user has a "subscription" entry that is a
				// dictionary, and then must contain "sku".
				var subscription = user.ContainsKey("subscription") ? user["subscription"] as Dictionary<String, Object> : null;
				if(subscription != null){
					data.Add("sku", subscription["sku"].ToString());
				}
			}
			// Sent to the same devices path as UpdateCurrentUserFlags, with the response ignored.
			Instance.InvokeAsync<Object>("devices/" + LocalStorage.Instance["install_id"], Method.GET, data, null, (response) =>
			{
				// noop
			});
		}

		public static Api Instance 
		{
		    get { return instance; }
		}

		public static bool OpenUrl(string url)
		{
			Uri uri = null;
			try
			{
				uri = new Uri(url);
				if (uri.Scheme.Equals("http") || uri.Scheme.Equals("https"))
				{
					Process.Start(uri.ToString());
					return true;
				}
			}
			catch (UriFormatException)
			{
			}
			return false;
		}

		public class ApiItem
		{
			/// <summary>
			/// Walks the runtime type's public properties and sets each one that carries an
			/// ItemField attribute from the dictionary, choosing the read by property type;
			/// properties without the attribute are left untouched.
			/// </summary>
			public ApiItem LoadFrom(Dictionary<String, Object> dict)
			{
				var properties = this.GetType().GetProperties();

				// mapper for timestamps to datetime values
				Func<object, DateTime> exp = (value) => {
					// Only an Int64 is read as milliseconds since the Unix epoch in UTC, e.g.
					// 86400000 gives one day after the epoch; any other value maps to the current
					// local time.
					if(value is Int64) {
						long timestamp = (Int64)value;
						return new DateTime(1970,1,1, 0,0,0, DateTimeKind.Utc).AddMilliseconds(timestamp);
					}
					return DateTime.Now;
				};

				foreach(PropertyInfo prop in properties)
				{
					var attr = Attribute.GetCustomAttribute(prop, typeof(ItemField)) as ItemField;

					if(attr != null) {
						if (prop.PropertyType == typeof(string)) {
							prop.SetValue(this, attr.GetFieldValue<string>(dict, null));
						} else if (prop.PropertyType == typeof(DateTime)) {
							// DateTime.MaxValue is the default passed for DateTime fields, and the
							// timestamp mapper is used to convert the raw value.
							prop.SetValue(this, attr.GetFieldValue<DateTime>(dict, DateTime.MaxValue, exp));
						} else if (prop.PropertyType == typeof(bool)) {
							prop.SetValue(this, attr.GetFieldValue<bool>(dict, false));
						} else {
							// Properties of other types are set from the untyped field value, and
							// any exception there is swallowed, leaving the property at its prior
							// value.
							try {
								prop.SetValue(this, attr.GetFieldValue(dict));	
							}catch { /* noop */ }
						}
					}
				}
				return this;
			}
		}
    }
}
