/*
 * Exposes the MainWindow that hosts a page, so the page can use it as an owner.
 */
namespace LANTAVO.Desktop.Client.TelbeRa
{
    public interface ISupportParent
    {
        MainWindow ParentWindow { get; set; }
    }
}
