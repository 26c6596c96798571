// Stand-in for the client-agent library's EsLicense (no registry serves it): the content of eSLicense.xml as the desktop writes it.
// It only carries the fields; nothing here validates or signs a licence.
namespace Zentelix.EsClient.Appilication
{
    public class EsLicense
    {
        public string CustomerID { get; set; }
        public string CustomerName { get; set; }
        public string ServiceCode { get; set; }
        public string EsAccount { get; set; }
        public string RegisterCode { get; set; }
        public string LocalRegisterCode { get; set; }
    }
}
