/*
 * Response model for remote-session data. Besides the ResponseBase fields, it carries a summary of
 * remote sessions (a count and a duration) and the user's id and name. Each property is a get/set
 * over a private backing field with no checks. The two properties on RemoteResponse are virtual,
 * so a derived class can override them.
 */
namespace LANTAVO.Desktop.RestfulService.Remote.Model {
    public class RemoteResponse:ResponseBase
    {
        private SummaryInfo summaryInfo;
        private UserPersonalInfo userPersonalInfo;
        public virtual SummaryInfo SummaryInfo
        {
            get { return summaryInfo;}
            set { summaryInfo = value; }
        }
        public virtual UserPersonalInfo UserPersonalInfo
        {
            get { return userPersonalInfo; }
            set { userPersonalInfo = value; }
        }
    }

    public class SummaryInfo
    {
        private int remoteNum;

        /// <summary>
        /// The duration is a double while the count is an int; both stay 0 unless set.
        /// </summary>
        private double remoteDuration;

        public int RemoteNum
        {
            get { return remoteNum; }
            set { remoteNum = value; }
        }
        public double RemoteDuration
        {
            get { return remoteDuration; }
            set { remoteDuration = value; }
        }
    }

    public class UserPersonalInfo
    {
        private string userId;
        private string name;

        public string UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
    }
}
