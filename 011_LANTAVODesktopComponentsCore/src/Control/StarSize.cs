/*
 * StarRank.AdjustSize reads this: Small and Medium fix the star size, and None keeps the control's
 * height.
 */
namespace LANTAVO.Desktop.Components.Core.Control
{
    public enum StarSize
    {
        Small = 0,
        Medium = 1,
        None = 2
    }
}
