using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
	/// <summary>
	/// Base view of the MSHTML document that IHTMLDocument2 extends; only its script object.
	/// </summary>
	[ComImport]
	[TypeIdentifier]
	[Guid("626FC520-A41E-11CF-A731-00A0C9082637")]
	public interface IHTMLDocument
	{
	    [DispId(1001)]
	    object Script { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.IDispatch)] [DispId(1001)] get; }
	}
}
