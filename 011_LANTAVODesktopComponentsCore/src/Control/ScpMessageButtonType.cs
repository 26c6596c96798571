namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// Button sets that a message dialog can show.
    /// </summary>
    public enum ScpMessageButtonType
    {
        ContinueExit = 0,
        OkCancel = 1,
        YesNo = 2,
        Ok = 3,
        AgreeRefuse = 4
    }
}
