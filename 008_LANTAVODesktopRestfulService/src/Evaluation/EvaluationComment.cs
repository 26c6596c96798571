/*
 * Models a comment on an evaluated object, and EvaluationComment2 adds the commenter's nickname. A
 * new instance starts with CommentTime set to EsCloudDateTimeService.Instence().Now.
 */
using Newtonsoft.Json;
using LANTAVO.Desktop.Core;
using System;

namespace LANTAVO.Desktop.RestfulService.Evaluation
{
    public class EvaluationComment
    {
        public EvaluationComment()
        {
            CommentTime = EsCloudDateTimeService.Instence().Now;
        }
        public string CommentId { get; set; }
        public int CategoryId { get; set; }
        public string ObjectId { get; set; }
        public string CommentUserId { get; set; }

        /// <summary>
        /// Newtonsoft.Json passes CommentTime through TimeZoneTransferConverter, with the argument
        /// false, whenever it reads or writes this property. If the JSON lacks the property, the
        /// constructor's time remains.
        /// </summary>
        [JsonConverter(typeof(TimeZoneTransferConverter), false)]
        public DateTime CommentTime { get; set; }
        public string CommentContent { get; set; }
        public string ParentId { get; set; }
        public bool IsHidden { get; set; }

        /// <summary>
        /// This is a string here, while EvaluationSummary.__Version__ is a long.
        /// </summary>
        public string __Version__ { get; set; }
    }

    public class EvaluationComment2 : EvaluationComment
    {
        public string CommentUserNickName { get; set; }
    }
}
