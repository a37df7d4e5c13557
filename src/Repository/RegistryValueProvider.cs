/*
 * Stores string settings as named values under HKCU\Software\NorvoNia. Load returns null for a
 * missing value, Save writes a value, and Delete removes the whole NorvoNia subkey, logging
 * instead of throwing when that fails.
 */
using System;
using Microsoft.Win32;
using NorvoNia.Logging;

namespace NorvoNia.Repository
{
    public class RegistryValueProvider : IValueProvider
    {
        public string Load(string key)
        {
            try
            {
                // CreateSubKey opens the key, creating it if needed, so even a read leaves
                // HKCU\Software\NorvoNia behind.
                using (var software = Registry.CurrentUser.CreateSubKey("Software"))
                using (var norvoNia = software.CreateSubKey("NorvoNia"))
                {
                    var value = norvoNia.GetValue(key);

                    // The stored value is returned as its ToString, so non-string registry values
                    // still load as text.
                    return value==null?null:value.ToString();
                }
            }
            catch(Exception ex)
            {
                // The caught exception is rethrown with throw ex, so its stack trace starts at
                // this line.
                throw ex;
            }
        }

        public void Save(string key, string value)
        {
            try
            {
                using (var software = Registry.CurrentUser.CreateSubKey("Software"))
                using (var norvoNia = software.CreateSubKey("NorvoNia"))
                {
                    // A string value is stored as REG_SZ; a null value makes SetValue throw
                    // ArgumentNullException.
                    norvoNia.SetValue(key, value);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        public void Delete()
        {
            try
            {
                using (var software = Registry.CurrentUser.CreateSubKey("Software"))
                {
                    // DeleteSubKey throws if the subkey is missing or has subkeys of its own; the
                    // catch turns both cases into an info log entry.
                    software.DeleteSubKey("NorvoNia");
                }
            }
            catch
            {
                ZenDebugger.Log(ZenDebugger.ZenDebugLevel.INFO, "Info", "Norvonia registry subkey could not be deleted.");
            }
        }
    }
}
