// Stand-in for the auto-complete control library: a text box (Editor) with a watermark that lists the
// Provider's suggestions for the typed text in a drop-down; picking one sets SelectedItem and the text.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace LANTAVO.Desktop.Components.AutoCompleteTextBox.Editors
{
    public class AutoCompleteTextBox : ContentControl
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register("Watermark", typeof(string), typeof(AutoCompleteTextBox), new PropertyMetadata(null, (d, e) => ((AutoCompleteTextBox)d)._watermark.Text = (string)e.NewValue));

        private readonly TextBlock _watermark = new TextBlock { Foreground = Brushes.Gray, IsHitTestVisible = false, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 0, 0) };
        private readonly ListBox _list = new ListBox { MaxHeight = 200 };
        private readonly Popup _popup = new Popup { StaysOpen = false, Placement = PlacementMode.Bottom };
        private bool _selecting;

        public AutoCompleteTextBox()
        {
            Editor = new TextBox();
            _popup.PlacementTarget = Editor;
            _popup.Child = _list;
            var grid = new Grid();
            grid.Children.Add(Editor);
            grid.Children.Add(_watermark);
            grid.Children.Add(_popup);
            Content = grid;
            Editor.TextChanged += (s, e) => OnEditorTextChanged();
            _list.SelectionChanged += (s, e) => OnPicked();
        }

        public TextBox Editor { get; private set; }

        public ISuggestionProvider Provider { get; set; }

        public string DisplayMember { get; set; }

        /// <summary>
        /// SelectedItem, Provider and DisplayMember are plain properties here, so XAML bindings
        /// cannot target them. The library makes them dependency properties.
        /// </summary>
        public object SelectedItem { get; set; }

        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        private void OnEditorTextChanged()
        {
            _watermark.Visibility = string.IsNullOrEmpty(Editor.Text) ? Visibility.Visible : Visibility.Collapsed;
            if (_selecting)
            {
                return;
            }
            SelectedItem = null;
            // The provider is asked at once, on the UI thread, for each change. The library waits
            // its Delay and asks it in the background.
            IEnumerable items = Provider == null ? null : Provider.GetSuggestions(Editor.Text);
            _list.ItemsSource = items;
            _list.DisplayMemberPath = DisplayMember;
            _popup.MinWidth = Editor.ActualWidth;
            _popup.IsOpen = items != null && items.GetEnumerator().MoveNext();
        }

        private void OnPicked()
        {
            if (_list.SelectedItem == null)
            {
                return;
            }
            SelectedItem = _list.SelectedItem;
            var property = string.IsNullOrEmpty(DisplayMember) ? null : SelectedItem.GetType().GetProperty(DisplayMember);
            _selecting = true;
            Editor.Text = property == null ? SelectedItem.ToString() : property.GetValue(SelectedItem, null) as string;
            Editor.CaretIndex = Editor.Text.Length;
            _selecting = false;
            _popup.IsOpen = false;
        }
    }
}
