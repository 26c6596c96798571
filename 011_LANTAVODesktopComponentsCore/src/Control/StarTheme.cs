/*
 * Colour themes for StarRank, each mapped to brushes in AdjustTheme.
 */
namespace LANTAVO.Desktop.Components.Core.Control
{
    public enum StarTheme
    {
        Classic = 0,
        Dark = 1
    }
}
