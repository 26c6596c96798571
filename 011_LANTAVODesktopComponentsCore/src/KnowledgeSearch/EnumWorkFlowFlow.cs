namespace LANTAVO.Desktop.Components.Core.KnowledgeSearch
{
    //自定义使用enum类型的进行标识打开模式
    public enum OpenType
    {
        kbindex,//返回知识库树
        kbshare,//返回与我分享
        kbview,//阅读

        kbsearch,//搜索

        kbmylove,//我的收藏
        kcindex,//课程主页
        voteActivity,//投票项目
        CCS,//opened from a link in an ad or a message
        分享,
        查询,
        CallWithTarget,
        OpenNewWindow,
        Home_AnnouncementMoreUrl,
        ByBulletin,
        newWindow,
        knowledgeDetail,
        index,
    }
    /// <summary>
    /// The portal module that a page belongs to.
    /// </summary>
    public enum ModuleType
    {
        kb,//知识库
        issue,//技术论坛
        im,//行业情报
        kc,//课程
        vote,//投票
        SCP,//the client itself
        Search,
        BboardNews,
        Home,
        General,
        Bulletin,
        icdtask,
    }
//            回退或者刷新时，打开类型Key值与传Value值对应说明：
//            kbindex = 0，kbshare = 1，kbview = 2，kbsearch = 3，kbmylove = 4，kcindex = 5，voteActivity = 6.
}
