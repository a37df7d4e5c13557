/*
 * Works against the user's RAS phonebook through DotRas: creates its own named devices and
 * entries, reads them back with a newly opened RasPhoneBook, dials and hangs up through
 * DialerProxy, and checks how DebugLogger sorts connection reports. Each phonebook test uses its
 * own entry name and calls Cleanup at the end, so later runs start without leftovers.
 */
using System.Linq;
using System.Threading;
using DotRas;
using NorvoNia.DebugLog;
using NorvoNia.Vpn;
using Xunit;

namespace NorvoNia.Tests
{
    public class VpnTests
    {
        [Fact]
        public void PhonebookCreatesDeviceAndEntryOnceAndSwitchesProtocol()
        {
            var phonebook = new Phonebook("NorvoNia Test", "NorvoNia Test Device");
            phonebook.Initialize();
            bool newDevice, newEntry, againDevice, againEntry;

            RasDevice device = phonebook.FindOrCreateDevice(out newDevice);
            RasEntry entry = phonebook.FindOrCreateEntry("de.vpn.norvonia.example", device, out newEntry);
            // The second calls must find what the first ones made, even for a different host, so
            // both flags come back false.
            phonebook.FindOrCreateDevice(out againDevice);
            phonebook.FindOrCreateEntry("nl.vpn.norvonia.example", device, out againEntry);

            Assert.True(newDevice && newEntry);
            Assert.False(againDevice || againEntry);

            phonebook.SetProtocolOptions(entry, Protocol.L2Tp);
            // Reads the entry from a newly opened phonebook, so the check sees what was written to
            // the file rather than the entry object in memory.
            RasEntry stored = StoredEntry("NorvoNia Test");
            Assert.Equal(RasVpnStrategy.L2tpOnly, stored.VpnStrategy);
            Assert.True(stored.Options.UsePreSharedKey);

            // Switching to IKEv2 must also clear the pre-shared key that L2TP turned on.
            phonebook.SetProtocolOptions(entry, Protocol.IkeV2);
            stored = StoredEntry("NorvoNia Test");
            Assert.Equal(RasVpnStrategy.IkeV2Only, stored.VpnStrategy);
            Assert.True(stored.Options.RequireEap);
            Assert.False(stored.Options.UsePreSharedKey);

            Assert.True(phonebook.Cleanup());
            Assert.False(phonebook.HasEntry());
        }

        private static RasEntry StoredEntry(string name)
        {
            // Opens the user phonebook file afresh on each call; Single fails if the name is
            // missing or appears twice.
            var book = new RasPhoneBook();
            book.Open(RasPhoneBook.GetPhoneBookPath(RasPhoneBookType.User));
            return book.Entries.Single(entry => entry.Name == name);
        }

        [Fact]
        public void DialerProxyDialsAndHangsUp()
        {
            var phonebook = new Phonebook("NorvoNia Dial", "NorvoNia Dial Device");
            phonebook.Initialize();
            bool created;
            // Device, then entry, then IKEv2 options in one line; the out flag isn't checked here.
            phonebook.SetProtocolOptions(phonebook.FindOrCreateEntry("de.vpn.norvonia.example", phonebook.FindOrCreateDevice(), out created), Protocol.IkeV2);
            var completed = new ManualResetEventSlim();
            var lost = new ManualResetEventSlim();
            bool connected = false;
            var dialer = new DialerProxy();
            // Only the completion and lost-connection handlers are given; completion records
            // whether the dial connected before releasing the wait.
            dialer.Initialize("NorvoNia Dial", null, (s, e) => { connected = e.Connected; completed.Set(); }, null, (s, e) => lost.Set(), null);

            dialer.Dial(Protocol.IkeV2, "user", "secret");

            Assert.True(completed.Wait(10000));
            Assert.True(connected);
            Assert.True(dialer.HasOpenConnection());
            // The proxy's own DialCompleted handler, which hands the watcher the handle, runs after ours.
            Thread.Sleep(300);

            dialer.HangUp();

            Assert.True(lost.Wait(5000));
            // Once the lost-connection event has fired, the proxy is expected to hold no active
            // connection.
            Assert.Null(dialer.ActiveConnection);
            phonebook.Cleanup();
        }

        [Fact]
        public void ReportConnectionKeepsProtocolsAndOutcomesApart()
        {
            // Keeps a reference to the data object the reports update, so the assertions read its
            // state after both calls.
            var data = DebugLogger.Instance.LastConnectionData;

            // Passing an error marks this IKEv2 report as failed; the L2TP call has no error and
            // counts as a success.
            DebugLogger.Instance.ReportConnection("de.vpn.norvonia.example", Protocol.IkeV2.Name, "Germany", "Dialing Error");
            DebugLogger.Instance.ReportConnection("nl.vpn.norvonia.example", Protocol.L2Tp.Name, "Netherlands");

            Assert.False(data.LastIkeV2Connection.Success);
            Assert.Equal("nl.vpn.norvonia.example", data.LastL2TPConnection.Host);
            Assert.Equal("Dialing Error", data.LastFailedConnection.Error);
            Assert.Equal(Protocol.L2Tp.Name, data.LastSuccessfullConnection.Protocol);
        }
    }
}
