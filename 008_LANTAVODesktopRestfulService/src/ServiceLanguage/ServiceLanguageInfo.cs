/*
 * Holds the language choices for each service region. ServiceLanguageInfo groups the
 * ProductLanguageInfo entries for one region, and each ProductLanguageInfo lists its LanguageInfo
 * options plus the selected one. Only SelectedLanguage raises PropertyChanged, so bound UI sees
 * selection changes but not replacements of the other properties or the lists.
 */
using LANTAVO.Desktop.RestfulService.Language;
using System.Collections.Generic;
using System.ComponentModel;

namespace LANTAVO.Desktop.RestfulService.ServiceLanguage
{
    /// <summary>
    /// 客服系统语言
    /// </summary>
    public class ProductLanguageInfo : INotifyPropertyChanged
    {
        #region private fields
        private string _selectedLanguage;
        #endregion

        #region ctor

        /// <summary>
        /// Starts with an empty language list and no selection. Assigning SelectedLanguage here
        /// runs the setter, but no handler can be attached yet, so no event fires.
        /// </summary>
        public ProductLanguageInfo()
        {
            LanguageList = new List<LanguageInfo>();
            //默认未选中任何语种
            SelectedLanguage = null;
        }
        #endregion

        #region events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region properties
        /// <summary>
        /// 服务区域
        /// </summary>
        public string ServiceRegion
        {
            get;
            set;
        }

        /// <summary>
        /// 产品编号
        /// </summary>
        public string ProductCode
        {
            get;
            set;
        }

        /// <summary>
        /// 产品类别
        /// </summary>
        public string ProductCategory
        {
            get;
            set;
        }

        /// <summary>
        /// 被选中的语种
        /// </summary>
        public string SelectedLanguage
        {
            get
            {
                return _selectedLanguage;
            }
            set
            {
                _selectedLanguage = value;
                // The subscriber check stops the setter from throwing when nothing is bound. The
                // event fires on every assignment, including one that repeats the current value.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(SelectedLanguage)));
                }
            }
        }

        /// <summary>
        /// 语种集合
        /// </summary>
        public List<LanguageInfo> LanguageList
        {
            get;
            set;
        }
        #endregion
    }

    /// <summary>
    /// 服务语言
    /// </summary>
    public class ServiceLanguageInfo
    {
        #region ctor

        public ServiceLanguageInfo()
        {
            // Starts with an empty product list so entries can be added without a null check. The
            // setter is public, so the list can still be replaced, including with null.
            ProductList = new List<ProductLanguageInfo>();
        }
        #endregion

        /// <summary>
        /// 服务分区
        /// </summary>
        public string ServiceRegion
        {
            get;
            set;
        }

        /// <summary>
        /// 产品语言列表
        /// </summary>
        public List<ProductLanguageInfo> ProductList
        {
            get;
            set;
        }
    }
}
