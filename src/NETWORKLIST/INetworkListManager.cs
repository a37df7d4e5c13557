using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NETWORKLIST
{
    /// <summary>
    /// COM interop view of the Windows Network List Manager; the GUID and DispIds must match the
    /// system interface exactly.
    /// </summary>
    [ComImport]
    [Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B")]
    [TypeIdentifier]
    public interface INetworkListManager
    {
        /// <summary>
        /// Returns the current connectivity flags, from which internet access can be read.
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

    /// <summary>
    /// Event sink for connectivity changes; it derives from IUnknown, not IDispatch.
    /// </summary>
    [ComImport]
    [Guid("DCB00001-570F-4A9B-8D69-199FDBA5723B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface INetworkListManagerEvents
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ConnectivityChanged([In] NLM_CONNECTIVITY newConnectivity);
    }
}
