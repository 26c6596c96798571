/*
 * Shows goods in a tab control, with one tab per goods type taken from the tab's Tag, and fills
 * the selected tab with a UniFormGrid built for that type. Each grid is created once per type and
 * kept in a dictionary, so returning to a tab reuses its grid and earlier data instead of
 * requesting it again. Data is set up on Page_Loaded and after a header click, while only the
 * refresh click reloads a grid's data. IsReLoad, set by the caller before navigating here, resets
 * the selection to the first tab on the next load.
 */
using System;
using LANTAVO.Common;
using System.Windows.Controls;
using System.Windows.Input;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Mall;
using LANTAVO.Desktop.WPF.Utility;
using System.Collections.Generic;
using System.Windows;
using RestSharp;

namespace LANTAVO.Desktop.Client.TelbeRa
{
    /// <summary>
    /// GoodsListPage.xaml 的交互逻辑
    /// </summary>
    public partial class GoodsListPage : System.Windows.Controls.Page, ISupportParent
    {
        public GoodsListPage()
        {
            InitializeComponent();
        }

        public MainWindow ParentWindow { get; set; }

        private string currentGoodsType = null;
        private TabItem currentTabItem = null;
        private UniFormGrid formGrid = null;
        /// <summary>
        /// Keyed by goods type tag. Entries are never removed, so each grid lives as long as the
        /// page.
        /// </summary>
        private Dictionary<string, UniFormGrid> cacheGrid = new Dictionary<string, UniFormGrid>();


        private void tabControl_Selected(object sender, MouseButtonEventArgs e)
        {
            // The clicked header's Tag is matched against each TabItem's Tag, and clicking the
            // type already shown does nothing.
            var tag = (sender as Grid).Tag.ToString();
            if (tag == currentGoodsType) return;
            foreach (TabItem tabItem in tabControl.Items)
            {
                if (tabItem.Tag.ToString() == tag)
                {
                    tabControl.SelectedItem = tabItem;
                    break;
                }
            }
            InitData();
        }


        public bool IsReLoad { get; set; }
        private void InitData()
        {
            currentTabItem = this.tabControl.SelectedItem as TabItem;
            currentGoodsType = currentTabItem.Tag.ToString();
            // A cached grid is reused without calling its InitData again, so it keeps its earlier
            // data until refresh.
            if (cacheGrid.ContainsKey(currentGoodsType))
            {
                formGrid = cacheGrid[currentGoodsType];
            }
            else
            {
                formGrid = new UniFormGrid(currentGoodsType);
                formGrid.ParentWindow = this.ParentWindow;
                formGrid.NavigationService = this.NavigationService;
                cacheGrid.Add(currentGoodsType, formGrid);
                formGrid.InitData();
            }

            try
            {
                // The content is only assigned when it differs, so a reused grid is not set again
                // on the same tab.
                if (currentTabItem.Content != formGrid) currentTabItem.Content = formGrid;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (IsReLoad)
            {
                // Setting the index before InitData makes the first tab the one whose grid is
                // shown.
                tabControl.SelectedIndex = 0;
            }
            InitData();
            // Cleared so that later Loaded events keep whatever tab is current.
            IsReLoad = false;
        }

        private void refresh_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (cacheGrid.ContainsKey(currentGoodsType))
            {
                formGrid = cacheGrid[currentGoodsType];
                // Only the current tab's grid is reloaded, and other cached grids keep their data.
                formGrid.ReloadData();
            }
        }
    }
}
