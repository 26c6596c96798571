using System.Windows;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// 定义路由事件处理函数
    /// </summary>
    public delegate void PageChangingRouteEventHandler(object sender, PageChangingEventArgs e);

    /// <summary>
    /// 定义路由事件处理函数
    /// </summary>
    public delegate void PageChangedRouteEventHandler(object sender, PageChangedEventArgs e);
}
