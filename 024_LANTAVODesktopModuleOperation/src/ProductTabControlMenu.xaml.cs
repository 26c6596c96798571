/*
 * Builds a row of product tabs, one ProductTabControlMenuControl per product, and forwards a click
 * on any tab as ReferenceProductTabClick. The first product starts highlighted at 0.78 opacity. On
 * a click the menu dims every tab to 0.33 after forwarding, and the clicked tab raises itself back
 * to 0.78 once its own event handler returns.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LANTAVO.Desktop.RestfulService.Esclientservice.Model;
using System.Linq;

namespace LANTAVO.Desktop.Module.Operation
{
    /// <summary>
    /// ProductTabControlMenu.xaml 的交互逻辑
    /// </summary>
    public partial class ProductTabControlMenu : UserControl
    {
        public ProductTabControlMenu()
        {
            InitializeComponent();
        }

        public void Initial(List<Product> product, string language)
        {
            foreach (var item in product)
            {
                ProductTabControlMenuControl ptcmc = new ProductTabControlMenuControl(item.ProductCategory, item.ProductCode);
                ptcmc.productCategory = item.ProductCategory;
                ptcmc.productCode = item.ProductCode;
                // Only the first product's tab starts highlighted; the others keep the control's
                // default 0.33. The value is set before the tab loads, which is when the tab
                // applies it.
                if (product.First() == item)
                {
                    ptcmc.opacity = 0.78;
                }
                ptcmc.ReferenceProductTabButtonClick += Ptcmc_ReferenceProductTabButtonClick;
                this.spTabControl.Children.Add(ptcmc);
            }
        }

        private void Ptcmc_ReferenceProductTabButtonClick(object sender, System.EventArgs e)
        {
            // With no outer listener, the click is neither forwarded nor followed by dimming.
            if (ReferenceProductTabClick != null)
            {
                ReferenceProductTabClick(sender, EventArgs.Empty);
                foreach (ProductTabControlMenuControl item in this.spTabControl.Children)
                {
                    item.btnpath.Opacity = 0.33;
                }
            }
        }

        public event EventHandler ReferenceProductTabClick;

    }
}
