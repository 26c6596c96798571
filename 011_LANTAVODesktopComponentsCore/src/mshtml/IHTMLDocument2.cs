/*
 * COM interface over an HTML document, extending IHTMLDocument, with the current selection,
 * editing-command queries and execution, and the read-only ready state. Each member is bound by
 * its DispId, and strings cross as BSTRs. Every command method takes the same command ID string,
 * so one ID can be checked with queryCommandSupported or queryCommandEnabled and then run with
 * execCommand.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
	[ComImport]
	[TypeIdentifier]
	[Guid("332C4425-26CB-11D0-B483-00C04FD90119")]
	public interface IHTMLDocument2 : IHTMLDocument
	{
	    [DispId(1017)]
	    IHTMLSelectionObject selection { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] [DispId(1017)] get; }
	    [MethodImpl(MethodImplOptions.InternalCall)]
	    [DispId(1059)]
	    bool queryCommandSupported([MarshalAs(UnmanagedType.BStr), In] string cmdID);
	    [DispId(1060)]
	    [MethodImpl(MethodImplOptions.InternalCall)]
	    bool queryCommandEnabled([In][MarshalAs(UnmanagedType.BStr)] string cmdID);
	    [DispId(1061)]
	    [MethodImpl(MethodImplOptions.InternalCall)]
	    bool queryCommandState([In][MarshalAs(UnmanagedType.BStr)] string cmdID);
	    [DispId(1062)]
	    [MethodImpl(MethodImplOptions.InternalCall)]
	    bool queryCommandIndeterm([In][MarshalAs(UnmanagedType.BStr)] string cmdID);
	    [DispId(1063)]
	    [MethodImpl(MethodImplOptions.InternalCall)]
	    [return: MarshalAs(UnmanagedType.BStr)]
	    string queryCommandText([In][MarshalAs(UnmanagedType.BStr)] string cmdID);
	    /// <summary>
	    /// Returns the command's value marshalled as a VARIANT, so callers must cast the object to
	    /// the type that command yields.
	    /// </summary>
	    [return: MarshalAs(UnmanagedType.Struct)]
	    [MethodImpl(MethodImplOptions.InternalCall)]
	    [DispId(1064)]
	    object queryCommandValue([In, MarshalAs(UnmanagedType.BStr)] string cmdID);
	    /// <summary>
	    /// showUI defaults to false and value is optional and passed as a VARIANT, so a command can
	    /// be run with its ID alone.
	    /// </summary>
	    [MethodImpl(MethodImplOptions.InternalCall)]
	    [DispId(1065)]
	    bool execCommand([In, MarshalAs(UnmanagedType.BStr)] string cmdID, [In, Optional, DefaultParameterValue(false)] bool showUI, [In, Optional, MarshalAs(UnmanagedType.Struct)] object value);
	    [DispId(1018)]
	    string readyState { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] [DispId(1018)] get; }
	}
}
