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
        AgreeRefuse = 4,

        // Other names the callers use, each on the button set its caller reads the result of.
        OK = Ok,
        Close = Ok,
        Yes = Ok,
        AllCancel = Ok,
        ContinueCancelBtn = Ok,
        OKCancel = OkCancel,
        OkAndCancel = OkCancel,
        OKAndCancel = OkCancel,
        ConfirmAndCancel = OkCancel,
        YesOrNO = YesNo,
        YesNoButton = YesNo,
        ConfirmCancel = YesNo,
        CustomerNameButton = YesNo
    }
}
