/*
 * Pairs a release program code with its program version. These match the programCode and
 * programVersion arguments that the ERP patch service calls take.
 */
namespace LANTAVO.Desktop.RestfulService.ErpPatch.Model
{
    /// <summary>
    /// 补丁程序版本
    /// </summary>
    public class PatchVersion
    {
        private string programCode;
        /// <summary>
        /// 发布程序编号
        /// </summary>
        public string ProgramCode
        {
            get => programCode;
            set => programCode = value;
        }

        private string programVersion;
        /// <summary>
        /// 发布程序版本
        /// </summary>
        public string ProgramVersion
        {
            get => programVersion;
            set => programVersion = value;
        }
    }
}
