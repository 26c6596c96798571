using System;
using Newtonsoft.Json;

namespace LANTAVO.Desktop.RestfulService.StreamReply.Model
{
    /// <summary>
    /// Parsed from each stream event's data. Only Action is read by the service, where "answer"
    /// means an answer arrived.
    /// </summary>
    public class StreamDataVO
    {
        /// <summary>
        /// action
        /// </summary>
        [JsonProperty("action")]
        public string Action { get; set; }

        /// <summary>
        /// blockId
        /// </summary>
        [JsonProperty("blockId")]
        public string BlockId { get; set; }

        /// <summary>
        /// message
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// messageSource
        /// </summary>
        [JsonProperty("messageSource")]
        public string MessageSource { get; set; }

        /// <summary>
        /// nodeId
        /// </summary>
        [JsonProperty("nodeId")]
        public string NodeId { get; set; }

        /// <summary>
        /// sessionId
        /// </summary>
        [JsonProperty("sessionId")]
        public string SessionId { get; set; }

        /// <summary>
        /// status
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
