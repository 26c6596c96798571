/*
 * Shows one email address as a removable chip: clicking the name raises BoxChecked and clicking
 * the image raises RemoveClickEvent. The delete icon appears while the mouse is over the control
 * and is cleared when the mouse leaves. The icon is loaded from an assembly manifest resource each
 * time it is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace LANTAVO.Desktop.Components.Core.Control
{
  /// <summary>
  /// CCBox.xaml 的交互逻辑
  /// </summary>
  public partial class CCBox : UserControl
  {
    #region Var
    /// <summary>
    /// 邮箱地址
    /// </summary>
    public string Email { get; set; }
    #endregion

    #region Control
    public CCBox()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Sets Email and shows it as both text and tooltip; a null email displays as an empty string.
    /// </summary>
    public CCBox(string email)
    {
      InitializeComponent();
      Email = email;
      displayName.Text = string.Format("{0}", email);
      displayName.ToolTip = string.Format("{0}", email);
    }
    #endregion

    #region Event
    public event EventHandler BoxChecked;

    public event EventHandler RemoveClickEvent;

    /// <summary>
    /// Email MouseEnter
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Grid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
    {
      // A new BitmapImage is built on each call, and a failed load leaves Source null.
      imgChecked.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Components.Core.Resources.deleteCC.png");
    }

    /// <summary>
    /// 将一个嵌入资源转换为一个ImageSource
    /// </summary>
    /// <param name="embeddedResource">包含命名空间完整的资源名称</param>
    /// <returns>相关的资源文件的ImageSource</returns>
    public BitmapImage EmbeddedResourceToBitmapImage(string embeddedResource)
    {
      // Reads the named manifest resource of the executing assembly. Any exception during
      // initialisation, such as when no stream is found, returns null instead of throwing.
      BitmapImage image = null;
      try
      {
        image = new BitmapImage();
        image.BeginInit();
        image.StreamSource = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(embeddedResource);
        image.EndInit();
      }
      catch
      {
        image = null;
      }
      return image;
    }

    /// <summary>
    /// Email MouseLeave
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Grid_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
    {
      imgChecked.Source = null;
    }

    /// <summary>
    /// 删除按钮事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void imgChecked_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      // Raised with this control as sender, so a subscriber can tell which chip to remove.
      if (RemoveClickEvent != null)
      {
        RemoveClickEvent(this, new EventArgs());
      }
    }

    /// <summary>
    /// Email MouseLeftButtonDown
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void displayName_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      if (BoxChecked != null)
      {
        BoxChecked(this, new EventArgs());
      }
    }

    /// <summary>
    /// MouseMove
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void UserControl_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
      // Sets the icon again on every move, not only on enter.
      imgChecked.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Components.Core.Resources.deleteCC.png");
    }
    #endregion
  }
}
