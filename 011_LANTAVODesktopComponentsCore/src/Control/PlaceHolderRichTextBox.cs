/*
 * Keeps a plain-string Text dependency property in step with the rich text document, in one
 * direction only: document edits update Text, but setting Text leaves the document unchanged.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Documents;
using LANTAVO.Desktop.WPF.Utility;

namespace LANTAVO.Desktop.Components.Core.Control
{
    public class PlaceHolderRichTextBox : System.Windows.Controls.RichTextBox
    {
         public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text",typeof(string) , typeof(PlaceHolderRichTextBox), 
             new FrameworkPropertyMetadata(""));

         public EventHandler<EventArgs> CTextChanged;

          
         /// <summary>
         /// CTextChanged fires only when Text is assigned through this CLR setter. Bindings set the
         /// dependency property directly and skip it.
         /// </summary>
         public string Text 
         {
             get { return (string)this.GetValue(TextProperty); }
             set
             {
                 this.SetValue(TextProperty, value);
                 if (CTextChanged != null)
                     CTextChanged(this, new EventArgs());
             }
         }

         public PlaceHolderRichTextBox()
            : base()
        {
            this.TextChanged += new TextChangedEventHandler(PlaceHolderRichTextBox_TextChanged);
        }

         void PlaceHolderRichTextBox_TextChanged(object sender, TextChangedEventArgs e)
         {
             TextRange tr = new TextRange(this.Document.ContentStart , this.Document.ContentEnd);
             string newText = tr.Text;
             // An empty document still yields a paragraph break as its text, so that case is
             // mapped to an empty string.
             if (newText.Equals("\r\n"))
             {
                 this.Text = string.Empty;
             }
             else
             {
                 this.Text = newText;
             }


         }


    }
}
