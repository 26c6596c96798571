/*
 * COM view of a document selection; its one member, createRange, returns the range as an untyped
 * IDispatch object for late-bound use.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
	[ComImport]
	[TypeIdentifier]
	[Guid("3050F25A-98B5-11CF-BB82-00AA00BDCE0B")]
	public interface IHTMLSelectionObject
	{
	    [return: MarshalAs(UnmanagedType.IDispatch)]
	    [DispId(1001)]
	    [MethodImpl(MethodImplOptions.InternalCall)]
	    object createRange();
	}
}
