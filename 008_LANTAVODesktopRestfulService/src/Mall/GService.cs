/*
 * Minimal service record with an id and a service name, referenced from MyService.
 */
namespace LANTAVO.Desktop.RestfulService.Mall
{
    public class GService
    {
        public int Id { get; set; }

        public string ServiceName { get; set; }
    }
}
