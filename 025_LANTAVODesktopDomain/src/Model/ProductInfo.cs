/*
 * Describes one purchased product and its contract, and turns it into text for controls:
 * DisplayText joins code and category, while GetCurrentLanguageProductCategory picks a localized
 * category name by language code. The constructor fills the base strings with empty values, but
 * the five localized category properties stay null until set. The language lookup map is built
 * lazily on the first call and cached in _dic, and is excluded from serialization so it is rebuilt
 * after deserializing.
 */
using System;
using System.Collections.Generic;

namespace LANTAVO.Desktop.Domain.Model
{
    /// <summary>
    /// 产品信息
    /// </summary>
    [Serializable]
    public class ProductInfo : ISupportDisplayText
    {
        /// <summary>
        /// The map copies the category values present when it is first built; set ProductCategory
        /// and the localized names before the first lookup, because later changes are not seen by
        /// it.
        /// </summary>
        [NonSerialized]
        private Dictionary<string, string> _dic;

        public ProductInfo()
        {
            ProductCode = string.Empty;
            ProductVersion = string.Empty;
            ProductCategory = string.Empty;
            ProductType = string.Empty;
            RepeaterArea = 0;

            contractStartDate = string.Empty;
            contractExprityDate = string.Empty;
            isTrial = false;
            Sales = string.Empty;
            HasRobotTextService = false;
        }

        public virtual string ProductCode //产品编码 CPDV_A05100
        {
            set { productCode = value; }
            get { return productCode; }
        }

        public virtual string ProductVersion //产品BOM版本 可以为空
        {
            set { productVersion = value; }
            get { return productVersion; }
        }

        public virtual string ProductCategory //产品大类名称     商务智能
        {
            set { productCategory = value; }
            get { return productCategory; }
        }

        /// <summary>
        /// Localized category names, null unless assigned; a null or blank one makes the lookup
        /// fall back to ProductCategory.
        /// </summary>
        public string ProductCategoryCN { get; set; }
        public string ProductCategoryTW { get; set; }
        public string ProductCategoryUS { get; set; }
        public string ProductCategoryVN { get; set; }
        public string ProductCategoryTH { get; set; }

        public virtual string ProductType //产品类型
        {
            set { productType = value; }
            get { return productType; }
        }

        public virtual int RepeaterArea //店铺面积
        {
            set { repeaterArea = value; }
            get { return repeaterArea; }
        }

        public virtual bool IsTrial //是否试用环境
        {
            set { isTrial = value; }
            get { return isTrial; }
        }

        public virtual string ContractStartDate //合同开始日期
        {
            set { contractStartDate = value; }
            get { return contractStartDate; }
        }

        public virtual string ContractExprityDate //合同结束日期
        {
            set { contractExprityDate = value; }
            get { return contractExprityDate; }
        }

        public virtual string Sales //销售人员
        {
            set { sales = value; }
            get { return sales; }
        }

        public virtual bool HasRobotTextService
        {
            set { hasRobotTextService = value; }
            get { return hasRobotTextService; }
        }

        /// <summary>
        /// 已购服务显示文本
        /// </summary>
        public string DisplayText
        {
            get
            {
                // Whitespace-only values count as blank: code "A05" with category "BI" gives "A05
                // BI", a code alone gives just the code, and two blanks give an empty string.
                string code = productCode;
                string category = productCategory;
                if (string.IsNullOrWhiteSpace(code) && string.IsNullOrWhiteSpace(category)) return string.Empty;
                if (string.IsNullOrWhiteSpace(code)) return category;
                if (string.IsNullOrWhiteSpace(category)) return code;

                return productCode + " " + category;
            }
        }
        /// <summary>
        /// 按语言代码获取产品大类名称 :CN,US,TW,VN,TH
        /// </summary>
        public string GetCurrentLanguageProductCategory(string languageCode=null)
        {
            // Null or blank codes become the empty key, which maps to the base ProductCategory.
            if (string.IsNullOrWhiteSpace(languageCode))
            {
                languageCode = string.Empty;
            }
            if (_dic == null)
            {
                _dic = InitMultiLanguageProductCategory();
            }
            string result = string.Empty;
            // Falls back to ProductCategory for unknown codes such as "fr-FR" and for languages
            // whose localized name is null or blank.
            if (!_dic.TryGetValue(languageCode, out result)||string.IsNullOrWhiteSpace(result))
            {
                result = ProductCategory;
            }
            return result;
        }

        private Dictionary<string, string> InitMultiLanguageProductCategory()
        {
            // Case-insensitive keys let "en-us", "EN_US" and "us" reach the same entry.
            Dictionary<string, string> dic = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            // Each language is stored under three distinct keys, the hyphen culture name, its
            // underscore form and the region code, so none of the Add calls collides.
            dic.Add(string.Empty, ProductCategory);
            string cn = ProductCategoryCN;
            dic.Add("zh-CN",cn);
            dic.Add("zh_CN",cn);
            dic.Add("CN",cn);
            cn=ProductCategoryTW;
            dic.Add("zh-TW",cn);
            dic.Add("zh_TW",cn);
            dic.Add("TW",cn);
            cn=ProductCategoryVN;
            dic.Add("vi-VN",cn);
            dic.Add("vi_VN",cn);
            dic.Add("VN",cn);
            cn=ProductCategoryUS;
            dic.Add("en-US",cn);
            dic.Add("en_US",cn);
            dic.Add("US",cn);
            cn=ProductCategoryTH;
            dic.Add("th-TH",cn);
            dic.Add("th_TH",cn);
            dic.Add("TH",cn);
            return dic;
        }

        #region

        /// <summary>
        /// Backing fields for the virtual properties; the constructor sets every one of them
        /// through its property.
        /// </summary>
        private bool hasRobotTextService;

        private string productCode; //产品编码 CPDV_A05100
        private string productVersion; //BOM版本
        private string productCategory; //产品大类 商务智能
        private string productType; //产品类型
        private int repeaterArea; //店铺面积
        private bool isTrial; //是否试用

        private string contractStartDate; //合同开始日期
        private string contractExprityDate; //合同结束日期

        private string sales; //销售

        #endregion
    }
}
