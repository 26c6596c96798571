/*
 * A dialog for editing a note name: the text box is prefilled from the constructor argument, and
 * the confirm element closes the dialog with a true result, asking for confirmation first when the
 * entered name is blank.
 */
using System.Windows;
using System.Windows.Input;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// NoteNameEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NoteNameEditWindow : WindowBase
    {
        private string _noteName;

        /// <summary>
        /// 初始化<see cref="NoteNameEditWindow"/>类的实例。
        /// </summary>
        public NoteNameEditWindow()
        {
            InitializeComponent();
            this.SubTitle = "";
        }

        /// <summary>
        /// 初始化<see cref="NoteNameEditWindow"/>类的实例。
        /// </summary>
        /// <param name="noteName">新的名称。</param>
        public NoteNameEditWindow(string noteName): this()
        {
            // Null, empty or whitespace-only input becomes an empty string, so the text box never
            // starts with stray spaces.
            if (string.IsNullOrWhiteSpace(noteName))
            {
                _noteName = string.Empty;
            }
            else
            {
                _noteName = noteName;
            }
            this.tbxNoteName.Text = _noteName;
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A blank name is accepted only after the user chooses OK in the confirmation box;
            // Cancel returns and leaves the dialog open for more editing.
            if (string.IsNullOrWhiteSpace(this.tbxNoteName.Text))
            {
if (ScpMessageBox.Show(this, this.TryFindResource("NoteNameNull") as string, this.TryFindResource("ConfirmTitle") as string, ScpMessageButtonType.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
                {
                    return;
                }
            }
            this.DialogResult = true;
        }
    }
}
