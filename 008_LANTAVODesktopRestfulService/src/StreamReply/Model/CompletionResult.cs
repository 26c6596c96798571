namespace LANTAVO.Desktop.RestfulService.StreamReply.Model
{
    /// <summary>
    /// Outcome passed to onCompleted. Cancel is Success=true with CancelQuery=true, and a failure
    /// has Success=false with text in Error.
    /// </summary>
    public class CompletionResult
    {
        /// <summary>
        /// success
        /// </summary>
        public bool Success { get; set; }
        /// <summary>
        /// error
        /// </summary>
        public string Error { get; set; }
        /// <summary>
        /// IsCloseLoading
        /// </summary>
        public bool IsCloseLoading { get; set; }
        /// <summary>
        /// CancelQuery
        /// </summary>
        public bool CancelQuery { get; set; }
        /// <summary>
        /// ResultContent
        /// </summary>
        public string ResultContent { get; set; }
        /// <summary>
        /// KbStr
        /// </summary>
        public string KbStr { get; set; }
    }
}
