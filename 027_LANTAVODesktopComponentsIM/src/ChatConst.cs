/*
 * Holds chat state as static members shared by the whole process: the signed-in user and session
 * key, staff and robot-service flags, a lazily built DocumentManager and four concurrent lookup
 * caches keyed by string. There are no instance members, so all readers see one copy and any
 * assignment is visible everywhere at once. CurrentUser has to be assigned before DocumentManager
 * is first read or GetScope is called, because both read from it. The static constructor creates
 * each cache dictionary before any code can use it.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Document.Implement;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Robot.Model;


namespace LANTAVO.Desktop.Components.IM
{
    public class ChatConst
    {
        public const string DOC_TAB = "Document";
        public const string REMOTE_TAB = "Remote";
        public const string AUDIO_TAB = "Audio";
        public const string HISTORY_TAB = "History";
        public const string INTRODUCTION_TAB = "Introduction";
        public const string ADINFO_TAB = "AdInfo";
        public const string PHRASE_TAB = "Phrase";

        //是否為客服人員
        private static bool currentUserIsStaff = false;
        /// <summary>
        /// Backing store for DocumentManager; it stays null until the getter first runs or the
        /// setter assigns it.
        /// </summary>
        private static DocumentManager documentManager = null;

        /// <summary>
        /// Plain wrapper over currentUserIsStaff, which starts as false until something sets it.
        /// </summary>
        public static bool CurrentUserIsStaff
        {
            get { return ChatConst.currentUserIsStaff; }
            set { ChatConst.currentUserIsStaff = value; }
        }

        public static bool CurrentUserIsStaffSupervisor { get; set; }

        public static string SessionKey { get; set; }
        public static StaffUserInfo StaffUserInfo { get; set; }
        public static UserSession CurrentUser { get; set; }

        public static DocumentManager DocumentManager
        {
            get
            {
                // Built once from the current user's id, access token and service region. Later
                // changes to CurrentUser do not rebuild it, but assigning null through the setter
                // makes the next read build a fresh one.
                if (documentManager == null)
                {
                    documentManager = new DocumentManager(CurrentUser.UserId, CurrentUser.AccessToken, CurrentUser.ServiceRegion);
                }
                return documentManager;
            }
            set
            {
                ChatConst.documentManager = value;
            }
        }

        //是否顯示智能助理客服
        public static bool IsShowRobot { get; set; }
        //是否有智能助理客服
        public static bool HasRobot { get; set; }
        //是否有特約客服
        public static bool HasOwnerService { get; set; }
        //開啟聊天室時位登入客服原始客服工號
        public static StaffUserInfo OriginalStaffUserInfo { get; set; }
        //當下選擇的客服
        public static StaffUserInfo OwnerServiceStaffUserInfo { get; set; }
        //是否有文字服務
        public static bool HasTextService { get; set; }
        //客戶E-lerning學習網名稱
        public static string ELerningName { get; set; }
        /// <summary>
        /// Derived from ELerningName: true only when the name has a non-whitespace character, so
        /// null, empty or "  " all give false.
        /// </summary>
        public static bool HasELerning
        {
            get
            {
                return !string.IsNullOrWhiteSpace(ELerningName);
            }
        }
        //是否為客戶機器人白名單客戶
        public static bool IsRobotWhitelist { get; set; }
        //是否為新機器可以互動
        public static bool isNewRobotService { get; set; }

        //是否2.0 聊天室 可上傳文件的聊天 機器人
        public static bool isChatFileRobot { get; set; }
        //是否是新的深耕ai 機器人（訂閱 部分產品可用）
        public static bool isIndepthAiRobot { get; set; }
        //智能助理是否可以超過三題跳轉客服  
        public static bool isMergeSmartIssue { get; set; }
        //智能助理跳轉轉接客服的詢問次數
        public static int turnChatServiceCount { get; set; }
        //轉接客服的關鍵字
        public static List<RobotTurnServiceKeywordInfo> turnChatServiceKeyWords { get; set; }
        //客服組
        public static List<ServiceGroup_PromptSetting> serviceGroupPromptSetting { get; set; }
        //是否訂閱 DMP 方案
        public static bool IsDmpPlan { get; set; }

        //條件篩選
        public static string GetScope()
        {
            // Reads through CurrentUser, CustomerBasicInfo and ProductInfo, so all three must be
            // populated before this is called.
            var productCode = CurrentUser.CustomerBasicInfo.ProductInfo.ProductCode;

            if (productCode == "02")
                return "service.zentelix.example/response_service/02";

            if (productCode == "10")
                return "service.zentelix.example/response_service/10";

            // Two product codes share one scope here: both "61" and "POS" resolve to the 61 scope.
            if (productCode == "61" || productCode == "POS")
                return "service.zentelix.example/response_service/61";

            if (productCode == "HR")
                return "service.zentelix.example/response_service/HR";

            // The comparison is exact and case-sensitive, so "ELN" matches but "eln" does not;
            // this code maps to a scope ending in EL rather than ELN.
            if (productCode == "ELN")
                return "service.zentelix.example/response_service/EL";

            // Any product code not listed above, including null, yields an empty scope.
            return "";

        }

        /// <summary>
        /// Runs once before the type is first used and gives each cache an empty
        /// ConcurrentDictionary, so callers can add or look up entries without null checks unless a
        /// setter later replaces a cache.
        /// </summary>
        static ChatConst()
        {
            CacheIssueClassificationList = new ConcurrentDictionary<string, List<IssueClassificationData>>();
            CacheErpSystemCodeList = new ConcurrentDictionary<string, List<ErpSystemCodeData>>();
            CacheErpProgramList = new ConcurrentDictionary<string, List<ErpProgramData>>();
            CacheAiEvaluateTypeList = new ConcurrentDictionary<string, List<AiEvaluateTypeData>>();
        }


        //詢問分類/ 技術問題類別
        public static ConcurrentDictionary<string, List<IssueClassificationData>> CacheIssueClassificationList { get; set; }

        //1022029 需求：issue 回報 使用者須選取所用的產品名稱
        public static ConcurrentDictionary<string, List<ErpSystemCodeData>> CacheErpSystemCodeList { get; set; }

        //1022029 需求：issue 回報 使用者須選取所用的程式名稱
        public static ConcurrentDictionary<string, List<ErpProgramData>> CacheErpProgramList { get; set; }

        //AI 評價類別
        public static ConcurrentDictionary<string, List<AiEvaluateTypeData>> CacheAiEvaluateTypeList { get; set; }


    }
}
