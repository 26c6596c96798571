namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// Step ids (typeId) of the self-update log; only the launch step is named here, the other
    /// steps are written as numbers (2 update, 4 authorization file, 5 restart, 7 agree, 11 apply).
    /// </summary>
    public enum UpdateDetailType
    {
        /// <summary>
        /// Starting the update program (the same step issueDetailPanel logs as type 1).
        /// </summary>
        START = 1
    }
}
