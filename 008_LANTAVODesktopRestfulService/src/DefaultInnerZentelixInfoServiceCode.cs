/*
 * Supplies a built-in list of region service codes that
 * InnerZentelixInfoHelper.GetInnerZentelixServiceCode starts from and keeps whenever the server
 * gives no usable reply.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService
{
    /// <summary>
    /// 離线状态助手工具需考虑默认配置
    /// </summary>
    public static class DefaultInnerZentelixInfoServiceCode
    {
        /// <summary>
        /// Builds a new list on each call, so changing one returned list does not affect later
        /// calls. It holds 22 entries: the same five codes for each of TW, MY, TH and VN, and two
        /// of those codes for CN.
        /// </summary>
        public static List<InnerZentelixInfoServiceCode> DefaultZentelixServiceCode()
        {
            // Only serviceCode and serviceRegion are set, so id and sid stay 0 in every entry.
            var list = new List<InnerZentelixInfoServiceCode>() 
            { 
                new InnerZentelixInfoServiceCode(){ serviceCode = "02400000", serviceRegion = "TW"}, 
                new InnerZentelixInfoServiceCode(){ serviceCode = "02100000", serviceRegion = "TW"} ,
                new InnerZentelixInfoServiceCode(){ serviceCode = "61000000", serviceRegion = "TW"}, 
                new InnerZentelixInfoServiceCode(){ serviceCode = "99998888", serviceRegion = "TW"} ,
                new InnerZentelixInfoServiceCode(){ serviceCode = "99990000", serviceRegion = "TW"} ,
                new InnerZentelixInfoServiceCode(){ serviceCode = "02400000", serviceRegion = "MY"}, 
                new InnerZentelixInfoServiceCode(){ serviceCode = "02100000", serviceRegion = "MY"} ,
                new InnerZentelixInfoServiceCode(){ serviceCode = "61000000", serviceRegion = "MY"}, 
                new InnerZentelixInfoServiceCode(){ serviceCode = "99998888", serviceRegion = "MY"} ,
                new InnerZentelixInfoServiceCode(){ serviceCode = "99990000", serviceRegion = "MY"} ,
                new InnerZentelixInfoServiceCode(){ serviceCode = "02400000", serviceRegion = "TH"}, 
                new InnerZentelixInfoServiceCode(){ serviceCode = "02100000", serviceRegion = "TH"} ,
                new InnerZentelixInfoServiceCode(){ serviceCode = "61000000", serviceRegion = "TH"}, 
                new InnerZentelixInfoServiceCode(){ serviceCode = "99998888", serviceRegion = "TH"} ,
                new InnerZentelixInfoServiceCode(){ serviceCode = "99990000", serviceRegion = "TH"} ,
                new InnerZentelixInfoServiceCode(){ serviceCode = "02400000", serviceRegion = "VN"}, 
                new InnerZentelixInfoServiceCode(){ serviceCode = "02100000", serviceRegion = "VN"} ,
                new InnerZentelixInfoServiceCode(){ serviceCode = "61000000", serviceRegion = "VN"}, 
                new InnerZentelixInfoServiceCode(){ serviceCode = "99998888", serviceRegion = "VN"} ,
                new InnerZentelixInfoServiceCode(){ serviceCode = "99990000", serviceRegion = "VN"} ,                             
                new InnerZentelixInfoServiceCode(){ serviceCode = "99998888", serviceRegion = "CN"} ,
                new InnerZentelixInfoServiceCode(){ serviceCode = "99990000", serviceRegion = "CN"} ,                                            
            }; 
            return list;
        }
    }
}
