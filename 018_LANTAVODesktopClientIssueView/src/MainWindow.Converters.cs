/*
 * Holds the WPF value converters that turn issue rows and the current user session into
 * show-or-hide decisions, and the part of MainWindow that supports Excel export of issues. Each
 * converter reads raw binding values, parses them to an IssueStatus or bool, and combines the
 * result with an area flag or the user id from UserSession.Current. All ConvertBack methods throw,
 * so the converters suit one-way bindings only. The MainWindow members show localized export
 * result messages and log a failed issues request.
 */
using Microsoft.Win32;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Components.IM;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Domain;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.ExportExcel;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Issue.Model;
using System;
using System.Globalization;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Threading;

namespace LANTAVO.Desktop.Client.IssueView
{
    /// <summary>
    /// Shows the follow-up control only when the parsed status is N or C and the session reports
    /// IsCNArea; every other case collapses it.
    /// </summary>
    public class FollowUpIssueVisibilityDataConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Enum.Parse is case-sensitive here and throws when the bound value is null or is not
            // an IssueStatus name or number, so the binding must supply a status string.
            IssueStatus issueStatus = (IssueStatus)Enum.Parse(typeof(IssueStatus), (string)value);
            if (
                (issueStatus == IssueStatus.N || issueStatus == IssueStatus.N || issueStatus == IssueStatus.C) && UserSession.Current.IsCNArea
                )
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Throwing here means a TwoWay or OneWayToSource binding on this converter would fail
            // when the target changes.
            throw new NotImplementedException();
        }

        #endregion 成员
    }

    public class ConfirmVisibilityDataConverter : System.Windows.Data.IMultiValueConverter
    {
        #region IMultiValueConverter 成员

        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects value[0] to be the status string and value[1] the contact users string; only
            // status T counts as awaiting confirmation.
            bool isStatusConfirm = (IssueStatus)Enum.Parse(typeof(IssueStatus), (string)value[0]) == IssueStatus.T;
            bool isContactUser = false;
            // A null or empty contact string leaves isContactUser false, so the control stays
            // collapsed.
            if (!string.IsNullOrEmpty((string)value[1]))
            {
                // This is a plain substring test, for example a contact string "A01,B02" with
                // UserId "B02" gives true.
                isContactUser = ((string)value[1]).Contains(LANTAVO.Desktop.Core.Session.UserSession.Current.UserId);
            }
            return isStatusConfirm && isContactUser ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion IMultiValueConverter 成员
    }

    public class LeaveMessageVisibilityDataConverter : System.Windows.Data.IMultiValueConverter
    {
        #region IMultiValueConverter 成员

        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isLastLeaveMessage = false;
            // A value that does not read as "true" or "false", ignoring case, leaves the flag
            // false; a null value[0] would throw on ToString.
            bool.TryParse(value[0].ToString(), out isLastLeaveMessage);
            return isLastLeaveMessage && LANTAVO.Desktop.Core.Session.UserSession.Current.IsTWArea ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion IMultiValueConverter 成员
    }

    /// <summary>
    /// Returns a bool rather than a Visibility, true for the last message while it is not yet
    /// viewed in the TW area.
    /// </summary>
    public class LeaveMessageSource01DataConverter : System.Windows.Data.IMultiValueConverter
    {
        #region IMultiValueConverter 成员

        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isLastLeaveMessage = false;
            bool.TryParse(value[0].ToString(), out isLastLeaveMessage);
            bool isHasView = false;
            bool.TryParse(value[1].ToString(), out isHasView);
            return isLastLeaveMessage && !isHasView && LANTAVO.Desktop.Core.Session.UserSession.Current.IsTWArea;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion IMultiValueConverter 成员
    }

    /// <summary>
    /// Mirrors LeaveMessageSource01DataConverter with the viewed flag reversed, so for a last
    /// message in the TW area exactly one of the two returns true.
    /// </summary>
    public class LeaveMessageSource02DataConverter : System.Windows.Data.IMultiValueConverter
    {
        #region IMultiValueConverter 成员

        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isLastLeaveMessage = false;
            bool.TryParse(value[0].ToString(), out isLastLeaveMessage);
            bool isHasView = false;
            bool.TryParse(value[1].ToString(), out isHasView);
            return isLastLeaveMessage && isHasView && LANTAVO.Desktop.Core.Session.UserSession.Current.IsTWArea;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion IMultiValueConverter 成员
    }


    /// <summary>
    /// Defines the <see cref="MainWindow" />.
    /// </summary>
    public partial class MainWindow : WindowBase
    {
        #region Fields

        /// <summary>
        /// Being static, one lock object is shared by every MainWindow instance in the process.
        /// </summary>
        private static readonly object writeLock = new object();

        #endregion Fields

        private void ShowExportExcelError()
        {
            // TryFindResource gives null when the key is missing, and the cast gives null when the
            // resource is not a string.
            ScpMessageBox.Show(this.TryFindResource("IssuePrintToExcelERROR") as string, System.Windows.MessageBoxImage.Asterisk);
        }

        private void ShowExportExcelFinish()
        {
            ScpMessageBox.Show(this.TryFindResource("PrintFinish") as string, System.Windows.MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Defines the _log.
        /// </summary>
        private System.Action<IRestResponse<IssuesGetResponse>> _log = new System.Action<IRestResponse<IssuesGetResponse>>(response =>
        {
            // Details combine the exception text, when present, followed by the raw response body.
            var exception = response.ErrorException;
            StringBuilder exceptionInfo = new StringBuilder();
            if (exception != null)
            {
                exceptionInfo.AppendLine(exception.ToString());
            }
            exceptionInfo.Append(response.Content);
            string message = null;
            // When the helper cannot extract a message, the fixed fallback text is logged instead.
            if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out message, "Error getting Issue information"))
            {
                message = "Error getting Issue information";
            }
            // Every failure is logged under the IssuePrintToExcel category with the message and
            // the collected details.
            LogHelper.ExceptionLog("IssuePrintToExcel", message, exceptionInfo.ToString());
        });
    }
}
