/*
 * Contract for a RAS phonebook setup, finding or creating the device and entry, with out flags
 * reporting new creation, and cleanup.
 */
using DotRas;

namespace NorvoNia.Vpn
{
    public interface IPhonebook
    {
        void Initialize();

        bool HasEntry();

        RasDevice FindOrCreateDevice(out bool isNewlyCreated);

        RasDevice FindOrCreateDevice();

        RasEntry FindEntry();

        RasEntry FindOrCreateEntry(string host, RasDevice device, out bool isNewlyCreated);

        void SetProtocolOptions(RasEntry entry, Protocol protocol);

        bool Cleanup();
    }
}
