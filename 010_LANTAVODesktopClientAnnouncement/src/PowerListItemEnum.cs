namespace LANTAVO.Desktop.Client.Announcement
{
    /// <summary>
    /// 权限列表值枚举: the level a PowerListItem_ItemContent row stands for (platform → app → module → action).
    /// </summary>
    public enum PowerListItemEnum
    {
        Plarform,
        App,
        Model,
        Action
    }
}
