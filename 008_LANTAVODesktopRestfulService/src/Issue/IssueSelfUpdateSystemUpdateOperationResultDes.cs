namespace LANTAVO.Desktop.RestfulService.Issue
{
    /// <summary>
    /// Issue自助更新
    /// </summary>
    public enum IssueSelfUpdateSystemUpdateOperationResultDes
    {
        /// <summary>
        /// 执行Cmd失败
        /// </summary>
        OPEN_EXE_FAIL,

        /// <summary>
        /// 授权档下载失败
        /// </summary>
        AUTHFILE_DOWNLOAD_FAIL,

        /// <summary>
        /// 更新失败
        /// </summary>
        UPDATE_FAIL,

        /// <summary>
        /// 成功
        /// </summary>
        SUCCESS,

        /// <summary>
        /// 更新成功，必须重启
        /// </summary>
        UPDATE_SUCCESS_MUST_RESTART,

        /// <summary>
        /// 重启失败
        /// </summary>
        RESTART_FAIL,

        /// <summary>
        /// 失效
        /// </summary>
        INVALID,

        /// <summary>
        /// 重启成功，但需要告知客服同意
        /// </summary>
        RESTART_SUCCESS_MUST_AGREE,

        /// <summary>
        /// 同意失败
        /// </summary>
        AGREE_FAIL,

        /// <summary>
        /// SFT地址不存在
        /// </summary>
        SFT_ADDRESS_NOT_EXIST,

        /// <summary>
        /// SFT api无回应
        /// </summary>
        SFT_API_NO_RESPONSE,

        /// <summary>
        /// SFT检测中
        /// </summary>
        SFT_CHECKING,

        /// <summary>
        /// SFT检查通过
        /// </summary>
        SFT_CHECK_PASS,

        /// <summary>
        /// SFT检查被拒
        /// </summary>
        SFT_CHECK_REJECT,

        /// <summary>
        /// 更新成功，需要授权
        /// </summary>
        UPDATE_SUCCESS_MUST_AGREE,

        /// <summary>
        /// sft 申请失败
        /// </summary>
        SFT_APPLY_FAIL
    }
}
