/*
 * Fixes a BooleanConverter of Visibility to Visible and Collapsed, passed in that order.
 */
using System.Windows;

namespace LANTAVO.Desktop.Components.Core
{
    public sealed class BooleanToVisibilityV2Converter : BooleanConverter<Visibility>
    {
        public BooleanToVisibilityV2Converter() : base(Visibility.Visible, Visibility.Collapsed) { }
    }
}
