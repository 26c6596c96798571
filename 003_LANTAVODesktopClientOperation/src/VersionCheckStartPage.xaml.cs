/*
 * Fetches module groups from the patch service and turns them into a page where each group shows a
 * header and a row of module toggles, each with its own start button. Loading clears the panel and
 * the selection, then sends an asynchronous request with a spinner owned by the page's window. The
 * success handler and the error handler each move their work onto the UI thread through the
 * Dispatcher. Toggles add or remove their module code in the shared selection list and echo their
 * caption into a text block. A start button replaces the selection with its single code and raises
 * ERPPatchCheckStarted.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService.ErpPatch;
using LANTAVO.Desktop.RestfulService.ErpPatch.Implement;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Desktop.RestfulService.ErpPatch.Model;
using RestSharp;
using LANTAVO.Desktop.RestfulService;
using System.Windows.Input;

namespace LANTAVO.Desktop.Client.Operation
{
    /// <summary>
    /// VersionCheckStartPage.xaml 的交互逻辑
    /// </summary>
    public partial class VersionCheckStartPage : CNavPage
    {
        /// <summary>
        /// Created in the constructor and used only to build the module request in LoadErpModules.
        /// </summary>
        private IErpPatchService _erpPatchService;
        /// <summary>
        /// Raised by StartButton_Click with the clicked start button as sender; at that moment
        /// ModuleSelectedList holds just that button's module code.
        /// </summary>
        public EventHandler ERPPatchCheckStarted;
        /// <summary>
        /// Holds module codes taken from control Tag values, shared by the toggle handler
        /// (add/remove) and the start handler (replace).
        /// </summary>
        private List<string> _moduleSelectedList = new List<string>();
        public List<string> ModuleSelectedList { get { return _moduleSelectedList; } }


        /// <summary>
        /// Receives every module code as InitWrapPanel builds each module; LoadErpModules clears
        /// only the selection, so each build appends to this list.
        /// </summary>
        public List<string> ModuleAllList { get { return _moduleAllList; } }
        private List<string> _moduleAllList = new List<string>() ; 

        public VersionCheckStartPage()
        {
            this.InitializeComponent();

            _erpPatchService = new ErpPatchService();
            _moduleSelectedList = new List<string>();
        }
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }
        
      
        private void btnNext_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }


        /// <summary>
        /// Runs on every Loaded event, so each time the page is loaded the module list is requested
        /// and rebuilt.
        /// </summary>
        private void CNavPage_Loaded(object sender, RoutedEventArgs e)
        {
            LoadErpModules();

        }
        private void LoadErpModules()
        {
            // Emptying the panel first keeps a repeated load from stacking a second copy of every
            // group.
            spModules.Children.Clear();
            _moduleSelectedList.Clear();

            var spinner = new Spinner();
            spinner.Owner = Window.GetWindow(this);

            // The builder runs the request asynchronously; the response handler and the error
            // handler each marshal onto the UI thread themselves.
            new AsyncRequestExecuter<ModulesGetResponse>()
                .UseSpinner(spinner)
                .ConfigureRequest(this._erpPatchService.GetErpModules(LANTAVO.Desktop.Core.Session.UserSession.Current.AccessToken,"37"))
                .UseResponseHander(ModulesGetResponseHandler)
                .Error(RequestErrorHandler)
                .Execute();
        }


        private void ModulesGetResponseHandler(ModulesGetResponse response)
        {
            // Invoke is synchronous, so the calling thread waits until the controls are built.
            Dispatcher.Invoke(new Action(() =>
            {
                // A code of "0" takes the success path; any other code is logged with the
                // response's ErrMsg and nothing is drawn.
                if (response.Code == "0")
                {
                    try
                    {
                        if (response != null)
                        {
                            ShowModules(response.Modules);
                        }

                    }
                    catch (Exception ex)
                    {
                        // An exception while building controls is logged, not rethrown, so groups
                        // added before the failure stay on screen.
                        LoggerUtils.ExceptionLog("Operation", this.TryFindResource("0001") as string, ex);

                    }
                }
                else
                {
                    LoggerUtils.ExceptionLog("Operation", this.TryFindResource("0002") as string, new Exception(response.ErrMsg));
                }
            }));

        }

        /// <summary>
        /// Each category becomes one vertical stack of header border over wrap panel, with a top
        /// margin of 10 between groups.
        /// </summary>
        private void ShowModules(List<ModuleInfo> moduleInfos)
        {
            foreach (ModuleInfo module in moduleInfos)
            {
                var stackContent = new StackPanel();
                stackContent.Margin = new Thickness(00, 10, 0, 0);
                stackContent.Children.Add(InitBorder(module.ModuleCategaroy));
                
                stackContent.Children.Add(InitWrapPanel(module.ModuleList));
                spModules.Children.Add(stackContent);
            }
        }

        /// <summary>
        /// The 45-high header draws only a 1-pixel bottom line and holds the icon followed by the
        /// category text.
        /// </summary>
        private Border InitBorder(string text)
        {
            Border border = new Border()
            {
                Height = 45,
                BorderThickness = new Thickness(00, 00, 00, 1),
                BorderBrush = (Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#FFE0E0E0")
            };

            StackPanel stakpanel = InitStackPanel(Orientation.Horizontal, new Thickness(00, 00,00, 00));
            stakpanel.Children.Add(InitImage());
            stakpanel.Children.Add(InitTextBlock(text));
            border.Child = stakpanel;

            return border;
        }
        private StackPanel InitStackPanel(Orientation or,Thickness tk)
        {
            return new StackPanel() {
                    Orientation=or
                ,Margin=tk
                };
        }
        private System.Windows.Controls.Image InitImage()
        {
            return new System.Windows.Controls.Image()
            {
                Width = 32,
                Margin = new Thickness(30, 0, 0, 0),
                Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Client.Operation.Resources.checkmodelitem.png")
            };
        }
        /// <summary>
        /// The image is read from a manifest resource in the executing assembly; any exception
        /// yields null, so the icon is left blank rather than failing the page.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage EmbeddedResourceToBitmapImage(string embeddedResource)
        {
            System.Windows.Media.Imaging.BitmapImage image = null;
            try
            {
                image = new System.Windows.Media.Imaging.BitmapImage();
                image.BeginInit();
                image.StreamSource = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(embeddedResource);
                image.EndInit();
            }
            catch (Exception)
            {
                image = null;
            }
            return image;
        }
        private TextBlock InitTextBlock(string text)
        {
            TextBlock txt = new TextBlock();
            txt.Text = text;
            txt.FontSize = 17;
            txt.Foreground = Brushes.DarkGray;
            txt.Margin = new System.Windows.Thickness(20, 10, 0, 0);
            txt.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            // This later assignment overrides the DarkGray set above, so the text uses this
            // colour.
            txt.Foreground = (Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#FFFF9A56");
            return txt;
        }
        private WrapPanel InitWrapPanel(List<ModuleAbstract> modules)
        {
            WrapPanel wp = new WrapPanel()
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(50, 00, 50, 00)
            };

            // Each module gets a vertical stack with its toggle above its start button, both
            // tagged with the module code.
            foreach (ModuleAbstract temp in modules)
            {
                StackPanel stackpanel = InitStackPanel(Orientation.Vertical, new Thickness(30, 10, 00, 0));
                stackpanel.Children.Add(InitToggleButton(temp.ModuleName,temp.ModuleCode));
                stackpanel.Children.Add(InitButton(temp.ModuleCode));
                wp.Children.Add(stackpanel);
                _moduleAllList.Add(temp.ModuleCode);
            }
            return wp;
        }

        /// <summary>
        /// Tag carries the module code that the click handler adds to or removes from the
        /// selection; the style comes from the page's own resources.
        /// </summary>
        private ToggleButton InitToggleButton(string content,string tag)
        {
           var  btn = new ToggleButton()
           {
               Width = 85,
               Height = 26,
               Content = content,
               Tag=tag,
               FontSize = 16,
               BorderThickness = new Thickness(0),
               BorderBrush = Brushes.Red,
               IsChecked = false,
               Foreground = Brushes.Black,
               Background = System.Windows.Media.Brushes.Transparent,
               Cursor=Cursors.Hand,
               Style = this.Resources["myToggleButton"] as System.Windows.Style
           };
            btn.Click += new RoutedEventHandler(ModuleToggleButton_Click);
            return btn;
        }
        /// <summary>
        /// The caption comes from the "Start" resource, and Tag holds the module code that
        /// StartButton_Click puts in the selection.
        /// </summary>
        private System.Windows.Controls.Button InitButton(string tag)
        {
            var  btn = new System.Windows.Controls.Button()
           {
               Foreground = System.Windows.Media.Brushes.White,
               Width = 80,
               Height = 20,
               Content = this.TryFindResource("Start")as string,
               Margin = new Thickness(0, 5, 0, 0),
               Style = this.Resources["myCheckButton"] as System.Windows.Style
           };
            btn.Click += new RoutedEventHandler(StartButton_Click);
            btn.Cursor = Cursors.Hand;
            btn.Tag = tag;
            return btn;
        }

        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var  btn = sender as System.Windows.Controls.Button;
                // Selection is replaced, not extended: with A and B toggled, clicking C's start
                // leaves only C, while toggle visuals and the text block are unchanged.
                _moduleSelectedList.Clear();
                _moduleSelectedList.Add(btn.Tag.ToString());
                // Any exception here, including one thrown by a subscriber, is swallowed by the
                // empty catch.
                ERPPatchCheckStarted(sender, e);
            }
            catch 
            {
                
            }
        }





        /// <summary>
        /// Checking gives the toggle a 1-pixel border and red text; unchecking restores a zero
        /// border and black text.
        /// </summary>
        private void ModuleToggleButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var button = sender as ToggleButton;
                if (button != null)
                {
                    if ((bool)button.IsChecked)
                    {
                        button.BorderThickness = new Thickness(1);
                        button.Foreground = Brushes.Red;
                        // The FindIndex guard keeps codes unique and stops the caption being
                        // appended twice for one module.
                        if (_moduleSelectedList.FindIndex(z => z == button.Tag.ToString()) < 0)
                        {
                            _moduleSelectedList.Add(button.Tag.ToString());
                            // Each caption is followed by two spaces, e.g. checking Sales then
                            // Stock gives "Sales  Stock  ".
                            txtSelectedModel.Text = txtSelectedModel.Text + button.Content + "  ";
                        }
                    }
                    else
                    {
                        button.BorderThickness = new Thickness(0);
                        button.Foreground = Brushes.Black;
                        _moduleSelectedList.RemoveAll(z => z == button.Tag.ToString());
                        // Unchecking removes the caption plus its two spaces, e.g. "Sales  Stock
                        // " becomes "Sales  " when Stock is cleared.
                        txtSelectedModel.Text = txtSelectedModel.Text.Replace(button.Content + "  ", "");
                    }
                }
            }
            catch
            {

            }
        }

       

        /// <summary>
        /// The raw error is logged first; the user then sees the general-error analysis if it
        /// succeeds, else the transport ErrorMessage, shown on the UI thread.
        /// </summary>
        private void RequestErrorHandler(IRestResponse<ModulesGetResponse> response)
        {
            string errorMsg;

            LoggerUtils.ExceptionLog("Operation", response.ErrorMessage, response.ErrorException);

            if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
            {
                errorMsg = response.ErrorMessage;
            }
            Dispatcher.Invoke(new Action(() => { ScpMessageBox.Show(errorMsg, MessageBoxImage.Hand); }));
        }
    }
}
