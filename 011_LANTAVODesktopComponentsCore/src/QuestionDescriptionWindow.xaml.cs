/*
 * Dialog that collects a question description: Cancel closes with DialogResult false, while Submit
 * rejects blank or whitespace-only text with a message and otherwise stores the text in
 * questionDescription and closes with DialogResult true. Setting DialogResult only works on a
 * window shown with ShowDialog.
 */
using LANTAVO.Desktop.Components.Core.Control;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LANTAVO.Desktop.Components.Core
{
    /// <summary>
    /// 问题描述窗口
    /// QuestionDescriptionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class QuestionDescriptionWindow : WindowBase
    {
        private Window _parentWindow;
        public String questionDescription = "";

        public QuestionDescriptionWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unlike the service rights dialog, this constructor does not set Owner, only
        /// ParentWindow.
        /// </summary>
        public QuestionDescriptionWindow(Window parentWindow)
            : this()
        {
            ParentWindow = parentWindow;
            txtQuestionDescription.Text = "";
        }

        public Window ParentWindow
        {
            get
            {
                return _parentWindow;
            }
            private set
            {
                _parentWindow = value;
            }
        }

        private void btnCanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DialogResult = false;
        }

        private void btnSubmit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if(string.IsNullOrEmpty(txtQuestionDescription.Text.Trim()))
            {
                ScpMessageBox.Show(this, this.TryFindResource("QuestionDescriptionInputdescription") as string, MessageBoxImage.Hand);//请输入问题描述。
                return;
            }
            // The stored text is not trimmed, so leading and trailing spaces reach the caller.
            questionDescription = txtQuestionDescription.Text;
            this.DialogResult = true;
        }
    }
}
