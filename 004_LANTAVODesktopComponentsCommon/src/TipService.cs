using LANTAVO.Desktop.Components.Core;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace LANTAVO.Desktop.Components.Common
{
    /// <summary>
    /// Shows each tip as a small topmost window in the bottom right corner of the work area, with
    /// the tip title as its caption and the theme as its text. A click on the text closes the tip
    /// and raises MessageClicked; otherwise it closes itself after sleepsSeconds.
    /// </summary>
    public class TipService : ITipService
    {
        private readonly List<Window> _tips = new List<Window>();

        public event EventHandler<EventArgs> MessageClicked;

        public void Show(string tipTitle, string theme, int sleepsSeconds)
        {
            TextBlock text = new TextBlock() { Text = theme, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(12), Cursor = Cursors.Hand };
            WindowBase tip = new WindowBase()
            {
                Title = tipTitle,
                Width = 300,
                SizeToContent = SizeToContent.Height,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                Topmost = true,
                WindowStartupLocation = WindowStartupLocation.Manual,
                Content = text
            };
            DispatcherTimer timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(sleepsSeconds) };
            timer.Tick += (s, e) => tip.Close();
            text.MouseLeftButtonUp += (s, e) =>
            {
                tip.Close();
                if (MessageClicked != null)
                {
                    MessageClicked(this, EventArgs.Empty);
                }
            };
            tip.Loaded += (s, e) =>
            {
                tip.Left = SystemParameters.WorkArea.Right - tip.ActualWidth;
                tip.Top = SystemParameters.WorkArea.Bottom - tip.ActualHeight;
            };
            tip.Closed += (s, e) =>
            {
                timer.Stop();
                _tips.Remove(tip);
            };
            _tips.Add(tip);
            tip.Show();
            timer.Start();
        }

        public void CloseALL()
        {
            foreach (Window tip in _tips.ToArray())
            {
                tip.Close();
            }
        }
    }
}
