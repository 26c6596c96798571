/*
 * Shows one permission action as a single unchecked PowerListItem_ItemContent of kind Action,
 * placed in spAction, and keeps the SingleAction it was built from.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LANTAVO.Desktop.RestfulService.Account.Model;

namespace LANTAVO.Desktop.Client.Announcement
{
    /// <summary>
    /// PowerListItem_Action.xaml 的交互逻辑  
    /// </summary>
    public partial class PowerListItem_Action : UserControl
    {
        #region 属性

        private SingleAction _singleAction;

        public SingleAction SingleAction
        {
            get { return _singleAction; }
            set { _singleAction = value; }
        }

        #endregion
        /// <summary>
        /// 构造函数
        /// </summary>
        public PowerListItem_Action()
        {
            InitializeComponent();
            // Without an action, the row gets a fixed label and a null PowerItem.
            PowerListItem_ItemContent powerListItem_ItemContent = new PowerListItem_ItemContent(PowerListItemEnum.Action, false, "actin", null);
            this.spAction.Children.Add(powerListItem_ItemContent);
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="singleAction"></param>
        public PowerListItem_Action(SingleAction singleAction)
        {
            InitializeComponent();
            _singleAction = singleAction;

            // The action's ActionName becomes the visible label, and the action object itself is
            // stored as the cell's PowerItem.
            PowerListItem_ItemContent powerListItem_ItemContent = new PowerListItem_ItemContent(PowerListItemEnum.Action, false, _singleAction.ActionName, _singleAction);
            this.spAction.Children.Add(powerListItem_ItemContent);
        }


    }
}
