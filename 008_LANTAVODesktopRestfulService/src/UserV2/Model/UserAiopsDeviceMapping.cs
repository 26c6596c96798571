/*
 * Maps a user-to-device record for JSON, with explicit lowercase names for the core fields and
 * default names for the rest. It also carries two display-only values left out of JSON. Only
 * OpenfireStatusDisplayName raises PropertyChanged, so bindings update for that property alone.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace LANTAVO.Desktop.RestfulService.UserV2.Model
{
    public class UserAiopsDeviceMapping : INotifyPropertyChanged
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("eid")]
        public long Eid { get; set; }

        [JsonProperty("serviceCode")]
        public string ServiceCode { get; set; }

        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("machineName")]
        public string MachineName { get; set; }

        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("isNobody")]
        public bool IsNobody { get; set; }

        [JsonProperty("scpLastLoginTime")]
        public string ScpLastLoginTime { get; set; }

        /// <summary>
        /// These properties have no JsonProperty attribute, so Newtonsoft uses their own names,
        /// such as "UserAccount", as the JSON keys.
        /// </summary>
        public string UserAccount { get; set; }
        public string UserName { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string DeviceName { get; set; }
        public string Platform { get; set; }
        public string IpAddress { get; set; }
        public string PlacementPoint { get; set; }
        public string Remark { get; set; }
        public string OpenfireStatus { get; set; }

        [JsonIgnore]
        public string OpenfireStatusDisplayName
        {
            get
            {
                return _openfireStatusDisplayName;
            }

            set
            {
                // Assigning the same value again raises no event.
                if (_openfireStatusDisplayName != value)
                {
                    _openfireStatusDisplayName = value;
                    // PropertyChanged is null when nothing has subscribed, so the check avoids
                    // invoking a null delegate.
                    if (null != PropertyChanged)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("OpenfireStatusDisplayName"));
                    }
                }
            }
        }
        private string _openfireStatusDisplayName;

        /// <summary>
        /// Excluded from JSON and set by the caller; the setter raises no PropertyChanged.
        /// </summary>
        [JsonIgnore]
        public bool IsOdd { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public UserAiopsDeviceMapping()
        {
        }

        /// <summary>
        /// Sets the six core fields; Id stays 0 and the other properties stay null.
        /// </summary>
        public UserAiopsDeviceMapping(long eid, string serviceCode, string deviceId, string machineName, string userId, bool isNobody)
            : this()
        {
            this.Eid = eid;
            this.ServiceCode = serviceCode;
            this.DeviceId = deviceId;
            this.MachineName = machineName;
            this.UserId = userId;
            this.IsNobody = isNobody;
        }
    }
}
