using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Robot.Model
{
    /// <summary>
    /// 问题引导的对象
    /// </summary>
    public class RobotQuestionQuideInfo
    {
        /// <summary>
        /// 主键
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// sid
        /// </summary>
        public long sid { get; set; }

        /// <summary>
        /// 业务code
        /// </summary>
        public string businessCode { get; set; }

        /// <summary>
        /// 服务区域
        /// </summary>
        public string serviceRegion { get; set; }

        /// <summary>
        /// 服务区域名称
        /// </summary>
        public string serviceRegionName { get; set; }

        /// <summary>
        /// 产品代码
        /// </summary>
        public string productCode { get; set; }

        /// <summary>
        /// 产品类别
        /// </summary>
        public string productCategory { get; set; }

        /// <summary>
        /// 父类business_code
        /// </summary>
        public string parentBusinessCode { get; set; }

        /// <summary>
        /// 菜单级别
        /// </summary>
        public string level { get; set; }

        /// <summary>
        /// 菜单状态
        /// </summary>
        public string status { get; set; }

        /// <summary>
        /// 点击类型
        /// </summary>
        public string clickType { get; set; }

        /// <summary>
        /// 点击类型
        /// </summary>
        public string clickTypeName { get; set; }


        /// <summary>
        /// 开始日期
        /// </summary>
        public string startDate { get; set; }

        /// <summary>
        /// 截至日期
        /// </summary>
        public string endDate { get; set; }

        /// <summary>
        /// 菜单图片地址
        /// </summary>
        public string imgUrl { get; set; }

        /// <summary>
        /// 菜单名称(中文 简体)
        /// </summary>
        public string nameCN { get; set; }

        /// <summary>
        /// 菜单描述(中文 简体)
        /// </summary>
        public string descCN { get; set; }

        /// <summary>
        /// 菜单名称(中文 繁体）
        /// </summary>
        public string nameTW { get; set; }

        /// <summary>
        /// 菜单描述(中文 繁体）
        /// </summary>
        public string descTW { get; set; }

        /// <summary>
        /// 菜单名称(英语 美国)
        /// </summary>
        public string nameUS { get; set; }

        /// <summary>
        /// 菜单描述(英语 美国）
        /// </summary>
        public string descUS { get; set; }

        /// <summary>
        /// 菜单名称(越南）
        /// </summary>
        public string nameVN { get; set; }

        /// <summary>
        /// 菜单描述(越南）
        /// </summary>
        public string descVN { get; set; }

        /// <summary>
        /// 菜单名称(泰语）
        /// </summary>
        public string nameTH { get; set; }

        /// <summary>
        /// 菜单描述(泰语）
        /// </summary>
        public string descTH { get; set; }

        /// <summary>
        /// 菜单绑定知识编号(中文 繁体）
        /// </summary>
        public string kbIdsTW { get; set; }

        /// <summary>
        /// 菜单绑定知识编号(中文 简体)
        /// </summary>
        public string kbIdsCN { get; set; }

        /// <summary>
        /// 菜单绑定知识编号(英语 美国)
        /// </summary>
        public string kbIdsUS { get; set; }


        /// <summary>
        /// 菜单绑定知识编号(越南)
        /// </summary>
        public string kbIdsVN { get; set; }

        /// <summary>
        /// 菜单绑定知识编号(泰语)
        /// </summary>
        public string kbIdsTH { get; set; }

        /// <summary>
        /// 菜单名称
        /// </summary>
        public string nameShow { get; set; }

        /// <summary>
        /// 菜单描述
        /// </summary>
        public string descShow { get; set; }

        /// <summary>
        /// 菜单绑定知识编号
        /// </summary>
        public string kbIds { get; set; }

        /// <summary>
        /// 语言显示
        /// </summary>
        public string langStr { get; set; }

        /// <summary>
        /// 语言键
        /// </summary>
        public string lang { get; set; }

        /// <summary>
        /// 排序字段
        /// </summary>
        public int sortNo { get; set; }

        /// <summary>
        /// 子菜单
        /// </summary>
        public List<RobotQuestionQuideInfo> children { get; set; }
    }
}
