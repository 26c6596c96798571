namespace LANTAVO.Desktop.RestfulService.Robot.Model
{
    /// <summary>
    /// 机器管理管理对象类
    /// </summary>
    public class RobotInstructionDetail
    {
        /// <summary>
        /// 主键,唯一标识
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 常用指令编码
        /// </summary>
        public string num { get; set; }

        /// <summary>
        /// 指令关键字
        /// </summary>
        public string keyWord { get; set; }

        /// <summary>
        /// 产品code
        /// </summary>
        public string productCode { get; set; }

        /// <summary>
        /// 产品类别
        /// </summary>
        public string ProductCategory { get; set; }

        /// <summary>
        /// 引导词
        /// </summary>
        public string leadWord { get; set; }

        /// <summary>
        /// 回复
        /// </summary>
        public string reply { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
    }
}
