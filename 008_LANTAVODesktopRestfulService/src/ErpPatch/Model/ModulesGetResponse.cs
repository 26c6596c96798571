/*
 * Three-level response model for the module list call. ModulesGetResponse holds ModuleInfo groups,
 * and each group names a category and lists ModuleAbstract entries made of a code and a name.
 * Every property is virtual, so subclasses can override any of them.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.ErpPatch.Model
{
    /// <summary>
    /// 模块信息类
    /// </summary>
    public class ModuleInfo
    {
        private string moduleCategaroy;
        /// <summary>
        /// Neither list is allocated by these classes; both stay null until set.
        /// </summary>
        private List<ModuleAbstract> moduleList;
        /// <summary>
        /// 模块分类（领域）
        /// </summary>
        public virtual string ModuleCategaroy
        {
            get => moduleCategaroy;
            set => moduleCategaroy = value;
        }
        /// <summary>
        /// 模块列表
        /// </summary>
        public virtual List<ModuleAbstract> ModuleList
        {
            get => moduleList;
            set => moduleList = value;
        }
    }

    /// <summary>
    /// 模块摘要类
    /// </summary>
    public class ModuleAbstract
    {
        private string moduleCode;
        private string moduleName;
        /// <summary>
        /// 模块编码
        /// </summary>
        public virtual string ModuleCode
        {
            get => moduleCode;
            set => moduleCode = value;
        }
        /// <summary>
        /// 模块名称
        /// </summary>
        public virtual string ModuleName
        {
            get => moduleName;
            set => moduleName = value;
        }
    }
    /// <summary>
    /// 获取ERP模块列表的API的HttpResponse
    /// </summary>
    public class ModulesGetResponse : ResponseBase
    {
        private List<ModuleInfo> modules;
        /// <summary>
        /// Top-level list of category groups, null until assigned like the nested lists.
        /// </summary>
        public virtual List<ModuleInfo> Modules
        {
            get => modules;
            set => modules = value;
        }
    }


}
