// Stand-in for the client-agent library's EsClientConfig (no registry serves it): the content of eSClient.cfg, written and read as XML.
using System.Collections.ObjectModel;

namespace Zentelix.EsClient.Appilication
{
    public class EsClientConfig
    {
        public EsClientConfig()
        {
            CurrentProducts = new Collection<CurrentProduct>();
        }

        public bool IsSettingCenter { get; set; }
        public string SettingCenterAddress { get; set; }
        public string PlacementPoint { get; set; }
        public CustomerAgreementState CustomerAgreementState { get; set; }
        public string ProxyType { get; set; }
        public string ProxyAddress { get; set; }
        public string ProxyPort { get; set; }
        public string ProxyUser { get; set; }
        public string ProxyPwd { get; set; }
        public string ProxyDomain { get; set; }
        public Collection<CurrentProduct> CurrentProducts { get; set; }
    }

    /// <summary>A product the client agent serves on this machine, with the server roles it has here.</summary>
    public class CurrentProduct
    {
        public CurrentProduct()
        {
            ServerRoles = new Collection<string>();
        }

        public string CustomerCode { get; set; }
        public string ProductCode { get; set; }
        public string ErpInstallPath { get; set; }
        public Collection<string> ServerRoles { get; set; }
    }
}
