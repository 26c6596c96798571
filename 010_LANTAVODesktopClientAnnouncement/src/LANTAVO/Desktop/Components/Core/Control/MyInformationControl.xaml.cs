/*
 * Builds the grid's data in code when the control is created: a single Power record holding three
 * Product entries, bound to dataGrid. Nothing is loaded from a service.
 */
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LANTAVO.Desktop.Client.Announcement;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// MyInformationControl.xaml 的交互逻辑
    /// </summary>
    public partial class MyInformationControl : UserControl
    {
        public MyInformationControl()
        {
            InitializeComponent();
            List<Power> list = new List<Power>();

            // The function lists of these products are never assigned, so they stay null.
            List<Product> pstList = new List<Product>();
            pstList.Add(new Product { id=1, productcode="E001", productname = "鼎捷用户服务平台" });
            pstList.Add(new Product { id=2, productcode="E002", productname = "ERP" });
            pstList.Add(new Product { id=3, productcode="E003", productname = "EFGP" });

            list.Add(new Power { code = "ES170820000001", name = "2017-08-20 08:55:52",product=pstList });
            dataGrid.ItemsSource = list;
        }
    }
}
