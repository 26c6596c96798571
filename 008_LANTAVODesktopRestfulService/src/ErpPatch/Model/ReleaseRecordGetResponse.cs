/*
 * Response model for the release record call. ReleaseRecordGetResponse wraps a list of
 * ReleaseRecord entries, each with patch id, issue order, version, description and release time.
 * LatestPatchGetResponse reuses ReleaseRecord for its own record list.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.ErpPatch.Model
{
    /// <summary>
    /// 获取发布记录API HttpResponse
    /// </summary>
    public class ReleaseRecordGetResponse : ResponseBase
    {
        /// <summary>
        /// Null until assigned; the class does not allocate an empty list.
        /// </summary>
        private List<ReleaseRecord> releaseRecords;
        /// <summary>
        /// 发布信息
        /// </summary>
        public List<ReleaseRecord> ReleaseRecords
        {
            get => releaseRecords;
            set => releaseRecords = value;
        }
    }
    /// <summary>
    /// 发布记录
    /// </summary>
    public class ReleaseRecord
    {
        private int patchId;
        /// <summary>
        /// 补丁包ID
        /// </summary>
        public int PatchId
        {
            get => patchId;
            set => patchId = value;
        }
        /// <summary>
        /// Issue order of this release; as an int, an unset value reads as 0.
        /// </summary>
        private int issueSort;
        /// <summary>
        /// 发布次序
        /// </summary>
        public int IssueSort
        {
            get => issueSort;
            set => issueSort = value;
        }
        private string releaseVersion;
        /// <summary>
        /// 发布版本
        /// </summary>
        public string ReleaseVersion
        {
            get => releaseVersion;
            set => releaseVersion = value;
        }
        private string releaseDescription;
        /// <summary>
        /// 发布描述
        /// </summary>
        public string ReleaseDescription
        {
            get => releaseDescription;
            set => releaseDescription = value;
        }
        /// <summary>
        /// Release time is kept as raw text, without the TimeZoneTransferConverter that other
        /// models in this library attach to their time properties.
        /// </summary>
        private string releaseTime;
        /// <summary>
        /// 发布时间
        /// </summary>
        public string ReleaseTime
        {
            get => releaseTime;
            set => releaseTime = value;
        }
    }
}
