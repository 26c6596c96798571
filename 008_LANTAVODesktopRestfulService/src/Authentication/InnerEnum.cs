/*
 * Defines numeric result codes, with SUCCESS as zero.
 */
namespace LANTAVO.Desktop.RestfulService.Authentication
{
    public enum InnerEnum
    {
        SUCCESS = 0,
        MAIL_SEND_ERROR = 1,
        SMS_SEND_ERROR = 2,
        INTERNAL_ERROR = 3,
        EXPIRED = 4,
        INVALID_PARAM = 5,
        VERIFY_FAIL = 6,
        USERNAME_DUPLICATED = 7,
        MAIL_DUPLICATED = 8,
        CELLPHONE_DUPLICATED = 9,
        User_Not_Found = 10,
        LICENSE_ERROR = 11,
        UserMail_Empty = 12,
        UserPhone_Empty = 13,
        LOGOUT_ERROR = 14,
        WEIXIN_DUPLICATED = 15,
        WEIXIN_UserInfo_Not_Found = 16,
        User_Not_Bind = 17,
        CustomerService_Not_Found = 18,
        CustomerCode_Null = 19,
        CustomerAP_Not_Found = 20,
        SERVICECODE_ERROR = 21,
        INBLACKLIST_ERROR = 22,
        USERNAMEPASSWORD_ERROR = 23,
        USERDUPLICATELOGIN_ERROR = 24,
        USERDUPLICATELOGIN_WARNING = 25,
        WEIXIN_User = 26,
        ERP_User = 27,
        /// <summary>
        /// Breaks the consecutive run from 0 to 27, so code that compares by number must use 609
        /// for this member. Casting an unlisted integer such as 28 still gives an enum value, but
        /// one with no name.
        /// </summary>
        CURRENT_USER_IS_SERVICECODE_ACCOUNT = 609
    }
}
