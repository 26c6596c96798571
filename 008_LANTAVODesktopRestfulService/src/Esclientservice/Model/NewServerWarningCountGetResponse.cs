/*
 * Holds the result of GetEarlyWarningByProductCode, which asks for page 1 with size 3. TotalRows
 * is a long, and the page's warnings are in ServerWarningNotificationList, which stays null until
 * set.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Esclientservice.Model
{
    public class NewServerWarningCountGetResponse : ResponseBase
    {
        long totalRows;
        List<WarningNotificationSimpleData> serverWarningNotificationList;

        public long TotalRows
        {
            get
            {
                return totalRows;
            }

            set
            {
                totalRows = value;
            }
        }

        public List<WarningNotificationSimpleData> ServerWarningNotificationList
        {
            get
            {
                return serverWarningNotificationList;
            }

            set
            {
                serverWarningNotificationList = value;
            }
        }
    }
}
