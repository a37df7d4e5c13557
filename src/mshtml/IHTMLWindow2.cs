/*
 * Embeds a reduced MSHTML window interface: the default item, the current event object and a
 * write-only onerror slot. Calls bind through IDispatch by dispatch ID, so each ID must match the
 * browser's own.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
    [ComImport]
    [Guid("332C4427-26CB-11D0-B483-00C04FD90119")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [DefaultMember("item")]
    [TypeIdentifier]
    public interface IHTMLWindow2 : IHTMLFramesCollection2
    {
        [DispId(0)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        new object item([In] [MarshalAs(UnmanagedType.Struct)] ref object pvarIndex);

        [DispId(1152)]
        IHTMLEventObj @event
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1152)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// The page's error handler; an object whose default member takes (message, url, line).
        /// </summary>
        [DispId(-2147412083)]
        object onerror
        {
            // Only a setter is declared, so a handler can be assigned but not read back.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(-2147412083)]
            [param: MarshalAs(UnmanagedType.Struct)]
            set;
        }
    }
}
