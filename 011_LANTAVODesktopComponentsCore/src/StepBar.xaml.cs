/*
 * Three display styles for a step: completed, processing or waiting, in value order.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace LANTAVO.Desktop.Components.Core
{
    public enum StepStyle
    {
        CompletedStyle,
        ProcessingStyle,
        WaitingStyle,
    }
 

}
