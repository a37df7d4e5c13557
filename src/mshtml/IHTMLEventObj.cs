/*
 * Embeds the MSHTML event object interface, exposing only returnValue through dispatch ID 1007.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
    [ComImport]
    [Guid("3050F32D-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    public interface IHTMLEventObj
    {
        /// <summary>
        /// Setting this to false during an event cancels the browser's default action for it.
        /// </summary>
        [DispId(1007)]
        object returnValue {
            [DispId(1007)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
            [DispId(1007)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: MarshalAs(UnmanagedType.Struct)]
            [param: In]
            set;
        }
    }
}
