/*
 * Displays one contact as a selectable row. The contact fields are stored in an AbstractContext
 * and shown as one line of text, and IsChecked switches the check image, border and text colours.
 * Border_MouseLeftButtonDown forwards a click to ListBoxMouseLeftButtonDownEvent subscribers
 * without changing the checked state itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LANTAVO.Desktop.Components.Core.Control
{
  public partial class ContactBox : UserControl
  {
    #region Property

    public bool IsCanDelete { get; set; }

    private ImageSource _checkedImage;
    /// <summary>
    /// Built from a pack URI into the LANTAVO.Desktop.Components.Core assembly's Resources folder
    /// on first use and reused afterwards; UnCheckedImage works the same way.
    /// </summary>
    private ImageSource CheckedImage
    {
      get
      {
        if ( _checkedImage == null )
        {
          _checkedImage = new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Components.Core;component/Resources/chooseContact.png", UriKind.Absolute));
        }
        return _checkedImage;
      }
    }

    private ImageSource _unCheckedImage;
    private ImageSource UnCheckedImage
    {
      get
      {
        if ( _unCheckedImage == null )
        {
          _unCheckedImage = new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Components.Core;component/Resources/unchoose.png", UriKind.Absolute));
        }
        return _unCheckedImage;
      }
    }

    private Brush _checkedBorderBrush = new SolidColorBrush(Color.FromRgb(20, 117, 214));
    private Thickness _thickness = new Thickness(1);

    private bool _isChecked;
    /// <summary>
    /// Checked uses the blue brush and black text, unchecked uses dark gray and dim gray; the
    /// border thickness is set to 1 in either state.
    /// </summary>
    public bool IsChecked
    {
      get { return _isChecked; }
      set
      {
        _isChecked = value;
        if ( _isChecked )
        {
          imgChecked.Source = CheckedImage;
          border.BorderBrush = _checkedBorderBrush;
          displayName.Foreground = Brushes.Black;
        }
        else
        {
          imgChecked.Source = UnCheckedImage;
          border.BorderBrush = Brushes.DarkGray;
          displayName.Foreground = Brushes.DimGray;
        }
        border.BorderThickness = _thickness;
      }
    }
    #endregion

    #region Event

    public event EventHandler ListBoxMouseLeftButtonDownEvent;

    #endregion

    #region Var

    /// <summary>
    /// Holds the fields passed to InitData.
    /// </summary>
    public AbstractContext _abstractContext = new AbstractContext();
    #endregion

    #region Init

    public ContactBox()
    {
      InitializeComponent();
    }

    public ContactBox(string name, string email, string phone, string qq, bool isChecked, string cellPhoneTw)
      : this()
    {
      // Starts with the unchecked image. IsChecked, set last, then applies the image, border and
      // colours for the requested state.
      imgChecked.Source = UnCheckedImage;
      this.InitData(name, email, phone, qq, cellPhoneTw);
      this.IsChecked = isChecked;
    }

    /// <summary>
    /// 初始化ContextBox
    /// </summary>
    /// <param name="name">联系人名字</param>
    /// <param name="email">Email</param>
    /// <param name="phone">手机号</param>
    /// <param name="qq">QQ</param>
    public void InitData(string name, string email, string phone, string qq, string cellPhoneTw)
    {
      this._abstractContext.Name = name;
      this._abstractContext.Email = email;
      this._abstractContext.Phone = phone;
      this._abstractContext.QQ = qq;
      this._abstractContext.CellPhoneTw = cellPhoneTw;
      // Text and tooltip are the same line, in the order name, phone, email, qq, cellPhoneTw; null
      // values format as empty strings.
      string str = string.Format("{0}   {1}   {2} {3} {4}", name, phone, email, qq, cellPhoneTw);
      displayName.ToolTip = displayName.Text = str;
    }
    /// <summary>
    /// 单机选择联系人事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      if (this.ListBoxMouseLeftButtonDownEvent != null)
      {
        // Passes the original mouse event args on, with this box as sender.
        this.ListBoxMouseLeftButtonDownEvent(this, e);
      }
    }
    #endregion
  }
}
