/*
 * Renders one app as a row made of its own PowerListItem_ItemContent label and a stacked column of
 * PowerListItem_Model children, one per module. Each of those children builds its own action rows
 * in turn. The placeholder border is shown only when the app has no modules.
 */
using System.Windows;
using System.Windows.Controls;
using LANTAVO.Desktop.RestfulService.Account.Model;

namespace LANTAVO.Desktop.Client.Announcement
{
    /// <summary>
    /// PowerListItem_App.xaml 的交互逻辑
    /// </summary>
    public partial class PowerListItem_App : UserControl
    {

        #region 属性
        private SingleApp _singleApp;

        public SingleApp SingleApp
        {
            get { return _singleApp; }
            set { _singleApp = value; }
        }
        #endregion

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public PowerListItem_App()
        {
            InitializeComponent();

        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="singleApp"></param>
        public PowerListItem_App(SingleApp singleApp)
        {
            InitializeComponent();
            _singleApp = singleApp;
            int count = 0;
            // Modules must not be null here, because it is enumerated before the null check below.
            foreach (var singleModule in _singleApp.Modules)
            {
                PowerListItem_Model powerListItem_Model = new PowerListItem_Model(singleModule);
                // Only the first child gets no top border, so stacked rows share one separator
                // line. With three modules the thicknesses are (1,0,0,0), (1,1,0,0) and (1,1,0,0).
                if (count == 0)
                {
                    powerListItem_Model.BorderThickness = new Thickness(1, 0, 0, 0);

                }
                else
                {
                    powerListItem_Model.BorderThickness = new Thickness(1, 1, 0, 0);
                }

                this.spModel.Children.Add(powerListItem_Model);
                count++;
            }
            if (_singleApp.Modules != null && _singleApp.Modules.Count > 0)
            {
                border.Visibility = Visibility.Collapsed;

            }
            else
            {
                border.Visibility = Visibility.Visible;
            }
            // The app's label cell is added after its module rows are built and carries the
            // SingleApp as its PowerItem.
            PowerListItem_ItemContent powerListItem_ItemContent = new PowerListItem_ItemContent(PowerListItemEnum.App, false, _singleApp.AppName, _singleApp);
            this.spApp.Children.Add(powerListItem_ItemContent);

        }
        #endregion



    }
}
