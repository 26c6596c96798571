/*
 * Wraps the satisfaction-link details returned by GetEvaluationLinkInfo; isEvaluated is a bool and
 * stays false until it is set.
 */
namespace LANTAVO.Desktop.RestfulService.Evaluation.Model
{
    public class SatisfyEvaluateData
    {
        public string userId { get; set; }
        public string crmId { get; set; }
        public string serviceCode { get; set; }
        public string rendnum { get; set; }
        public string mainkey { get; set; }
        public bool isEvaluated { get; set; }        
    }

    public class SatisfyEvaluateLinkInfoResponse : ResponseBase
    {
        public SatisfyEvaluateData SatisfyEvaluateData { get; set; }        
    }
}
