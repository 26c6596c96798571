// Stand-in for the client-agent library's CustomerAgreementState (no registry serves it): the customer's agreement flags kept in eSClient.cfg.
namespace Zentelix.EsClient.Appilication
{
    public class CustomerAgreementState
    {
        public bool Registered { get; set; }
        public bool Actived { get; set; }
        public bool AgreeToUxImproving { get; set; }
        public bool AgreeToE10Examination { get; set; }
        public bool AgreeToTMS { get; set; }
    }
}
