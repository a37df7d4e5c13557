/*
 * Static collectors for the debug log: installed antivirus products, the OS caption, network
 * adapters, user VPN phone-book entries and running processes. All but GetOSNiceName catch any
 * exception and return null instead of a partial result, so each DebugLogger field stays null when
 * its source fails. Network adapters, VPN entries and processes come back as dictionary arrays
 * with fixed keys, ready for JSON serialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Windows;
using DotRas;
using NorvoNia.Logging;

namespace NorvoNia.DebugLog
{
    public class DebugLogProvider
    {
        public static List<string> GetAntivirusPrograms()
        {
            List<string> antivirusPrograms = new List<string>();

            // WMI SecurityCenter2 namespace on the local machine, addressed through its machine
            // name.
            var wmipathstr = @"\\" + Environment.MachineName + @"\root\SecurityCenter2";
            try
            {
                using (var searcher = new ManagementObjectSearcher(wmipathstr, "SELECT * FROM AntivirusProduct"))
                using (var instances = searcher.Get())
                foreach (var instance in instances)
                {
                    // A product whose displayName is null throws here, and the catch then discards
                    // the whole list.
                    antivirusPrograms.Add(instance.GetPropertyValue("displayName").ToString());
                }
            }
            catch
            {
                // Any failure yields null, not the products gathered so far.
                return null;
            }

            return antivirusPrograms;
        }

        public static string GetOSNiceName()
        {
            object availableOS;
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
            using (var instances = searcher.Get())
            {
                // Takes the Caption of the first operating-system instance; with no instance
                // FirstOrDefault gives null and the method returns "Unknown".
                availableOS = instances.OfType<ManagementObject>().Select(x => x.GetPropertyValue("Caption")).FirstOrDefault();
            }

            if (availableOS == null)
            {
                return "Unknown";
            }

            return availableOS.ToString();
        }

        /// <summary>
        /// These helpers each turn one address collection of an adapter into a comma-joined string,
        /// or an empty string when it has no entries.
        /// </summary>
        private static string GetAdapterGateways(NetworkInterface ni)
        {
            return string.Join(",", ni.GetIPProperties().GatewayAddresses.Select(a => a.Address.ToString()).ToArray());
        }

        private static string GetAdapterDnsAddresses(NetworkInterface ni)
        {
            return string.Join(",", ni.GetIPProperties().DnsAddresses.Select(a => a.ToString()).ToArray());
        }

        private static string GetAdapterDHCPServers(NetworkInterface ni)
        {
            return string.Join(",", ni.GetIPProperties().DhcpServerAddresses.Select(a => a.ToString()).ToArray());
        }

        private static string GetAdapterMulticastAddresses(NetworkInterface ni)
        {
            return string.Join(",", ni.GetIPProperties().MulticastAddresses.Select(a => a.Address.ToString()).ToArray());
        }

        private static string GetAdapterUnicastAddresses(NetworkInterface ni)
        {
            return string.Join(",", ni.GetIPProperties().UnicastAddresses.Select(a => a.Address.ToString()).ToArray());
        }

        private static string GetAdapterWinsServers(NetworkInterface ni)
        {
            return string.Join(",", ni.GetIPProperties().WinsServersAddresses.Select(a => a.ToString()).ToArray());
        }

        public static Dictionary<string, Object>[] GetNetworkInterfaces()
        {
            try
            {

                // One dictionary per adapter, in the order the system lists them. GetIPProperties
                // is called once for each IP field, not cached.
                return NetworkInterface.GetAllNetworkInterfaces().Select((networkAdapter) =>

                    new Dictionary<string, Object>{
                    {"Id", networkAdapter.Id},
                    {"Name",networkAdapter.Name},
                    {"Description",networkAdapter.Description},
                    {"Type",networkAdapter.NetworkInterfaceType.ToString()},
                    {"Status",networkAdapter.OperationalStatus.ToString()}, 
                    {"Speed",networkAdapter.Speed},

                    {"Gateway",GetAdapterGateways(networkAdapter)},

                    {"IsDnsEnabled",networkAdapter.GetIPProperties().IsDnsEnabled},
                    {"IsDynamicDnsEnabled",networkAdapter.GetIPProperties().IsDynamicDnsEnabled},
                    {"DnsSuffix",networkAdapter.GetIPProperties().DnsSuffix},
                    {"DNSServers",GetAdapterDnsAddresses(networkAdapter)},

                    {"DHCPServers",GetAdapterDHCPServers(networkAdapter)},

                    {"MultiCastAddresses",GetAdapterMulticastAddresses(networkAdapter)},
                    {"UnicastAddresses",GetAdapterUnicastAddresses(networkAdapter)},
                    {"WinsServersAddresses",GetAdapterWinsServers(networkAdapter)},
                    }
                ).ToArray();
            }catch{
                // An exception from any single adapter makes the whole result null.
                return null;
            }
        }

        public static Dictionary<string, Object>[] GetVpnEntries()
        {
            List<RasEntry> entries=null;
            try
            {
                using (var phoneBook = new RasPhoneBook())
                {
                    // Only the current user's phone book is read; entries stored for all users are
                    // not included.
                    phoneBook.Open(RasPhoneBook.GetPhoneBookPath(RasPhoneBookType.User));

                    entries = phoneBook.Entries.ToList();
                }

                // Entries are copied out before the phone book is disposed, and the projection
                // runs after that.
                return entries.Select(entry => new Dictionary<string, Object> { 
            {"Name", entry.Name},
            {"VpnStrategy",entry.VpnStrategy.ToString()},
            {"PhoneNumber", entry.PhoneNumber.ToString()},
            {"VpnOptions", entry.Options}
            }).ToArray();
            }
            catch
            {
                ZenDebugger.Log(ZenDebugger.ZenDebugLevel.INFO, "info", "Ras entries could not be retrieved for debug log.");

                return null;
            }
        }

        public static Dictionary<string, Object>[] GetRunningProcesses()
        {

            try
            {                
                    // Each process row holds Name, Description and ProcessId. ProcessId is unboxed
                    // as uint, so a different stored type throws and the catch returns null.
                    using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Process"))
                    using (var instances = searcher.Get())
                    return instances
                            .OfType<ManagementObject>()
                            .Select(x => new Dictionary<string, Object>
                            {
                                {"Name", (string)x.GetPropertyValue("Name")},
                                {"Description", (string)x.GetPropertyValue("Description")},
                                {"ProcessId", (uint)x.GetPropertyValue("ProcessId")}
                            })
                            .ToArray();
            }
            catch
            {
                return null;
            }
        }
    }
}
