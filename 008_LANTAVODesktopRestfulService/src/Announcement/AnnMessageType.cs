/*
 * Numbers announcement message kinds explicitly from 0 to 18, so each value stays fixed if members
 * are reordered. An unset field of this type holds None, because default(enum) is 0.
 */
namespace LANTAVO.Desktop.RestfulService.Announcement
{
    public enum AnnMessageType
    {
        None = 0,
        System = 1,
        Product = 2,
        TopPush = 3,
        Internal = 4,
        RobotGreeting = 5,
        Ad = 6,
        Security = 7,
        ProdInfo = 8,
        Ann = 9,
        Normal = 10,
        Notify = 11,
        NotifyListReadAgain = 12,
        PopupInterruption = 13,
        StartUpNoRead = 14,
        PopupBlockingListReadAgain = 15,
        GoogleAnalytics = 16,
        External = 17,
        Client = 18,
    }
}
