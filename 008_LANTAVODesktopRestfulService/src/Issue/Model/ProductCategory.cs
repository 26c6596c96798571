/*
 * Maps a product code to a category label.
 */
using System.Windows;

namespace LANTAVO.Desktop.RestfulService.Issue.Model
{
    /// <summary>
    /// 产品产别类
    /// </summary>
    public class ProductCategory
    {

        /// <summary>
        /// 获得产别的方法
        /// </summary>
        /// <param name="productCode">产品编码</param>
        /// <returns>产品产别</returns>
        public static string GetProductCategory(string productCode)
        {

            switch (productCode)
            {
                // "08" reads a WPF application resource, so it needs Application.Current. It
                // yields null if the resource is missing or not a string.
                case "08": return Application.Current.TryFindResource("YiFei") as string;
                case "37":
                    return "E10";
                // Any other code, including null, gives an empty string.
                default: return "";
            }
        }
    }

    
}
