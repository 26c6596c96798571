/*
 * Response extending ResponseBase that carries a list of ContractPurchaseInfo entries.
 */
namespace LANTAVO.Desktop.RestfulService.Account
{
    public class ContractPurchaseInfoGetResponse : ResponseBase
    {
        private System.Collections.Generic.List<ContractPurchaseInfo> contractPurchaseInfos;

        /// <summary>
        /// The list starts empty, so a response with no entries reads as Count 0. The setter can
        /// still replace it with null.
        /// </summary>
        public ContractPurchaseInfoGetResponse()
        {
            this.contractPurchaseInfos = new System.Collections.Generic.List<ContractPurchaseInfo>();
        }

        public virtual System.Collections.Generic.List<ContractPurchaseInfo> ContractPurchaseInfos
        {
            get { return this.contractPurchaseInfos; }
            set { this.contractPurchaseInfos = value; }
        }
    }
}
