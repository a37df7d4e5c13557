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
                var value = Registry.CurrentUser.CreateSubKey("Software").CreateSubKey("NorvoNia").GetValue(key);

                // Returns null for a missing value; other values come back as their string form.
                return value==null?null:value.ToString();
            }
            catch(Exception ex)
            {
                // Rethrowing with "throw ex" resets the stack trace to this line.
                throw ex;
            }
        }

        public void Save(string key, string value)
        {
            try
            {
                Registry.CurrentUser.CreateSubKey("Software").CreateSubKey("NorvoNia").SetValue(key, value);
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
                // DeleteSubKey throws if the key has subkeys, or is missing; either way this only
                // logs.
                Registry.CurrentUser.CreateSubKey("Software").DeleteSubKey("NorvoNia");
            }
            catch
            {
                ZenDebugger.Log(1, "Info", "Norvonia registry subkey could not be deleted.");
            }
        }
    }
}
