/*
 * COM style sheet interface with one read-write member, cssText, marshalled as a BSTR;
 * DispHTMLDocument.createStyleSheet returns this type.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
	[ComImport]
	[TypeIdentifier]
	[Guid("3050F2E3-98B5-11CF-BB82-00AA00BDCE0B")]
	public interface IHTMLStyleSheet
	{
	    [DispId(1014)]
	    string cssText { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] [DispId(1014)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1014)] [param: In] [param: MarshalAs(UnmanagedType.BStr)] set; }
	}
}
