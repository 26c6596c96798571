/*
 * Holds one login or logout entry: user id, device id and the record time, kept as text.
 */
using System;

namespace LANTAVO.Desktop.MessageCenter
{
    /// <summary>
    /// 登入登出紀錄
    /// </summary>
    public class LoginLogoutRecord
    {
        /// <summary>
        /// Lets the record be created empty and filled through the setters.
        /// </summary>
        public LoginLogoutRecord()
        { 
        }

        public LoginLogoutRecord(String userId, String deviceId, String recordTime)
        {
            this.UserId = userId;
            this.DeviceId = deviceId;
            this.RecordTime = recordTime;
        }

        public String UserId { get; set; }
        public String DeviceId { get; set; }
        public String RecordTime { get; set; }
    }
}
