/*
 * Declares COM interop views of the browser engine's HTML document, selection, text range and
 * style sheet interfaces. Each view is bound to its COM interface by Guid, each member carries a
 * DispId, and TypeIdentifier marks the types as local embedded copies that the runtime treats as
 * equivalent to the full interop types. From the document, selection gives a selection object; its
 * createRange returns a plain object that is cast to IHTMLTxtRange to read or replace text.
 * execCommand and the queryCommand members apply and test named editing commands on either the
 * whole document or a single range.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace mshtml
{
    /// <summary>
    /// Dispatch-only view, so createStyleSheet is invoked through IDispatch by DispId 1071; with
    /// the defaults, an empty href and index -1 add an empty sheet at the end of the document's
    /// sheets.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("3050F55F-98B5-11CF-BB82-00AA00BDCE0B"), TypeIdentifier]
    public interface DispHTMLDocument
    {
        #region Methods

        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(1071)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        IHTMLStyleSheet createStyleSheet([In, MarshalAs(UnmanagedType.BStr)] string bstrHref = "", [In] int lIndex = -1);
        #endregion
    }

    [TypeIdentifier, Guid("332C4425-26CB-11D0-B483-00C04FD90119"), ComImport]
    public interface IHTMLDocument2 : IHTMLDocument
    {
        #region Properties

        /// <summary>
        /// Read-only; gives the document's current selection.
        /// </summary>
        [DispId(1017)]
        IHTMLSelectionObject selection { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(1017)]
            get; }
        /// <summary>
        /// Returned as a string; the engine's values (uninitialized, loading, loaded, interactive,
        /// complete) match the HtmlDocumentState names except for letter case.
        /// </summary>
        [DispId(1018)]
        string readyState { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(1018)]
            get; }
        #endregion

        #region Methods

        /// <summary>
        /// The queryCommand members test a named command against the current selection: State says
        /// whether it is on, Text and Value return its text and current value, Supported whether it
        /// is known, Indeterm whether the selection is mixed, and Enabled whether it can run now.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1061)]
        bool queryCommandState([In, MarshalAs(UnmanagedType.BStr)] string cmdID);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1063)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string queryCommandText([In, MarshalAs(UnmanagedType.BStr)] string cmdID);
        /// <summary>
        /// The value comes back as a VARIANT, so its runtime type depends on the command.
        /// </summary>
        [DispId(1064)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object queryCommandValue([In, MarshalAs(UnmanagedType.BStr)] string cmdID);
        /// <summary>
        /// showUI defaults to false, and value is passed as a VARIANT and may be omitted; returns
        /// whether the command ran.
        /// </summary>
        [DispId(1065)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool execCommand([In, MarshalAs(UnmanagedType.BStr)] string cmdID, [In, Optional, DefaultParameterValue(false)] bool showUI, [MarshalAs(UnmanagedType.Struct), Optional, In] object value);
        [DispId(1059)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool queryCommandSupported([In, MarshalAs(UnmanagedType.BStr)] string cmdID);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1062)]
        bool queryCommandIndeterm([In, MarshalAs(UnmanagedType.BStr)] string cmdID);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1060)]
        bool queryCommandEnabled([In, MarshalAs(UnmanagedType.BStr)] string cmdID);
        #endregion
    }

    /// <summary>
    /// createRange is typed as IDispatch because the kind of range returned depends on what is
    /// selected.
    /// </summary>
    [Guid("3050F25A-98B5-11CF-BB82-00AA00BDCE0B"), TypeIdentifier, ComImport]
    public interface IHTMLSelectionObject
    {
        #region Methods

        [return: MarshalAs(UnmanagedType.IDispatch)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1001)]
        object createRange();
        #endregion
    }

    [TypeIdentifier, Guid("3050F2E3-98B5-11CF-BB82-00AA00BDCE0B"), ComImport]
    public interface IHTMLStyleSheet
    {
        #region Properties

        /// <summary>
        /// Reading returns the whole sheet as CSS text; setting it replaces all of the sheet's
        /// rules.
        /// </summary>
        [DispId(1014)]
        string cssText { [MethodImpl(MethodImplOptions.InternalCall), DispId(1014)] [return: MarshalAs(UnmanagedType.BStr)]
            get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1014)] [param: In, MarshalAs(UnmanagedType.BStr)]
            set; }
        #endregion
    }

    [Guid("3050F220-98B5-11CF-BB82-00AA00BDCE0B"), TypeIdentifier, ComImport]
    public interface IHTMLTxtRange
    {
        #region Properties

        /// <summary>
        /// Plain text of the range; setting it replaces the range contents with unformatted text.
        /// </summary>
        [DispId(1004)]
        string text { [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1004)]
            get; [DispId(1004)] [param: In, MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set; }
        /// <summary>
        /// Read-only markup of the range, while pasteHTML replaces the range contents with the
        /// given markup.
        /// </summary>
        [DispId(1003)]
        string htmlText { [DispId(1003), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)]
            get; }
        #endregion

        #region Methods

        [DispId(1026)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void pasteHTML([MarshalAs(UnmanagedType.BStr), In] string html);
        /// <summary>
        /// Returns an independent range over the same span, so moving the copy leaves the original
        /// unchanged.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(1008)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        IHTMLTxtRange duplicate();
        /// <summary>
        /// The same command set as the document, scoped to this range and using its own DispIds
        /// from 1027 to 1033.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1029)]
        bool queryCommandState([MarshalAs(UnmanagedType.BStr), In] string cmdID);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1027)]
        bool queryCommandSupported([MarshalAs(UnmanagedType.BStr), In] string cmdID);
        [DispId(1030)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool queryCommandIndeterm([In, MarshalAs(UnmanagedType.BStr)] string cmdID);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1031)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string queryCommandText([MarshalAs(UnmanagedType.BStr), In] string cmdID);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1032)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object queryCommandValue([In, MarshalAs(UnmanagedType.BStr)] string cmdID);
        [DispId(1033)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool execCommand([MarshalAs(UnmanagedType.BStr), In] string cmdID, [Optional, In, DefaultParameterValue(false)] bool showUI, [MarshalAs(UnmanagedType.Struct), Optional, In] object value);
        [DispId(1028)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool queryCommandEnabled([In, MarshalAs(UnmanagedType.BStr)] string cmdID);
        /// <summary>
        /// True when both ranges have the same start and end.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1011)]
        bool isEqual([MarshalAs(UnmanagedType.Interface), In] IHTMLTxtRange range);
        /// <summary>
        /// True when the given range lies entirely within this one.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1010)]
        bool inRange([MarshalAs(UnmanagedType.Interface), In] IHTMLTxtRange range);

        #endregion
    }
}
