/*
 * Code-behind for a user control that shows one contact entry and turns its mouse and menu actions
 * into two public events. The contact data lives in an AbstractContext created on first use; the
 * five-argument constructor fills it and makes it the DataContext, so XAML bindings read from it.
 * IsChecked is a dependency property that decides whether clicking the check image asks for
 * removal.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// AbstractListBox.xaml 的互動邏輯
    /// </summary>
    public partial class AbstractListBox : UserControl
    {
        #region Members

        private AbstractContext _abstractContext;
        #endregion Members


        #region Properties

        /// <summary>
        /// Created on first read and reused afterwards, so every caller edits the same instance
        /// that the constructor binds to.
        /// </summary>
        public AbstractContext AbstractContext
        {
            get
            {
                if (_abstractContext == null)
                {
                    _abstractContext = new AbstractContext();
                }
                return _abstractContext;
            }
        }

        public bool IsChecked 
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsChecked.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(AbstractListBox), new PropertyMetadata(false));
        #endregion Properties

        #region Events

        public event EventHandler ListBoxMouseLeftButtonDownEvent;
        public event EventHandler ReomveClickEvent;
        #endregion Events

        #region Constructors
        /// <summary>
        /// Defaults to true, unlike the dependency property's default of false. InitializeComponent
        /// runs first so the XAML elements exist before the value is applied.
        /// </summary>
        public AbstractListBox(bool isChecked = true)
        {
            InitializeComponent();
            IsChecked = isChecked;
        }
        public AbstractListBox(String name, string email, String phone,bool isChecked,string cellPhoneTw)
            :this(isChecked)
        {
            // QQ is not filled here and keeps its empty default; only this constructor assigns
            // DataContext.
            AbstractContext abstractContext = AbstractContext;
            abstractContext.Name = name;
            abstractContext.Email = email;
            abstractContext.Phone = phone;
            abstractContext.CellPhoneTw = cellPhoneTw;
            this.DataContext = abstractContext;
        }
        #endregion Constructors

        #region UIEvents
        /// <summary>
        /// Both raisers pass this control as sender, so one handler can serve many entries.
        /// </summary>
        private void listbox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ListBoxMouseLeftButtonDownEvent != null)
            {
                ListBoxMouseLeftButtonDownEvent(this, e);
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (ReomveClickEvent != null)
            {
                ReomveClickEvent(this, e);
            }
        }

        private void imgChecked_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Raises the removal event only when the entry is unchecked; clicking the image of a
            // checked entry does nothing.
            if (!IsChecked)
            {
                if (ReomveClickEvent != null)
                {
                    ReomveClickEvent(this, e);
                }
            }
        }

        #endregion UIEvents
    }
}
