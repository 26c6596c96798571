/*
 * Response extending ResponseBase that exposes its product settings as a public field initialized
 * to an empty list.
 */
using LANTAVO.Desktop.RestfulService.Account;
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Account
{
    public class ProductSettingResponse : ResponseBase
    {
       public  List<ProductSettingInfo> productSettingInfoList;
        public ProductSettingResponse()
        {
            productSettingInfoList = new List<ProductSettingInfo>();
        }
    }
}
