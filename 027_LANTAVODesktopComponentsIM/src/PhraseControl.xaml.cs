using LANTAVO.Desktop.Components.IM.Phrase;
using LANTAVO.Desktop.MessageCenter;
using System.Windows;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// One quick phrase in the quick phrase panel: its number and text, with the panel's menu
    /// (delete, edit, move up/down, move to). Edit opens the phrase window, which saves the change.
    /// </summary>
    public partial class PhraseControl : UserControl
    {
        private QuickPhrase _quickPhrase;

        public PhraseControl()
        {
            InitializeComponent();
        }

        public PhraseControl(QuickPhrase quickPhrase) : this()
        {
            QuickPhrase = quickPhrase;
        }

        /// <summary>
        /// The phrase shown; setting it shows its text again.
        /// </summary>
        public QuickPhrase QuickPhrase
        {
            get { return _quickPhrase; }
            set
            {
                _quickPhrase = value;
                txtContent.Text = value == null ? string.Empty : value.Content;
                ToolTip = txtContent.Text;
            }
        }

        /// <summary>
        /// The phrase's position in its list, from 1.
        /// </summary>
        public long sortNO { get; set; }

        /// <summary>
        /// Sets the position and shows it ("3."), or hides the number.
        /// </summary>
        public void setsortNO(long sortNo, bool hideNumber)
        {
            sortNO = sortNo;
            txtSortNo.Text = hideNumber ? string.Empty : sortNo + ".";
        }

        private void MenuItem2_Click(object sender, RoutedEventArgs e)
        {
            if (_quickPhrase == null)
            {
                return;
            }
            phrasewindows window = new phrasewindows(TryFindResource("EditQuickPhrase") as string, _quickPhrase);
            window.status = "edit";
            window.ShowDialog();
        }
    }
}
