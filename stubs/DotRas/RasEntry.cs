// Stand-in for the DotRas library (Windows RAS), which is not served: keeps phonebooks and connections in memory for this process.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;

namespace DotRas
{
    public enum RasVpnStrategy
    {
        IkeV2Only,
        L2tpOnly
    }

    public enum RasPreSharedKey
    {
        Client
    }

    public enum RasDeviceType
    {
        Vpn
    }

    public sealed class RasDevice
    {
        // The miniports Windows provides for VPN entries, plus every device made with Create.
        private static readonly List<RasDevice> devices = new List<RasDevice>
        {
            new RasDevice("WAN Miniport (IKEv2)", RasDeviceType.Vpn),
            new RasDevice("WAN Miniport (L2TP)", RasDeviceType.Vpn)
        };

        private readonly RasDeviceType deviceType;

        private RasDevice(string name, RasDeviceType deviceType)
        {
            Name = name;
            this.deviceType = deviceType;
        }

        public string Name { get; private set; }

        public static ReadOnlyCollection<RasDevice> GetDevices()
        {
            lock (RasState.Sync)
            {
                return new List<RasDevice>(devices).AsReadOnly();
            }
        }

        /// <summary>Returns the device with this name and type, registering it on first use.</summary>
        public static RasDevice Create(string name, RasDeviceType deviceType)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("A device name is required.", "name");
            }
            lock (RasState.Sync)
            {
                RasDevice device = devices.Find(d => d.Name == name && d.deviceType == deviceType);
                if (device == null)
                {
                    device = new RasDevice(name, deviceType);
                    devices.Add(device);
                }
                return device;
            }
        }
    }

    public sealed class RasEntryOptions
    {
        public bool RequireEap { get; set; }
        public bool UsePreSharedKey { get; set; }
        public bool RequirePap { get; set; }
        public bool RequireChap { get; set; }
        public bool RequireMSChap2 { get; set; }
        public bool UseTypicalSettings { get; set; }
        public bool ReconnectIfDropped { get; set; }

        internal RasEntryOptions Copy()
        {
            return (RasEntryOptions)MemberwiseClone();
        }
    }

    /// <summary>
    /// A phone book entry. Changes stay on this object until Update writes them to the phone book
    /// the entry was added to or read from.
    /// </summary>
    public sealed class RasEntry
    {
        /// <summary>The phone book this entry belongs to; null until it is added to one.</summary>
        internal string PhoneBookPath;

        private RasEntry(string name)
        {
            Name = name;
            Options = new RasEntryOptions();
        }

        public string Name { get; private set; }
        public string PhoneNumber { get; set; }
        public RasVpnStrategy VpnStrategy { get; set; }
        public RasEntryOptions Options { get; private set; }
        public RasDevice Device { get; set; }
        public IPAddress DnsAddress { get; set; }
        public IPAddress DnsAddressAlt { get; set; }
        public int RedialCount { get; set; }

        /// <summary>Makes an entry (not yet in any phone book); the default-gateway choice is not modelled.</summary>
        public static RasEntry CreateVpnEntry(string name, string serverAddress, RasVpnStrategy strategy, RasDevice device, bool useRemoteDefaultGateway)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("An entry name is required.", "name");
            }
            if (string.IsNullOrEmpty(serverAddress))
            {
                throw new ArgumentException("A server address is required.", "serverAddress");
            }
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }
            RasEntry entry = new RasEntry(name);
            entry.PhoneNumber = serverAddress;
            entry.VpnStrategy = strategy;
            entry.Device = device;
            entry.RedialCount = 3;
            entry.Options.RequireMSChap2 = true;
            return entry;
        }

        /// <summary>Writes this entry to its phone book, adding it again if it was removed meanwhile.</summary>
        public bool Update()
        {
            string path = RequirePhoneBook();
            lock (RasState.Sync)
            {
                RasState.Book(path).Entries[Name] = Copy(null);
            }
            return true;
        }

        public bool Remove()
        {
            return RasState.RemoveEntry(PhoneBookPath, Name);
        }

        /// <summary>Stores the pre-shared key with the entry in its phone book (error 623 if the entry is not there).</summary>
        public bool UpdateCredentials(RasPreSharedKey value, string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            string path = RequirePhoneBook();
            lock (RasState.Sync)
            {
                PhoneBookData book = RasState.Book(path);
                if (!book.Entries.ContainsKey(Name))
                {
                    throw new RasException(RasException.EntryNotFound);
                }
                book.ClientPreSharedKeys[Name] = key;
            }
            return true;
        }

        internal RasEntry Copy(string phoneBookPath)
        {
            RasEntry copy = (RasEntry)MemberwiseClone();
            copy.Options = Options.Copy();
            copy.PhoneBookPath = phoneBookPath;
            return copy;
        }

        private string RequirePhoneBook()
        {
            string path = PhoneBookPath;
            if (path == null)
            {
                throw new InvalidOperationException("The entry has not been added to a phone book.");
            }
            return path;
        }
    }
}
