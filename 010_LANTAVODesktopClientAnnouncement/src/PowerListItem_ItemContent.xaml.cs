/*
 * Provides the leaf cell used at every level of the permission tree: a label and a check state,
 * plus the level kind and the model object the cell stands for. The label and check state are
 * bound through a PowerListItemContentContext that is set as DataContext. Setting IsChecked or
 * PowerItemName on the control writes through to that context, and its PropertyChanged
 * notifications let the XAML bindings refresh.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LANTAVO.Desktop.RestfulService.Account.Model;
using System.ComponentModel;

namespace LANTAVO.Desktop.Client.Announcement
{
    /// <summary>
    /// PowerListItem_ItemContent.xaml 的交互逻辑
    /// </summary>
    public partial class PowerListItem_ItemContent : UserControl
    {
        #region 属性


        private PowerListItemEnum _powerListItemEnum;
        /// <summary>
        /// 权限列表值枚举
        /// </summary>
        public PowerListItemEnum PowerListItemEnum
        {
            get { return _powerListItemEnum; }
            set { _powerListItemEnum = value; }
        }

        /// <summary>
        /// Created together with the control, so IsChecked and PowerItemName work even before
        /// DataContext is assigned.
        /// </summary>
        private PowerListItemContentContext _powerListItemContentContext = new PowerListItemContentContext();
        /// <summary>
        /// 是否选中
        /// </summary>
        public bool IsChecked
        {
            get { return _powerListItemContentContext.IsChecked; }
            set { _powerListItemContentContext.IsChecked = value; }
        }
        /// <summary>
        /// 所属项目
        /// </summary>
        public string PowerItemName
        {
            get { return _powerListItemContentContext.Name; }
            set { _powerListItemContentContext.Name = value; }
        }


        /// <summary>
        /// Holds whichever model the cell represents: a SinglePlatform, SingleApp, SingleModule or
        /// SingleAction from the sibling controls, or null from their parameterless forms. It is
        /// typed as object, so reading it needs a cast that matches PowerListItemEnum.
        /// </summary>
        private object _powerItem;

        public object PowerItem
        {
            get { return _powerItem; }
            set { _powerItem = value; }
        }
        #endregion
        /// <summary>
        /// 构造函数
        /// </summary>
        public PowerListItem_ItemContent()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="powerListItemEnum">权限列表枚举类型</param>
        /// <param name="isChecked">是否选中</param>
        /// <param name="powerItemName">所属项目</param>
        /// <param name="powerItem">所属项目对象</param>

        public PowerListItem_ItemContent(PowerListItemEnum powerListItemEnum, bool isChecked, string powerItemName, Object powerItem)
        {
            InitializeComponent();
            _powerListItemEnum = powerListItemEnum;
            _powerListItemContentContext.IsChecked = isChecked;
            _powerListItemContentContext.Name = powerItemName;
            _powerItem = powerItem;
            // DataContext is assigned after the fields are filled, so the first binding pass
            // already sees the given name and check state.
            this.DataContext = _powerListItemContentContext;

        }

    }
    /// <summary>
    /// PowerListItem_ItemContent数据上下文
    /// </summary>
    public class PowerListItemContentContext : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 是否选中
        /// </summary>
        private bool _isChecked;

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                // The event is raised on every set, even when the value is unchanged.
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("IsChecked"));
            }
        }
        /// <summary>
        /// 名字
        /// </summary>
        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Name"));
            }
        }
    }
}
