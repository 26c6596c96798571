using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// The side tabs of a chat (customer info, history, quick phrases, remote...), each found by its
    /// key. Closing a tab asks TabItemClosing first; closing the last one raises TabControlClosing.
    /// </summary>
    public class TabManagerControl : UserControl
    {
        private readonly TabControl _tabControl = new TabControl();

        public TabManagerControl()
        {
            Content = _tabControl;
        }

        /// <summary>
        /// Raised before a tab is closed by its close button; Cancel keeps it.
        /// </summary>
        public event EventHandler<ClosingEventArgs> TabItemClosing;

        /// <summary>
        /// Raised when the last tab has been closed.
        /// </summary>
        public event EventHandler TabControlClosing;

        /// <summary>
        /// Adds and selects a tab whose header is the resource headerKey; content must be a UIElement.
        /// </summary>
        public void AddTabItem(string headerKey, string key, ISupportTabContent content, bool canClose = true)
        {
            var header = new StackPanel { Orientation = Orientation.Horizontal };
            var title = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            title.SetResourceReference(TextBlock.TextProperty, headerKey);
            header.Children.Add(title);
            var item = new TabItem { Header = header, Tag = key, Content = content as UIElement };
            if (canClose)
            {
                var close = new TextBlock { Text = "×", Margin = new Thickness(6, 0, 0, 0), Cursor = Cursors.Hand, VerticalAlignment = VerticalAlignment.Center };
                close.MouseLeftButtonUp += (s, e) => CloseTab(key);
                header.Children.Add(close);
            }
            _tabControl.Items.Add(item);
            _tabControl.SelectedItem = item;
        }

        public bool IsExist(string key)
        {
            return Find(key) != null;
        }

        public void RemoveTabItem(string key)
        {
            TabItem item = Find(key);
            if (item == null)
            {
                return;
            }
            _tabControl.Items.Remove(item);
            if (_tabControl.Items.Count == 0 && TabControlClosing != null)
            {
                TabControlClosing(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Removes every tab; unless withoutTip, each content is asked first (CloseControl) and a
        /// refusal keeps that tab.
        /// </summary>
        public void RemoveAllTab(bool withoutTip)
        {
            foreach (TabItem item in _tabControl.Items.Cast<TabItem>().ToList())
            {
                ISupportTabContent content = item.Content as ISupportTabContent;
                if (withoutTip || content == null || content.CloseControl())
                {
                    _tabControl.Items.Remove(item);
                }
            }
        }

        public void SelectTabByKey(string key)
        {
            TabItem item = Find(key);
            if (item != null)
            {
                _tabControl.SelectedItem = item;
            }
        }

        public bool TryGetSelectTabKey(out string key)
        {
            TabItem item = _tabControl.SelectedItem as TabItem;
            key = item == null ? null : item.Tag as string;
            return key != null;
        }

        public void ReloadMultiLanguage()
        {
            foreach (TabItem item in _tabControl.Items)
            {
                ISupportTabContent content = item.Content as ISupportTabContent;
                if (content != null)
                {
                    content.ReloadMultiLanguage();
                }
            }
        }

        private void CloseTab(string key)
        {
            var args = new ClosingEventArgs { Key = key };
            if (TabItemClosing != null)
            {
                TabItemClosing(this, args);
            }
            if (!args.Cancel)
            {
                RemoveTabItem(key);
            }
        }

        private TabItem Find(string key)
        {
            return _tabControl.Items.Cast<TabItem>().FirstOrDefault(i => (string)i.Tag == key);
        }
    }
}
