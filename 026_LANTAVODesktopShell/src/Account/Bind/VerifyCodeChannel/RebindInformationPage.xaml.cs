/*
 * Sends a service code, entered by the user, to the rebind service together with the user id held
 * in the "oldUserBasicInfo" application property. On success it raises NextClicked to move the
 * flow on. While the input box is empty it shows a resource prompt. On load the page draws a
 * three-step progress bar with step two current.
 */
using System.Windows;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.Authentication;
using LANTAVO.Desktop.Shell.Commands;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using RestSharp;

namespace LANTAVO.Desktop.Shell.Account.Bind.VerifyCodeChannel
{
    public partial class RebindInformationPage : CNavPage
    {
        private IUserBindService _userBindService;

        public RebindInformationPage()
        {
            InitializeComponent();
            _userBindService = new UserBindService();
        }

        /// <summary>
        /// Puts the prompt text back when the box is left blank or holds only whitespace.
        /// </summary>
        private void tbxServiceCode_LostFocus(object sender, RoutedEventArgs e)
        {
            if (tbxServiceCode.Text.Trim() == "")
            {
                tbxServiceCode.Text = TryFindResource("EnterServiceCode") as string;
            }
        }

        private void tbxServiceCode_GotFocus(object sender, RoutedEventArgs e)
        {
            // Replaces the matching prompt with a single space, which the Trim in the submit
            // handler removes before sending.
            if (tbxServiceCode.Text.Trim() == ((TryFindResource("EnterServiceCodeTrim") as string)))
            {
                tbxServiceCode.Text = " ";
            }
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The application property must hold a UserBasicInfo at this point; its UserId and the
            // trimmed box text make up the rebind request.
            UserBasicInfo loginUserBaiscInfo = Application.Current.Properties["oldUserBasicInfo"] as UserBasicInfo;

            var task = _userBindService.RebindUser(loginUserBaiscInfo.UserId,tbxServiceCode.Text.Trim());
            new AsyncRequestExecuter<UserBindResponse>()
                .ConfigureRequest(task)
                .UseResponseHander(
                    o =>
                    {
                        // A non-success code shows its mapped message and keeps the user on this
                        // page.
                        if (o.Code != ResponseCode.SUCCESS.ToString())
                        {
                            ScpMessageBox.Show(ResponseCode.GetMsg(o.Code), MessageBoxImage.Asterisk);
                            return;
                        }
                        // NextClicked is raised directly from the response handler, without going
                        // through the dispatcher.
                        NextClicked.Invoke(this, new EventArgs());

                    }
                )
                .Error((res) =>
                       {
                           string errorMsg;
                           // Uses a general error recognised by ResponseErrorHelper when one is
                           // found; otherwise it falls back to the RestSharp ErrorMessage.
                           if (!ResponseErrorHelper
                               .TryAnalysisGeneralError(res, out errorMsg))
                           {
                               errorMsg = res.ErrorMessage;

                           }
                           Dispatcher.Invoke(new Action(() =>
                            {
                                ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                            }));
                       }
                )
                .Execute();
        }

        private void CNavPage_Loaded(object sender, RoutedEventArgs e)
        {
            var control = new ProgressDisplayControl();
            // ActualWidth is measured by the time Loaded fires, so the bar is sized 20 units
            // narrower than the panel.
            control.Width = progress.ActualWidth - 20;
            control.Height = 100;
            control.StepCount = 3;
            control.CurrentStepNum = 2;
            // One label per step, in order, to match StepCount 3.
            control.ProgressStepCompletionTime = new List<string>
                                                      {
                                                         ( TryFindResource("VerifyInformation") as string),
                                              (TryFindResource("FillInServiceCode") as string),
                                              (TryFindResource("BindingSuccess") as string)

                                                      };
            progress.Children.Add(control);
            // LoadProgress is called after the control is added to the panel.
            control.LoadProgress();
        }
    }
}
