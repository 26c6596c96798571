/*
 * Response model for the released-patch query of one module. ReleasedPatchGetResponse names the
 * module and lists ReleasedPatch entries. Each entry describes one update program: patch id, code,
 * name, version, latest release text, release time, relative directory and issue order.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.ErpPatch.Model
{
    /// <summary>
    /// 查询发布成功的资料列表的API HttpResponse
    /// </summary>
    public class ReleasedPatchGetResponse : ResponseBase
    {
        private string moduleCode;
        /// <summary>
        /// 模块编号
        /// </summary>
        public string ModuleCode
        {
            get => moduleCode;
            set => moduleCode = value;
        }
        /// <summary>
        /// Null until assigned; no empty list is created here.
        /// </summary>
        private List<ReleasedPatch> releasedPatchs;
        /// <summary>
        /// 已发布的补丁列表
        /// </summary>
        public List<ReleasedPatch> ReleasedPatchs
        {
            get => releasedPatchs;
            set => releasedPatchs = value;
        }
    }
    /// <summary>
    /// 此模块内含有的补丁释出信息
    /// </summary>
    public class ReleasedPatch
    {
        /// <summary>
        /// Links the entry to a patch package. The same id also appears as PatchId in ReleaseRecord
        /// and as LatestPatchId in LatestPatchGetResponse.
        /// </summary>
        private int patchId;
        /// <summary>
        /// 补丁包ID
        /// </summary>
        public int PatchId
        {
            get => patchId;
            set => patchId = value;
        }

        private string programCode;
        /// <summary>
        /// 更新程序代号
        /// </summary>
        public string ProgramCode
        {
            get => programCode;
            set => programCode = value;
        }

        private string programName;
        /// <summary>
        /// 补丁名字
        /// </summary>
        public string ProgramName
        {
            get => programName;
            set => programName = value;
        }

        private string programVersion;
        /// <summary>
        /// 补丁程序版本
        /// </summary>
        public string ProgramVersion
        {
            get => programVersion;
            set => programVersion = value;
        }

        private string latestReleaseDesc;
        /// <summary>
        /// 最近发布描述
        /// </summary>
        public string LatestReleaseDesc
        {
            get => latestReleaseDesc;
            set => latestReleaseDesc = value;
        }

        /// <summary>
        /// Stored as plain text with no time-zone converter, the same as ReleaseRecord.ReleaseTime.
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

        /// <summary>
        /// Stored exactly as received; this class does no path joining or normalising.
        /// </summary>
        private string relativeDirectory;
        /// <summary>
        /// 补丁路径
        /// </summary>
        public string RelativeDirectory
        {
            get => relativeDirectory;
            set => relativeDirectory = value;
        }

        /// <summary>
        /// Written on one line but backed by a field like the other properties; as an int, it reads
        /// as 0 when unset.
        /// </summary>
        private int issueSort;
        /// <summary>
        /// 发布次序
        /// </summary>
        public int IssueSort { get => issueSort; set => issueSort = value; }
    }
}
