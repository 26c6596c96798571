namespace LANTAVO.Desktop.RestfulService.Authentication
{
    /// <summary>
    /// ESCloud授权返回
    /// </summary>
    public class ESCloudAuthorizeResponse : ResponseBase
    {
    }
}
