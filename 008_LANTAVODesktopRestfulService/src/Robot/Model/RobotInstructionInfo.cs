using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Robot.Model
{
    /// <summary>
    /// 机器管理管理信息类
    /// </summary>
    public class RobotInstructionInfo
    {
        /// <summary>
        /// 当前页码
        /// </summary>
        public int pageNum { get; set; }

        /// <summary>
        /// 页面大小
        /// </summary>
        public int pageSize { get; set; }

        /// <summary>
        /// 查询返回总数
        /// </summary>
        public long total { get; set; }

        /// <summary>
        /// 页码
        /// </summary>
        public int page { get; set; }

        /// <summary>
        /// 常用指令列表
        /// </summary>
        public List<RobotInstructionDetail> list { get; set; }

        /// <summary>
        /// 备用字段
        /// </summary>
        public object extra { get; set; }

        /// <summary>
        /// 是否首页
        /// </summary>
        public bool firstPage { get; set; }

        /// <summary>
        /// 是否尾页
        /// </summary>
        public bool lastPage { get; set; }
    }
}
