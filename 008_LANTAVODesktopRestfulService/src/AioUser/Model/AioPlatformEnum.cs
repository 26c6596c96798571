namespace LANTAVO.Desktop.RestfulService.AioUser.Model
{
    /// <summary>
    /// Values are numbered explicitly. Renumbering changes what DoEsIamUserLogin receives for the
    /// same name.
    /// </summary>
    public enum AioPlatformEnum
    {
        SSM = 0,//AIO物流网 PC
        EASY_TALK = 1,//AIO客户端易客 PC
        SCB_DT = 2,//AIO服务中台-大V
        SCB_WEB = 3,//AIO服务中台-其他角色
        SCB_APP_A1 = 4,//AIO服务中台-A1
        SCB_WEB_A1 = 5,//AIO服务中台Web-A1
        THIRDPARTY_CUSTOMER = 6,//AIO三方客户
        THIRDPARTY_CUSTOMERSERVICE = 7,//AIO三方客服
        AIOPSKIT = 8,//AIOPSkit监控Web端
        AIOSSM = 9,//AIOSSM APP端
        AIO_MIS_SSM = 10,//AIO MIS  SSM
    }
}
