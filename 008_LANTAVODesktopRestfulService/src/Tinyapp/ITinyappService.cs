using RestSharp;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Tinyapp
{
    /**
     * 热门工具相关
     */
    public interface ITinyappService
    {
        /**
         * 获取热门工具分类列表
         */
        Task<IRestResponse<System.Collections.Generic.List<TinyappCategory>>> GetAllTinyAppCategorys(string accessToken, string userId, string language = "");

        /**
         * 查询当前系统所有我有的热门工具，包括已权限和未授权
         */
        Task<IRestResponse<System.Collections.Generic.List<Tinyapp>>> GetAllTinyApps(string accessToken, string userId, string productCode, string serviceRegion, string language = "");

        /**
         * 查询具体热门工具的信息
         */
        Task<IRestResponse<Tinyapp>> GetTinyApp(string accessToken, string userId, string tinyappId);

        /**
         * 查询具体某个热门工具绑定的标签
         */
        Task<IRestResponse<System.Collections.Generic.List<TinyappLabel>>> GetTinyAppLabels(string accessToken, string userId, string tinyappId);

        /**
         * 检查某个热门工具是否有授权 本接口不容许滥用！！！
         */
        Task<IRestResponse<bool>> GetTinyAppAuthenticationStatus(string accessToken, string userId, string customerServiceCode, string tinyappId);

        /**
         * 记录elean使用数据
         */
        Task<IRestResponse> SaveElearnLog(string accessToken, string elearnId, string customerServiceCode, string userId);

    }
}
