/*
 * Contract that returns folder paths as strings, with one getter for each kind of stored content.
 */
namespace LANTAVO.Desktop.Core.Services.Folder
{
    public interface IFolderService
    {
        string GetCacheFolder();
        string GetImageFolder();
        string GetHeadImageFolder();
        string GetDataFolder();
        string GetIMImageFolder();
        string GetCookieFolder();
    }
}
