/*
 * Three states of a detection run: None (the default), Checking and Compeleted.
 */
namespace LANTAVO.Desktop.Components.Core.Control
{
    public enum DetectionStatus
    {
        None,
        Checking,
        Compeleted
    }
}
