/*
 * Shows a WPF advertisement page that moves through three image panels, with one indicator image
 * per panel. Layout and pictures are picked once at construction from
 * UserSession.Current.IsCNArea. The contact border appears only on the first panel and only in the
 * CN area: it is hidden before every transition and shown again by SetImageCheckedState. Its click
 * confirms through a dialog, logs a trial request and then acknowledges it. The trial button opens
 * a URL built from the user id, eid and sid.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Record;
using System;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace LANTAVO.Desktop.Module.Operation
{
    /// <summary>
    /// OperationPage_AiopsAdvertise.xaml 的互動邏輯
    /// </summary>
    public partial class OperationPage_AiopsAdvertise : Page
    {
        /// <summary>
        /// 操作日誌名稱
        /// </summary>
        private const string LOG_NAME = "OperationPage_AiopsAdvertise";

        public OperationPage_AiopsAdvertise()
        {
            InitializeComponent();

            // CN area keeps the XAML sizes, narrows the button panel and uses the first image set.
            if (UserSession.Current.IsCNArea)
            {
                this.spButton.Margin = new Thickness(0, 187, 0, 0);
                this.spButton.Width = 284;

                // Relative pack URIs into the resource assembly; each bitmap loads from there.
                this.tcImg1.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/LANTAVO.Desktop.Resource;component/Images/aiopsAdvertise01.png", UriKind.Relative));
                this.tcImg2.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/LANTAVO.Desktop.Resource;component/Images/aiopsAdvertise02.png", UriKind.Relative));
                this.tcImg3.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/LANTAVO.Desktop.Resource;component/Images/aiopsAdvertise03.png", UriKind.Relative));
            }
            else
            {
                // Non-CN area enlarges the image grid and uses the _TW images. The chained
                // assignments make the button panel and trial border both 149×55, and the contact
                // border starts collapsed.
                this.viewImagegd.Height = 404;
                this.viewImagegd.Width = 842;
                this.spButton.Margin = new Thickness(86, 187, 0, -30);
                this.bdrTrialApply.Width = this.spButton.Width = 149;
                this.bdrTrialApply.Height = this.spButton.Height = 55;
                this.bdrContactUs.Visibility = Visibility.Collapsed;

                this.tcImg1.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/LANTAVO.Desktop.Resource;component/Images/aiopsAdvertise04_TW.png", UriKind.Relative));
                this.tcImg2.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/LANTAVO.Desktop.Resource;component/Images/aiopsAdvertise05_TW.png", UriKind.Relative));
                this.tcImg3.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/LANTAVO.Desktop.Resource;component/Images/aiopsAdvertise06_TW.png", UriKind.Relative));
            }

            // A null Tag becomes "", which matches no indicator, so all three are unchecked and
            // the contact border is hidden.
            transContainer.TransitionCompleted += (s, e) =>
            {
                if (transContainer.NextChild != null)
                {
                    SetImageCheckedState(transContainer.NextChild.Tag == null ? "" : transContainer.NextChild.Tag.ToString());
                }
            };

            // Hiding the border here keeps it off the panel being entered; TransitionCompleted
            // shows it again only when the first panel is reached in the CN area.
            transContainer.BeforeTransition += (s, e) =>
            {
                this.bdrContactUs.Visibility = Visibility.Collapsed;
            };
        }

        private void imgNavigation_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Image image = sender as Image;
            if (transContainer == null || image == null)
            {
                return;
            }

            SetImageCheckedState(image.Name);

            // A null Tag becomes an empty transition name instead of throwing.
            string transitionName = image.Tag == null ? "" : image.Tag.ToString();
            string name = transContainer.NextChild == null ? "" : transContainer.NextChild.Name;
            transContainer.ApplyTransition(name, transitionName);
        }
        /// <summary>
        /// The contact border depends on the first indicator: it is visible only when
        /// imgNavigation01 is checked and the area is CN. For example, in the CN area
        /// "imgNavigation02" unchecks the first indicator, hides the border and checks the second.
        /// </summary>
        private void SetImageCheckedState(string checkedName)
        {
            if (this.imgNavigation01.Name == checkedName)
            {
                this.imgNavigation01.Source = this.TryFindResource("ImageChecked") as System.Windows.Media.ImageSource;

                if (UserSession.Current.IsCNArea)
                {
                    this.bdrContactUs.Visibility = Visibility.Visible;
                }
                else
                {
                    this.bdrContactUs.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                this.imgNavigation01.Source = this.TryFindResource("ImageUnChecked") as System.Windows.Media.ImageSource;
                this.bdrContactUs.Visibility = Visibility.Collapsed;
            }

            this.imgNavigation02.Source = this.imgNavigation02.Name == checkedName ?
            this.TryFindResource("ImageChecked") as System.Windows.Media.ImageSource : this.TryFindResource("ImageUnChecked") as System.Windows.Media.ImageSource;

            this.imgNavigation03.Source = this.imgNavigation03.Name == checkedName ?
            this.TryFindResource("ImageChecked") as System.Windows.Media.ImageSource : this.TryFindResource("ImageUnChecked") as System.Windows.Media.ImageSource;
        }

        private void bdrContactUs_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Texts come from resources with an as-cast, so a missing key gives null.
            string message = this.TryFindResource("WantToKnowMore") as string;
            string title = this.TryFindResource("WantToKnowMoreTitle") as string;
            MessageBoxResult result = ScpMessageBox.Show2(message, title, ScpMessageButtonType.OKAndCancel);
            // Anything but OK, including closing the box, ends here without logging.
            if (result != MessageBoxResult.OK)
            {
                return;
            }

            //紀錄操作日誌
            RecordLogWriteHelper.AddOperationLog(ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode, OperateType.AIOPSTrial.ToString(), LOG_NAME);

            // The acknowledgement reuses the confirmation dialog's title.
            message = this.TryFindResource("ReceivedFeedbackMessage") as string;
            ScpMessageBox.Show2(message, title, ScpMessageButtonType.OK);
        }
        private void bdrTrialApply_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The query begins with "?" and is appended straight to AiopsTrialApplyUrl. For
            // example, UserId "u1", Eid "e2" and Sid "s3" give base + "?userId=u1&eid=e2&sid=s3".
            StringBuilder UrlString = new StringBuilder();
            UrlString.Append("?userId=" + ApplicationContext.Current.UserId);
            UrlString.Append("&eid=" + ApplicationContext.Current.Eid);
            UrlString.Append("&sid=" + ApplicationContext.Current.Sid);
            Process.Start(ApplicationParameter.AiopsTrialApplyUrl + UrlString.ToString());
        }
    }
}
