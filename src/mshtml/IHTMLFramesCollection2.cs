/*
 * Embeds the MSHTML frames collection interface with only its default item member, which takes an
 * index or name and returns the frame.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
    [ComImport]
    [Guid("332C4426-26CB-11D0-B483-00C04FD90119")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    [DefaultMember("item")]
    public interface IHTMLFramesCollection2
    {
        [DispId(0)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object item([In] [MarshalAs(UnmanagedType.Struct)] ref object pvarIndex);
    }
}
