/*
 * One selectable service region for a list UI: region code, display name, default language key and
 * default flag. IsSelected is the only property that raises PropertyChanged.
 */
using System.ComponentModel;

namespace LANTAVO.Desktop.RestfulService.ServiceRegion
{
    /// <summary>
    /// 服务区域信息
    /// </summary>
    public class ServiceRegionInfo : INotifyPropertyChanged
    {
        #region fields
        private bool _isSelected;

        #endregion

        #region events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region properties

        /// <summary>
        /// 服务区域是否选中
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                // The event fires on every assignment, even when the value is unchanged. The null
                // check keeps the setter from throwing when there are no subscribers.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                }
            }
        }

        /// <summary>
        /// 服务区域：CN_INTL_ANDON
        /// </summary>
        public string Region
        {
            get;
            set;
        }

        /// <summary>
        /// 服务区域显示名称:中国国际（印刷）
        /// </summary>
        public string RegionDisplayName
        {
            get;
            set;
        }

        /// <summary>
        /// 区域默认语言
        /// </summary>
        public string DisplayLanguageKey
        {
            get;
            set;
        }

        /// <summary>
        /// 是否默认服务区域
        /// </summary>
        public bool IsDefault
        {
            // IsDefault is independent of IsSelected; setting one does not change the other.
            get;
            set;
        }
        #endregion
    }
}
