/*
 * Dispatch-only COM interface over an HTML document, so each call is late-bound through IDispatch
 * by its DispId. TypeIdentifier marks it for type equivalence, matched to the COM interface by its
 * GUID. It exposes designMode as a read-write BSTR, and createStyleSheet, whose two parameters are
 * optional and which returns an IHTMLStyleSheet.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
	[ComImport]
	[TypeIdentifier]
	[Guid("3050F55F-98B5-11CF-BB82-00AA00BDCE0B")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface DispHTMLDocument
	{
	    [DispId(1014)]
	    string designMode { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] [DispId(1014)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(1014)] [param: MarshalAs(UnmanagedType.BStr)] set; }
	    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
	    [DispId(1071)]
	    [return: MarshalAs(UnmanagedType.Interface)]
	    IHTMLStyleSheet createStyleSheet([In][Optional][MarshalAs(UnmanagedType.BStr)][DefaultParameterValue("")] string bstrHref, [In][Optional][DefaultParameterValue(-1)] int lIndex);
	}
}
