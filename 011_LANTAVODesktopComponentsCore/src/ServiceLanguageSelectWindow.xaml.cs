/*
 * Dialog that explains the service-language choice for the current product and lets the user pick
 * one of the languages the caller passes in. On load it writes a two-line description, with the
 * product category and two resource texts in a highlight colour, then fills the combo box. The
 * session language is preselected when it is offered, otherwise the first entry. Confirm stores
 * the chosen language for the session's service region and product code and closes; an empty
 * choice shows a message and keeps the window open.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Configuration.ServiceLanguage;
using LANTAVO.Desktop.RestfulService.Language;
using LANTAVO.Desktop.Core.Session;

namespace LANTAVO.Desktop.Components.Core
{
    /// <summary>
    /// ServiceLanguageSelectWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ServiceLanguageSelectWindow : WindowBase
    {
        #region field

        /// <summary>
        /// Static, so every instance shares them: dark grey for ordinary text, blue for the
        /// highlighted parts.
        /// </summary>
        private static readonly Brush _contentBrush =
            new SolidColorBrush(Color.FromRgb(51, 51, 51));

        private static readonly Brush _highlightBrush =
            new SolidColorBrush(Color.FromRgb(0, 146, 243));

        /// <summary>
        /// Owned by the caller; LoadCanSelectLanguage writes DisplayName into these same objects.
        /// </summary>
        private List<LanguageInfo> _canSelectLanguageInfoList;

        #endregion

        public ServiceLanguageSelectWindow(Window owner, List<LanguageInfo> canSelectLanguageInfoList)
        {
            InitializeComponent();
            this.Owner = owner;
            this._canSelectLanguageInfoList = canSelectLanguageInfoList;
        }

        #region Event

        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            SetDescription();
            LoadCanSelectLanguage();
        }

        private void SetDescription()
        {
            UserSession loginDomain = UserSession.Current;
            // A line height of 25 with BlockLineHeight gives every line the same height, whatever
            // the sizes of the runs in it.
            Paragraph pg = new Paragraph() { LineHeight = 25, LineStackingStrategy = LineStackingStrategy.BlockLineHeight };
            pg.Margin = new Thickness(0);
            InlineCollection ils = pg.Inlines;
            ils.Add(new Bold(new Run(TryFindResource("ServiceLanguageSelectDescription1") as string))
            {
                Foreground = _contentBrush
            });
            ils.Add(new Bold(new Run(loginDomain.CustomerBasicInfo.ProductInfo.ProductCategory))
            {
                Foreground = _highlightBrush
            });
            ils.Add(new Bold(new Run(TryFindResource("ServiceLanguageSelectDescription2")
                as string))
            {
                Foreground = _contentBrush
            });
            // Line break between the bold first sentence and the plain second one.
            ils.Add(Environment.NewLine);
            ils.Add(new Run(TryFindResource("ServiceLanguageSelectDescription3")
                as string)
            {
                Foreground = _contentBrush
            });
            ils.Add(new Run(TryFindResource("ServiceLanguageSelectDescription4")
                as string)
            {
                Foreground = _highlightBrush
            });
            ils.Add(new Run(TryFindResource("ServiceLanguageSelectDescription5")
                as string)
            {
                Foreground = _contentBrush
            });
            ils.Add(new Run(TryFindResource("ServiceLanguageSelectDescription6")
                as string)
            {
                Foreground = _highlightBrush
            });
            ils.Add(new Run(TryFindResource("ServiceLanguageSelectDescription7")
                as string)
            {
                Foreground = _contentBrush
            });
            // Replaces what the document held, so calling this again does not append a second
            // paragraph.
            BlockCollection bc = rtbDescription.Document.Blocks;
            bc.Clear();
            bc.Add(pg);
        }

        private void LoadCanSelectLanguage()
        {
            List<LanguageInfo> canSelectLanguageInfoList = _canSelectLanguageInfoList;
            // With no languages the combo box stays empty, and Confirm only shows a warning.
            if (canSelectLanguageInfoList == null || canSelectLanguageInfoList.Count == 0)
            {
                return;
            }
            string currentLanguage = UserSession.Current.Language;
            string selectedValue = string.Empty;
            foreach (LanguageInfo info in canSelectLanguageInfoList)
            {
                // Display names come from resources keyed by the language code; a missing key
                // leaves DisplayName null.
                info.DisplayName = TryFindResource(info.Language) as string;
                if (info.Language == currentLanguage)
                {
                    selectedValue = currentLanguage;
                }
            }
            cbxServiceLanguage.ItemsSource = canSelectLanguageInfoList;
            // Preselects the session language when it is offered, otherwise the first entry.
            if (!string.IsNullOrEmpty(selectedValue))
            {
                cbxServiceLanguage.SelectedValue = selectedValue;
            }
            else
            {
                cbxServiceLanguage.SelectedIndex = 0;
            }
        }

        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            // Null when nothing is selected.
            object ckObj = cbxServiceLanguage.SelectedValue;
            if (ckObj == null)
            {
                ScpMessageBox.Show(TryFindResource("PleaseSelectServiceLanguage") as string,
                    MessageBoxImage.Warning);
                return;
            }
            string serviceLanguage = ckObj.ToString();
            if (string.IsNullOrWhiteSpace(serviceLanguage))
            {
                ScpMessageBox.Show(TryFindResource("SelectServiceLanguageIsEmpty") as string,
                    MessageBoxImage.Error);
                return;
            }
            UserSession currentSession = UserSession.Current;
            // The choice is stored per service region and product code.
            ServiceLanguageManager.Instance.UpdateConfig(currentSession.ServiceRegion,
                currentSession.CustomerBasicInfo.ProductInfo.ProductCode,
                serviceLanguage);
            Close();
        }

        #endregion
    }
}
