namespace LANTAVO.Desktop.Client.TelbeRa
{
    /// <summary>
    /// Cart line kinds; a course goes into the user's cart as one item, so UserCart is also the
    /// quantity the course detail page adds.
    /// </summary>
    public enum CartType
    {
        UserCart = 1
    }
}
