/*
 * Lists two header image kinds, Number and Image; Number is the default, value zero.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;

namespace LANTAVO.Desktop.Components.Core.Control
{
    public enum CExpanderHeaderImageType
    {
        Number,
        Image,

    }
}
