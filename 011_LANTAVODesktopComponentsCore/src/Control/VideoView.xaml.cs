/*
 * Two enums: a video's Playin, Pause or Stoped state, and a Full or Normal view mode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace LANTAVO.Desktop.Components.Core.Control
{
    public enum VideoState
    {
        Playin,
        Pause,
        Stoped
    }

    public enum VideoViewMode
    {
        Full,
        Normal
    }
}
