/*
 * Response model for the latest-patch call. It names an update package by code and name and
 * carries its newest patch id, base version and update count. It also holds a list of the same
 * ReleaseRecord type that the release-record call returns.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.ErpPatch.Model
{
    /// <summary>
    /// 获取更新包及最近发布记录API HttpResponse
    /// </summary>
    public class LatestPatchGetResponse: ResponseBase
    {
        private string programCode;
        /// <summary>
        /// 更新包编号
        /// </summary>
        public string ProgramCode
        {
            get => programCode;
            set => programCode = value;
        }

        private string programName;
        /// <summary>
        /// 更新包名称
        /// </summary>
        public string ProgramName
        {
            get => programName;
            set => programName = value;
        }
        /// <summary>
        /// An int, so it reads as 0 when never assigned.
        /// </summary>
        private int latestPatchId;
        /// <summary>
        /// 最新的PatchID
        /// </summary>
        public int LatestPatchId
        {
            get => latestPatchId;
            set => latestPatchId = value;
        }

        private string baseVersion;
        /// <summary>
        /// 基准版本
        /// </summary>
        public string BaseVersion
        {
            get => baseVersion;
            set => baseVersion = value;
        }
        private int updateNum;
        /// <summary>
        /// 更新次数
        /// </summary>
        public int UpdateNum
        {
            get => updateNum;
            set => updateNum = value;
        }
        /// <summary>
        /// Null until assigned, because nothing here creates an empty list, so callers need to
        /// check before iterating.
        /// </summary>
        private List<ReleaseRecord> releaseRecords;
        /// <summary>
        /// 发布记录列表
        /// </summary>
        public List<ReleaseRecord> ReleaseRecords
        {
            get => releaseRecords;
            set => releaseRecords = value;
        }
    }
}
