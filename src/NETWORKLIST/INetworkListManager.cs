/*
 * Declares COM interop types for the Windows Network List Manager: a dispatch interface for
 * reading connectivity, an event sink for changes, and a coclass pairing so that new
 * NetworkListManager() creates the system object. The types are matched to COM by their GUIDs.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NETWORKLIST
{
    [ComImport]
    [Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    public interface INetworkListManager
    {
        /// <summary>
        /// Returns the machine's connectivity as combined flags.
        /// </summary>
        [DispId(7)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        NLM_CONNECTIVITY GetConnectivity();

        [DispId(5)]
        Boolean IsConnectedToInternet
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(5)]
            get;
        }
    }

    [ComImport]
    [Guid("DCB00001-570F-4A9B-8D69-199FDBA5723B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface INetworkListManagerEvents
    {
        /// <summary>
        /// A client implements this to receive the new flags when connectivity changes.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ConnectivityChanged([In] NLM_CONNECTIVITY newConnectivity);
    }

    /// <summary>
    /// The system's Network List Manager, created through its CLSID.
    /// </summary>
    [ComImport]
    [Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B")]
    [CoClass(typeof(NetworkListManagerClass))]
    public interface NetworkListManager : INetworkListManager
    {
    }

    [ComImport]
    [Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B")]
    public class NetworkListManagerClass
    {
    }

    /// <summary>
    /// Values combine as bits, so test them with a bitwise and: 0x440 means internet over both IPv4
    /// and IPv6.
    /// </summary>
    [Flags]
    public enum NLM_CONNECTIVITY
    {
        /// <summary>
        /// Zero has no bits, so HasFlag with it returns true for every value; compare to it with
        /// equality instead.
        /// </summary>
        NLM_CONNECTIVITY_DISCONNECTED = 0,
        NLM_CONNECTIVITY_IPV4_NOTRAFFIC = 0x1,
        NLM_CONNECTIVITY_IPV6_NOTRAFFIC = 0x2,
        NLM_CONNECTIVITY_IPV4_SUBNET = 0x10,
        NLM_CONNECTIVITY_IPV4_LOCALNETWORK = 0x20,
        NLM_CONNECTIVITY_IPV4_INTERNET = 0x40,
        NLM_CONNECTIVITY_IPV6_SUBNET = 0x100,
        NLM_CONNECTIVITY_IPV6_LOCALNETWORK = 0x200,
        NLM_CONNECTIVITY_IPV6_INTERNET = 0x400
    }
}
