namespace LANTAVO.Desktop.RestfulService.Record
{
    /// <summary>
    /// The module an operation log entry of the chat belongs to.
    /// </summary>
    public enum ModelType
    {
        Issue
    }

    /// <summary>
    /// The page an operation log entry is written from (its log name).
    /// </summary>
    public enum PageCode
    {
        Chat
    }
}
