/*
 * Holds chat session parameters, such as room, audio, file and product details. It also checks
 * whether a selected user has a file attached.
 */
using System;
namespace LANTAVO.Desktop.Components.IM
{
    public class ParamsContext
    {
        public UserChatRecord StaffRecord { get; set; }
        public bool HasInit { get; set; }
        public bool IsOwner { get; set; }
        public bool IsAudio { get; set; }
        public string RoomId { get; set; }
        public string AudioId { get; set; }
        public string SelectUserId { get; set; }
        public string FileName { get; set; }
        public string MD5 { get; set; }
        public long Length { get; set; }
        public bool IsContactClient { get; set; }
        public string ApplyId { get; set; }

        public string ProductCode { get; set; }
        public string QuestionDescription { get; set; }
        public string ImSource { get; set; }
        public string DmpPlanId { get; set; }
        public string DmpPlanProductCode { get; set; }
        /// <summary>
        /// Counts as complete only when FileName and MD5 are both non-blank and Length is not
        /// exactly zero. For example, FileName "   " gives false, and a negative Length still
        /// passes.
        /// </summary>
        private bool IsNotEmpty()
        {
            if (string.IsNullOrEmpty(this.FileName) || string.IsNullOrEmpty(this.FileName.Trim()))
            {
                return false;
            }
            else if (string.IsNullOrEmpty(this.MD5) || string.IsNullOrEmpty(this.MD5.Trim()))
            {
                return false;
            }
            else if (this.Length == 0)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Uses ordinal string equality on SelectUserId, so two nulls also match. It is true only
        /// when that match is paired with complete file data.
        /// </summary>
        public bool isHas(string userId)
        {
            if (this.SelectUserId == userId && this.IsNotEmpty())
            {
                return true;
            }
            return false;
        }
    }
}
