/*
 * Shows the platforms a user is authorised for as a list. The two-argument constructor stores the
 * user id and access token and creates the user service. When the window loads, the request runs
 * asynchronously with a spinner, and its result handler fills the list on the UI thread with one
 * PowerListItemControl per platform.
 */
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.Account.Model;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace LANTAVO.Desktop.Client.Announcement
{
    /// <summary>
    /// MyInformationWindow.xaml
    /// </summary>
    public partial class MyInformationWindow : WindowBase
    {
        private IUserService _userService;
        /// <summary>
        /// UserId
        /// </summary>
        private string _userId = "";
        /// <summary>
        /// Access token
        /// </summary>
        private string _accessToken = "";

        /// <summary>
        /// Constructor
        /// </summary>
        public MyInformationWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public MyInformationWindow(string userId, string accessToken)
            : this()
        {
            InitializeComponent();
            _userId = userId;
            _accessToken = accessToken;
            _userService = new UserService();
        }

        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            LoadMyInformation();
        }

        /// <summary>
        /// The request runs asynchronously with a spinner owned by this window; results come back
        /// through PlatformListResponseHandler.
        /// </summary>
        private void LoadMyInformation()
        {
            Spinner spinner = new Spinner();
            spinner.Owner = this;
            new AsyncRequestExecuter<List<SinglePlatform>>()
                .UseSpinner(spinner)
                .ConfigureRequest(_userService.GetUserAuthencationByUserId(_accessToken, _userId))
                .UseResponseHander(PlatformListResponseHandler)
                .Execute();

        }
        /// <summary>
        /// Receives the platform list from the asynchronous request and passes a non-empty one to
        /// LoadPlatformList.
        /// </summary>
        private void PlatformListResponseHandler(List<SinglePlatform> response)
        {
            try
            {
                // A null or empty response leaves the list untouched, so any earlier items stay.
                // Exceptions thrown while filling are caught and dropped.
                if (response != null)
                {
                    List<SinglePlatform> singlePlatformList = response;
                    if (singlePlatformList != null && singlePlatformList.Count > 0)
                    {
                        this.LoadPlatformList(singlePlatformList);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Load the platform list
        /// </summary>
        /// <param name="singlePlatformList"></param>
        private void LoadPlatformList(List<SinglePlatform> singlePlatformList)
        {
            // Dispatcher.Invoke lets this run from any thread. The list is cleared before
            // refilling, so each call replaces the items rather than adding to them.
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.listPower.Items.Clear();

                foreach (SinglePlatform item in singlePlatformList)
                {
                    ListBoxItem listBoxItem = new ListBoxItem();
                    PowerListItemControl powerListItemControl = new PowerListItemControl();
                    powerListItemControl.Platform = item;

                    listBoxItem.Content = powerListItemControl;
                    // A 1-pixel light grey bottom border separates the rows.
                    listBoxItem.BorderThickness = new Thickness(0, 0, 0, 1);
                    listBoxItem.BorderBrush = Brushes.LightGray;

                    this.listPower.Items.Add(listBoxItem);
                }
            }));
        }
    }
}
