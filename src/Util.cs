/*
 * Converts loosely typed values from settings, JSON or storage into strings, booleans, doubles and
 * UTC dates, giving the caller's default or null where a value does not fit. It also wraps
 * dictionary lookups, delayed work on the WPF dispatcher, culture codes and the current user's
 * autostart registry entry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace NorvoNia
{
    /// <summary>
    /// Conversions of loosely typed values (settings, JSON, stored data) and small system helpers.
    /// </summary>
    public static class Util
    {
        private const string AutoStartKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        public static string AsString(object value, string defaultValue)
        {
            return value == null ? defaultValue : value.ToString();
        }

        public static bool AsBool(object value, bool defaultValue)
        {
            if (value is bool)
            {
                return (bool)value;
            }
            bool result;
            // Only a real bool, or a string that bool.TryParse accepts ("true" or "False",
            // ignoring case), counts. The number 1 or the string "1" gives the default.
            return value is string && bool.TryParse((string)value, out result) ? result : defaultValue;
        }

        public static double AsDouble(object value, double defaultValue)
        {
            try
            {
                // The invariant culture makes "1.5" mean one and a half whatever the user's
                // locale. An unconvertible value such as "abc" reaches the catch and returns the
                // default.
                return value == null ? defaultValue : Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// A DateTime is returned as it is; a string is read in the given format as UTC.
        /// </summary>
        public static DateTime? AsDateTime(object value, string format)
        {
            if (value is DateTime)
            {
                return (DateTime)value;
            }
            DateTime result;
            // A string without an offset is taken as UTC and comes back with Kind Utc, not
            // converted to local time. Anything that does not match the format exactly gives null.
            if (value is string && DateTime.TryParseExact((string)value, format, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out result))
            {
                return result;
            }
            return null;
        }

        public static string ExtractAsString(Dictionary<string, object> dict, string key)
        {
            // A missing key and a null value both give null.
            return dict.ContainsKey(key) ? AsString(dict[key], null) : null;
        }

        public static bool ExtractAsBool(Dictionary<string, object> dict, string key)
        {
            // A missing key gives false, the same as a value that is not a boolean.
            return dict.ContainsKey(key) && AsBool(dict[key], false);
        }

        public static string GetApplicationVersionString()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Runs the action once, after the given milliseconds, on the application's UI thread.
        /// </summary>
        public static void SetTimeout(Action action, int milliseconds)
        {
            // The continuation runs on a thread-pool thread, so the action is queued to the
            // dispatcher instead of running there.
            Task.Delay(milliseconds).ContinueWith(task => RunOnDispatcher(action));
        }

        private static void RunOnDispatcher(Action action)
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(action);
        }

        public static string ToShortLanguageCode(CultureInfo culture)
        {
            return culture.TwoLetterISOLanguageName;
        }

        public static string ToShortCountryCode(CultureInfo culture)
        {
            // Needs a specific culture name such as en-US, because RegionInfo rejects a neutral
            // name such as en.
            return new RegionInfo(culture.Name).TwoLetterISORegionName;
        }

        /// <summary>
        /// Adds or removes the program in the current user's Run key.
        /// </summary>
        public static void ToggleAutoStart(bool enabled)
        {
            // CreateSubKey opens the key or creates it, so both branches work when the Run key
            // does not exist yet.
            using (RegistryKey run = Registry.CurrentUser.CreateSubKey(AutoStartKey))
            {
                if (enabled)
                {
                    // The path is quoted so that a location with spaces starts as one command.
                    run.SetValue("NorvoNia", "\"" + Assembly.GetExecutingAssembly().Location + "\"");
                }
                else
                {
                    // false means no exception is thrown when the value is already absent.
                    run.DeleteValue("NorvoNia", false);
                }
            }
        }
    }
}
