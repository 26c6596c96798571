/*
 * Renders the top level of the permission tree: one platform label cell plus a PowerListItem_App
 * per app. Through each app it also builds that app's modules and actions, all created eagerly in
 * the constructor. Rows are separated by giving every child except the first a top border. The
 * placeholder border shows only when there are no apps.
 */
using System.Windows;
using System.Windows.Controls;
using LANTAVO.Desktop.RestfulService.Account.Model;

namespace LANTAVO.Desktop.Client.Announcement
{
    /// <summary>
    /// PowerListItem_Platform.xaml 的交互逻辑
    /// </summary>
    public partial class PowerListItem_Platform : UserControl
    {
        #region 属性
        private SinglePlatform _singlePlatform;

        public SinglePlatform SinglePlatform
        {
            get { return _singlePlatform; }
            set { _singlePlatform = value; }
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public PowerListItem_Platform()
        {
            InitializeComponent();
            // Without a platform, the cell gets a fixed label, a null PowerItem and no app rows.
            PowerListItem_ItemContent powerListItem_ItemContent = new PowerListItem_ItemContent(PowerListItemEnum.Plarform, false, "Plarform", null);
            this.spPlatform.Children.Add(powerListItem_ItemContent);
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="singlePlatform"></param>
        public PowerListItem_Platform(SinglePlatform singlePlatform)
        {
            InitializeComponent();
            _singlePlatform = singlePlatform;

            int count = 0;
            // Apps must be non-null here because it is enumerated before being checked. Every
            // nested app, module and action control is created inside this loop.
            foreach (var app in _singlePlatform.Apps)
            {
                PowerListItem_App powerListItem_App = new PowerListItem_App(app);
                if (count == 0)
                {
                    powerListItem_App.BorderThickness = new Thickness(1, 0, 0, 0);

                }
                else
                {
                    powerListItem_App.BorderThickness = new Thickness(1, 1, 0, 0);
                }

                this.spApp.Children.Add(powerListItem_App);
                count++;
            }
            if (_singlePlatform.Apps != null && _singlePlatform.Apps.Count > 0)
            {
                border.Visibility = Visibility.Collapsed;

            }
            else
            {
                border.Visibility = Visibility.Visible;
            }

            // The label reads PlatFromName as the model names it, and the whole SinglePlatform
            // becomes the cell's PowerItem.
            PowerListItem_ItemContent powerListItem_ItemContent = new PowerListItem_ItemContent(PowerListItemEnum.Plarform, false, _singlePlatform.PlatFromName, _singlePlatform);
            this.spPlatform.Children.Add(powerListItem_ItemContent);

        }
        #endregion
    }


}
