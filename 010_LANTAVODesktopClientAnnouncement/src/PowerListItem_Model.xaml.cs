/*
 * Renders one module as its label cell plus a stacked column of PowerListItem_Action rows, one per
 * action. It sits between the app and action levels of the permission tree. A placeholder border
 * is visible only when the module has no actions.
 */
using System.Windows;
using System.Windows.Controls;
using LANTAVO.Desktop.RestfulService.Account.Model;

namespace LANTAVO.Desktop.Client.Announcement
{
    /// <summary>
    /// PowerListItem_Model.xaml 的交互逻辑
    /// </summary>
    public partial class PowerListItem_Model : UserControl
    {
        #region 属性

        private SingleModule _singleModule;

        public SingleModule SingleModule
        {
            get { return _singleModule; }
            set { _singleModule = value; }
        }

        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public PowerListItem_Model()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="singleModule"></param>
        public PowerListItem_Model(SingleModule singleModule)
        {
            InitializeComponent();
            _singleModule = singleModule;
            int count = 0;
            // Actions is enumerated before its null test, so it must be non-null for this
            // constructor.
            foreach (var singleAction in _singleModule.Actions)
            {
                PowerListItem_Action powerListItem_Action = new PowerListItem_Action(singleAction);
                // The first action row gets only a left border and later ones add a top border.
                // For example, two actions give (1,0,0,0) and then (1,1,0,0).
                if (count == 0)
                {
                    powerListItem_Action.BorderThickness = new Thickness(1, 0, 0, 0);

                }
                else
                {
                    powerListItem_Action.BorderThickness = new Thickness(1, 1, 0, 0);
                }

                this.spAction.Children.Add(powerListItem_Action);
                count++;
            }
            if (_singleModule.Actions != null && _singleModule.Actions.Count > 0)
            {
                border.Visibility = Visibility.Collapsed;

            }
            else
            {
                border.Visibility = Visibility.Visible;
            }
            // The module's label cell goes into spModel after the action rows are built and
            // carries the SingleModule as its PowerItem.
            PowerListItem_ItemContent powerListItem_ItemContent = new PowerListItem_ItemContent(PowerListItemEnum.Model, false, _singleModule.ModuleName, _singleModule);
            this.spModel.Children.Add(powerListItem_ItemContent);

        }
        #endregion
    }
}
