/*
 * Manages one named VPN entry in the current user's Windows RAS phonebook through DotRas, along
 * with the named VPN device it dials through. Initialize opens the user phonebook. Callers then
 * find or create the device and find or create the entry bound to it. SetProtocolOptions then
 * applies protocol-specific authentication settings and saves the entry. Cleanup and
 * RemoveNorvoNiaEntry delete the entry by its name, which is fixed per instance at construction,
 * like the device name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotRas;
using NorvoNia.Logging;
using System.Management;
using System.Deployment.Application;
using System.Net;

namespace NorvoNia.Vpn
{
    public class Phonebook : IPhonebook
    {
        RasPhoneBook phoneBook;
        private String VPN_NAME;
        private String DEVICE_NAME;

        public Phonebook(String vpnName, String deviceName)
        {
            VPN_NAME = vpnName;
            DEVICE_NAME = deviceName;
        }

        public void Initialize()
        {
            // Opens the user phonebook only once; every other member except RemoveNorvoNiaEntry
            // dereferences phoneBook, so Initialize must run first.
            if (phoneBook == null)
            {
                phoneBook = new RasPhoneBook();
                phoneBook.Open(RasPhoneBook.GetPhoneBookPath(RasPhoneBookType.User));
            }
        }

        /// <summary>
        /// Finds or creates a RasDevice
        /// </summary>
        /// <returns>RasDevice</returns>
        public RasDevice FindOrCreateDevice(out bool isNewlyCreated)
        {
            // Matches the device by exact, case-sensitive name and takes the first match. A new
            // VPN-type device is built only when none matches, and isNewlyCreated tells the caller
            // which path ran.
            RasDevice rasDevice = RasDevice.GetDevices().Where(delegate(RasDevice candidate)
                {
                    return candidate.Name.Equals(DEVICE_NAME);
                }).FirstOrDefault();

            isNewlyCreated = false;
            if (rasDevice == null)
            {
                rasDevice = RasDevice.Create(DEVICE_NAME, RasDeviceType.Vpn);
                isNewlyCreated = true;
            }

            return rasDevice;
        }

        /// <summary>
        /// Finds or creates a RasDevice
        /// </summary>
        /// <returns>RasDevice</returns>
        public RasDevice FindOrCreateDevice()
        {
            bool isNewlyCreated = false;
            // Serves callers that don't need to know whether the device was new; the flag is
            // discarded.
            return FindOrCreateDevice(out isNewlyCreated);
        }

        /// <summary>
        /// Finds the RasEntry
        /// </summary>
        /// <returns>RasEntry or null</returns>
        public RasEntry FindEntry()
        {
            // Matches entries by exact name and returns null when the phonebook has no such entry.
            return phoneBook.Entries.Where(delegate(RasEntry a)
                {
                    return a.Name == VPN_NAME;
                }).FirstOrDefault();
        }

        /// <summary>
        /// Finds or Creates a Rasentry
        /// </summary>
        /// <returns>RasEntry</returns>
        public RasEntry FindOrCreateEntry(string host, RasDevice device, out bool isNewlyCreated)
        {
            RasEntry entry = phoneBook.Entries.Where(delegate(RasEntry a)
                {
                    return a.Name == VPN_NAME;
                }).FirstOrDefault();

            isNewlyCreated = false;
            // A new entry is created IKEv2-only with fixed primary and alternate DNS servers and
            // added to the phonebook. An existing entry keeps its other settings but is rebound to
            // the given device and host.
            if (entry == null)
            {
                entry = RasEntry.CreateVpnEntry(VPN_NAME, host, RasVpnStrategy.IkeV2Only, device, true);
                entry.DnsAddress = IPAddress.Parse("8.8.8.8");
                entry.DnsAddressAlt = IPAddress.Parse("8.8.4.4");
                phoneBook.Entries.Add(entry);
                isNewlyCreated = true;
            }
            else
            {
                // Update is not called here; SetProtocolOptions calls it after changing the
                // options.
                entry.Device = device;
                entry.PhoneNumber = host;
            }

            return entry;
        }

        public void RemoveNorvoNiaEntry()
        {
            if (phoneBook != null)
            {
                // The null check lets this run before Initialize, in which case it does nothing.
                phoneBook.Entries.Remove(VPN_NAME);
            }
        }

        /// <summary>
        /// Determines wether the phonebook contains the NorvoNia entry
        /// </summary>
        /// <returns>true, if NorvoNia entry exists</returns>
        public Boolean HasEntry()
        {
            return phoneBook.Entries.Contains(VPN_NAME);
        }

        public void SetProtocolOptions(RasEntry entry, Protocol protocol)
        {
            // IkeV2 switches the entry to EAP-only authentication, turning off PAP, CHAP,
            // MS-CHAPv2 and the pre-shared key.
            if (protocol == Protocol.IkeV2)
            {
                entry.Options.RequireEap = true;
                entry.Options.UsePreSharedKey = false;
                entry.Options.RequirePap = false;
                entry.Options.RequireChap = false;
                entry.Options.RequireMSChap2 = false;
                entry.Options.UseTypicalSettings = false;
                entry.VpnStrategy = RasVpnStrategy.IkeV2Only;
            }

            // L2Tp enables the pre-shared key and stores the client key on the entry. Any other
            // protocol value changes only the redial settings below.
            if (protocol == Protocol.L2Tp)
            {
                entry.Options.RequireEap = false;
                entry.Options.UsePreSharedKey = true;
                entry.VpnStrategy = RasVpnStrategy.L2tpOnly;
                entry.UpdateCredentials(RasPreSharedKey.Client, "<PRE_SHARED_KEY>");
            }

            // For every protocol, automatic redial and reconnect are turned off. Update then
            // writes all pending changes to the phonebook, including those made by
            // FindOrCreateEntry.
            entry.RedialCount = 0;
            entry.Options.ReconnectIfDropped = false;
            entry.Update();
        }

        public Boolean Cleanup()
        {
            // Returns false when no entry exists, or when removal throws a RasException, which is
            // logged rather than rethrown. Otherwise it returns Remove's own result.
            RasEntry entry = FindEntry();
            if (entry != null)
            {
                try
                {
                    return entry.Remove();
                }
                catch (RasException ex)
                {
                    ZenDebugger.Log(ZenDebugger.ZenDebugLevel.INFO, "Info", "Could not remove entry : " + ex.Message + "\n");
                }
            }

            return false;
        }
    }
}
