/*
 * Empty type that has only a parameterless constructor and no members.
 */
namespace LANTAVO.Desktop.RestfulService.Announcement.Model
{
    public class AnnouncementAck
    {
        public AnnouncementAck()
        {
        }
    }
}
