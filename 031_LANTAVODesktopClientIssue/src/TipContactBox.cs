using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LANTAVO.Desktop.Client.Issue
{
    /// <summary>
    /// An empty contact box: it pads the contact row to four boxes and is removed before contacts
    /// are listed again.
    /// </summary>
    public class TipContactBox : UserControl
    {
        public TipContactBox()
        {
            Width = 150;
            Height = 60;
            Content = new Border { BorderBrush = Brushes.LightGray, BorderThickness = new Thickness(1) };
        }
    }
}
