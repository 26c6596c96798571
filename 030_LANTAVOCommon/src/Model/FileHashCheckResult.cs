/*
 * Tallies a file hash check over one target: per-file detail entries, counters for each outcome,
 * and derived success flags and summary text. Callers set the counters, and nothing here keeps
 * Total in step with them or with Detail.
 */
using System;
using System.Collections.Generic;

namespace LANTAVO.Common.Model
{
    public class FileHashCheckResult
    {
        public FileHashCheckResult()
        {
            Detail = new List<FileHashCheckResultDetail>();
            SpendTime = new TimeSpan();
        }

        public string Target { get; set; }
        public List<FileHashCheckResultDetail> Detail { get; set; }

        public int PassCount { get; set; }
        public int FixedCount { get; set; }
        public int FixedFailCount { get; set; }
        public int IgnoreCount { get; set; }
        public int DeletedCount { get; set; }
        public int DeletedFailCount { get; set; }
        public int Total { get; set; }
        public TimeSpan SpendTime { get; set; }

        public string Statistics
        {
            get
            {
                // Letters a to h follow in order the pass, fixed, fixed-fail, ignore, deleted,
                // deleted-fail, total and spent-time values.
                return " (a: " + PassCount + " b: " + FixedCount + " c: " + FixedFailCount + " d: " + IgnoreCount +
                       " e: " + DeletedCount + " f: " + DeletedFailCount +
                       " g: " + Total +
                       " h: " + SpendTime + ")";
            }
        }

        public bool IsSuccess
        {
            // Needs at least one counted item and no failed fix or delete; e.g. Total 5 with
            // DeletedFailCount 1 gives false.
            get { return Total > 0 && FixedFailCount + DeletedFailCount == 0; }
        }

        /// <summary>
        /// 修正成功
        /// </summary>
        public bool IsFixedSuccess
        {
            // Adds to IsSuccess the need for at least one fix or delete, so a run where everything
            // simply passed is not a fixed success.
            get { return (Total > 0 && FixedFailCount + DeletedFailCount == 0 && (FixedCount > 0 || DeletedCount > 0)); }
        }
    }

    public class FileHashCheckResultDetail
    {
        public FileHashCheckResultDetail(string filePath)
        {
            FilePath = filePath;
        }

        /// <summary>
        /// f (or 勿忘草色), m (or 紅色)...
        /// </summary>
        public string Status { get; set; }

        public string FilePath { get; set; }

        /// <summary>
        /// Message(任何文字...)
        /// </summary>
        public string Message { get; set; }
    }
}
