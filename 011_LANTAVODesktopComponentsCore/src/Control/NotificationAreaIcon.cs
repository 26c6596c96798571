/*
 * Bridges a Windows Forms NotifyIcon into a WPF element tree. The element itself stays collapsed,
 * and on Loaded it creates the NotifyIcon from the entry assembly's icon, the MenuItems list as
 * its context menu and the Text property as its tooltip. Forms mouse clicks become a bubbling WPF
 * MouseClick routed event, so handlers can be attached in XAML. The NotifyIcon exists from a
 * Loaded event until Dispose; Text changes made before it exists are applied when Show creates it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Forms = System.Windows.Forms;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// The program's icon in the notification area, declared in a window's XAML: Text is its
    /// tooltip, MenuItems its right-click menu, and a click raises MouseClick.
    /// </summary>
    public class NotificationAreaIcon : FrameworkElement, IDisposable
    {
        /// <summary>
        /// Bubbles, so a handler on an ancestor such as the window also receives the click.
        /// </summary>
        public static readonly RoutedEvent MouseClickEvent = EventManager.RegisterRoutedEvent(
            "MouseClick", RoutingStrategy.Bubble, typeof(MouseButtonEventHandler), typeof(NotificationAreaIcon));

        /// <summary>
        /// Each change re-applies the tooltip through ApplyText; before the icon exists this does
        /// nothing, and Show applies the value later.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(NotificationAreaIcon), new PropertyMetadata(string.Empty, (d, e) => ((NotificationAreaIcon)d).ApplyText()));

        private readonly List<Forms.MenuItem> _menuItems = new List<Forms.MenuItem>();
        private Forms.NotifyIcon _notifyIcon;

        public NotificationAreaIcon()
        {
            Visibility = Visibility.Collapsed;
            Loaded += (s, e) => Show();
        }

        public event MouseButtonEventHandler MouseClick
        {
            add { AddHandler(MouseClickEvent, value); }
            remove { RemoveHandler(MouseClickEvent, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public List<Forms.MenuItem> MenuItems
        {
            get { return _menuItems; }
        }

        /// <summary>
        /// Applies the texts again after the language changed.
        /// </summary>
        public void ReloadMultiLanguage()
        {
            ApplyText();
            if (_notifyIcon != null)
            {
                // A new ContextMenu is built from the list as it stands now, so items added or
                // replaced since are shown.
                _notifyIcon.ContextMenu = new Forms.ContextMenu(_menuItems.ToArray());
            }
        }

        public void Dispose()
        {
            if (_notifyIcon != null)
            {
                // Hidden before disposal so that the icon leaves the notification area; clearing
                // the field lets a later Show create a new one.
                _notifyIcon.Visible = false;
                _notifyIcon.Dispose();
                _notifyIcon = null;
            }
        }

        private void Show()
        {
            // Loaded can be raised more than once, and this guard keeps a single NotifyIcon alive.
            if (_notifyIcon != null)
            {
                return;
            }
            // Without an entry assembly the system's generic application icon is used instead of
            // the program's own.
            var entry = Assembly.GetEntryAssembly();
            _notifyIcon = new Forms.NotifyIcon
            {
                Icon = entry == null ? SystemIcons.Application : Icon.ExtractAssociatedIcon(entry.Location),
                ContextMenu = new Forms.ContextMenu(_menuItems.ToArray())
            };
            _notifyIcon.MouseClick += (s, e) =>
            {
                // Right and middle map directly; any other button, including the extra X buttons,
                // is reported as Left.
                var button = e.Button == Forms.MouseButtons.Right ? MouseButton.Right
                    : e.Button == Forms.MouseButtons.Middle ? MouseButton.Middle : MouseButton.Left;
                // The args carry the primary mouse device and the current tick count as timestamp,
                // because the Forms event has no WPF input data.
                RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, Environment.TickCount, button) { RoutedEvent = MouseClickEvent });
            };
            ApplyText();
            // Made visible last, so the icon appears with its tooltip and menu already in place.
            _notifyIcon.Visible = true;
        }

        private void ApplyText()
        {
            if (_notifyIcon != null)
            {
                // The notification area takes at most 63 characters.
                string text = Text ?? string.Empty;
                _notifyIcon.Text = text.Length > 63 ? text.Substring(0, 63) : text;
            }
        }
    }
}
