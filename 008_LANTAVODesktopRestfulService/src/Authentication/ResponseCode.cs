/*
 * Emulates an enum of login and account result codes, where each static instance wraps one
 * InnerEnum value plus display settings. The static constructor indexes every instance by numeric
 * Index and by name. Callers turn a server code string into a ResponseCode through
 * TryFindResponseCode, or straight into a message through GetMsg. Msg and Title are not stored
 * text but resource keys, looked up in the current WPF application's resources on every read, so
 * they depend on Application.Current and its loaded dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace LANTAVO.Desktop.RestfulService.Authentication
{
    public sealed class ResponseCode
    {
        /// <summary>
        /// SUCCESS is the only code that hides its message (needShowMessage false), and it sets
        /// IsContinue true, as USERDUPLICATELOGIN_WARNING also does. Every other code uses the
        /// constructor defaults: ErrorTitle title, Hand image, IsContinue false and message shown.
        /// </summary>
        public static readonly ResponseCode SUCCESS = new ResponseCode(InnerEnum.SUCCESS, null, "SUCCESS", MessageBoxImage.Information, true, false);

        public static readonly ResponseCode MAIL_SEND_ERROR = new ResponseCode(InnerEnum.MAIL_SEND_ERROR);

        public static readonly ResponseCode SMS_SEND_ERROR = new ResponseCode(InnerEnum.SMS_SEND_ERROR);

        public static readonly ResponseCode INTERNAL_ERROR = new ResponseCode(InnerEnum.INTERNAL_ERROR);

        public static readonly ResponseCode EXPIRED = new ResponseCode(InnerEnum.EXPIRED);

        public static readonly ResponseCode INVALID_PARAM = new ResponseCode(InnerEnum.INVALID_PARAM);

        public static readonly ResponseCode VERIFY_FAIL = new ResponseCode(InnerEnum.VERIFY_FAIL);

        public static readonly ResponseCode USERNAME_DUPLICATED = new ResponseCode(InnerEnum.USERNAME_DUPLICATED);

        public static readonly ResponseCode MAIL_DUPLICATED = new ResponseCode(InnerEnum.MAIL_DUPLICATED);

        public static readonly ResponseCode CELLPHONE_DUPLICATED = new ResponseCode(InnerEnum.CELLPHONE_DUPLICATED);

        public static readonly ResponseCode User_Not_Found = new ResponseCode(InnerEnum.User_Not_Found);

        public static readonly ResponseCode LICENSE_ERROR = new ResponseCode(InnerEnum.LICENSE_ERROR);

        public static readonly ResponseCode UserMail_Empty = new ResponseCode(InnerEnum.UserMail_Empty);

        public static readonly ResponseCode UserPhone_Empty = new ResponseCode(InnerEnum.UserPhone_Empty);

        public static readonly ResponseCode LOGOUT_ERROR = new ResponseCode(InnerEnum.LOGOUT_ERROR);

        public static readonly ResponseCode WEIXIN_DUPLICATED = new ResponseCode(InnerEnum.WEIXIN_DUPLICATED);

        public static readonly ResponseCode WEIXIN_UserInfo_Not_Found = new ResponseCode(InnerEnum.WEIXIN_UserInfo_Not_Found);

        public static readonly ResponseCode User_Not_Bind = new ResponseCode(InnerEnum.User_Not_Bind);

        public static readonly ResponseCode CustomerService_Not_Found = new ResponseCode(InnerEnum.CustomerService_Not_Found);

        public static readonly ResponseCode CustomerCode_Null = new ResponseCode(InnerEnum.CustomerCode_Null);

        public static readonly ResponseCode CustomerAP_Not_Found = new ResponseCode(InnerEnum.CustomerAP_Not_Found);
        public static readonly ResponseCode SERVICECODE_ERROR = new ResponseCode(InnerEnum.SERVICECODE_ERROR);

        public static readonly ResponseCode INBLACKLIST_ERROR = new ResponseCode(InnerEnum.INBLACKLIST_ERROR);

        public static readonly ResponseCode USERNAMEPASSWORD_ERROR = new ResponseCode(InnerEnum.USERNAMEPASSWORD_ERROR);

        public static readonly ResponseCode USERDUPLICATELOGIN_ERROR = new ResponseCode(InnerEnum.USERDUPLICATELOGIN_ERROR);

        public static readonly ResponseCode USERDUPLICATELOGIN_WARNING = new ResponseCode(InnerEnum.USERDUPLICATELOGIN_WARNING, null, "Warning", MessageBoxImage.Exclamation, true);
        public static readonly ResponseCode WEIXIN_User = new ResponseCode(InnerEnum.WEIXIN_User);
        public static readonly ResponseCode ERP_User = new ResponseCode(InnerEnum.ERP_User);
        public static readonly ResponseCode CURRENT_USER_IS_SERVICECODE_ACCOUNT = new ResponseCode(InnerEnum.CURRENT_USER_IS_SERVICECODE_ACCOUNT);

        private static readonly Dictionary<int, ResponseCode> _indexDic;

        private static readonly Dictionary<string, ResponseCode> _nameDic;

        /// <summary>
        /// C# runs the static field initializers above before this body, so every AddDic call sees
        /// a constructed instance. A new code needs both a field and an AddDic line here, or the
        /// lookups will not find it.
        /// </summary>
        static ResponseCode()
        {
            // Enum.GetValues only sizes the tables; the entries still come from the explicit
            // AddDic calls below.
            Array array = Enum.GetValues(typeof(InnerEnum));
            _nameDic = new Dictionary<string, ResponseCode>(array.Length);
            _indexDic = new Dictionary<int, ResponseCode>(array.Length);
            AddDic(SUCCESS);
            AddDic(MAIL_SEND_ERROR);
            AddDic(SMS_SEND_ERROR);
            AddDic(INTERNAL_ERROR);
            AddDic(EXPIRED);
            AddDic(INVALID_PARAM);
            AddDic(VERIFY_FAIL);
            AddDic(USERNAME_DUPLICATED);
            AddDic(MAIL_DUPLICATED);
            AddDic(CELLPHONE_DUPLICATED);
            AddDic(User_Not_Found);
            AddDic(LICENSE_ERROR);
            AddDic(UserMail_Empty);
            AddDic(UserPhone_Empty);
            AddDic(LOGOUT_ERROR);
            AddDic(WEIXIN_DUPLICATED);
            AddDic(WEIXIN_UserInfo_Not_Found);
            AddDic(User_Not_Bind);
            AddDic(CustomerService_Not_Found);
            AddDic(CustomerCode_Null);
            AddDic(CustomerAP_Not_Found);
            AddDic(SERVICECODE_ERROR);
            AddDic(INBLACKLIST_ERROR);
            AddDic(USERNAMEPASSWORD_ERROR);
            AddDic(USERDUPLICATELOGIN_ERROR);
            AddDic(USERDUPLICATELOGIN_WARNING);
            AddDic(WEIXIN_User);
            AddDic(ERP_User);
            AddDic(CURRENT_USER_IS_SERVICECODE_ACCOUNT);
        }

        /// <summary>
        /// msgKey falls back to the enum member name when blank, so for example EXPIRED reads its
        /// message from the resource key EXPIRED. Index is the enum's integer value.
        /// </summary>
        private ResponseCode(InnerEnum innerEnum, string msgKey = null, string titleKey = "ErrorTitle", MessageBoxImage msgImage = MessageBoxImage.Hand, bool isContinue = false, bool needShowMessage = true)
        {
            string name = innerEnum.ToString("G");
            if (string.IsNullOrWhiteSpace(msgKey))
            {
                msgKey = name;
            }
            MsgImage = msgImage;
            MsgKey = msgKey;
            TitleKey = titleKey;
            Index = (int)innerEnum;
            Name = name;
            InnerEnumValue = innerEnum;
            IsContinue = isContinue;
            NeedShowMessage = needShowMessage;
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated Index or Name, so two instances sharing an InnerEnum
        /// value would make the type initializer throw on every later use of the class.
        /// </summary>
        private static void AddDic(ResponseCode responseCode)
        {
            _indexDic.Add(responseCode.Index, responseCode);
            _nameDic.Add(responseCode.Name, responseCode);
        }

        public int Index { get; private set; }

        public InnerEnum InnerEnumValue { get; private set; }

        public bool IsContinue { get; private set; }

        public string Msg => GetMultiLanguage(MsgKey);

        public string Title => GetMultiLanguage(TitleKey);

        private string MsgKey { get; set; }

        private string TitleKey { get; set; }

        public MessageBoxImage MsgImage { get; private set; }

        public string Name { get; private set; }

        public bool NeedShowMessage { get; private set; }

        /// <summary>
        /// Returns an empty string for a blank or non-numeric code or an unknown index; here codes
        /// are matched only by number, never by name.
        /// </summary>
        public static string GetMsg(string code)
        {
            if (string.IsNullOrWhiteSpace(code) || _indexDic == null)
            {
                return string.Empty;
            }
            int key;
            if (!int.TryParse(code, out key))
            {
                return string.Empty;
            }
            if (_indexDic.TryGetValue(key, out var value))
            {
                return value.Msg;
            }
            return string.Empty;
        }

        private string GetMultiLanguage(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return string.Empty;
            }
            
            if (System.Windows.Application.Current == null)
            {
                return string.Empty;
            }

            // TryFindResource yields null when the key is missing, and the as-cast yields null for
            // a non-string resource, so Msg or Title can be null as well as empty.
            return System.Windows.Application.Current.TryFindResource(key) as string;
        }

        /// <summary>
        /// Emits the numeric index, so TryFindResponseCode(code.ToString()) resolves back to the
        /// same instance through the index path.
        /// </summary>
        public override string ToString()
        {
            return Index.ToString();
        }

        /// <summary>
        /// Tries the exact, case-sensitive name first and then the string parsed as an integer
        /// index. For example, "EXPIRED" matches by name, while "expired" fails both checks and
        /// sets responseCode to null.
        /// </summary>
        public static bool TryFindResponseCode(string nameOrIndex, out ResponseCode responseCode)
        {
            if (!string.IsNullOrWhiteSpace(nameOrIndex))
            {
                if (_nameDic != null && _nameDic.TryGetValue(nameOrIndex, out responseCode))
                {
                    return true;
                }
                if (_indexDic != null && int.TryParse(nameOrIndex, out var key) && _indexDic.TryGetValue(key, out responseCode))
                {
                    return true;
                }
            }
            responseCode = null;
            return false;
        }
    }
}
