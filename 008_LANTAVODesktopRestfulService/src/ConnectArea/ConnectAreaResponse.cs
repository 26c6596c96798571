/*
 * Response listing connect areas. The constructor starts ConnectAreaInfoList empty, so it is
 * non-null until reassigned.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.ConnectArea
{
    public class ConnectAreaResponse : ResponseBase
    {
        public ConnectAreaResponse()
        {
            ConnectAreaInfoList = new List<ConnectAreaInfo>();
        }
        public List<ConnectAreaInfo> ConnectAreaInfoList { get; set; }
    }
}
