/*
 * Shows the current user's quick phrases in two list boxes: prListBox holds phrases whose Common
 * flag is false and prListBoxcommon holds those with Common set, each numbered from 1 in its
 * displayed order. InitData fetches the whole list through ChatPhraseService and rebuilds both
 * boxes inside Dispatcher.Invoke. It wires every PhraseControl's double-click and menu items back
 * to this panel and posts the resulting numbering to the service. The menu handlers delete, add,
 * swap a phrase with a neighbour or move it to a typed position, and each reordering fills the
 * shared phraseSortList and posts it through insertOrUpdatephraseSortList. Searchforphrase fills
 * the same boxes from a content query but hides the reordering items and posts no order. A left
 * double-click on a phrase raises DoubleClicked with its QuickPhrase.
 */
namespace LANTAVO.Desktop.Components.IM
{
    using RestSharp;

    using LANTAVO.Common;
    using LANTAVO.Desktop.Components.Core.Control;
    using LANTAVO.Desktop.Components.IM.Phrase;
    using LANTAVO.Desktop.MessageCenter;
    using LANTAVO.Desktop.MessageCenter.Implement;
    using LANTAVO.Desktop.RestfulService;
    using LANTAVO.Desktop.WPF.Utility;

    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Linq;
    public partial class QuickPhrasePanel : UserControl, ISupportTabContent
    {
        /// <summary>
        /// Backing field for UserChatRecord; the property setter compares against it so that only a
        /// changed record starts a reload.
        /// </summary>
        private UserChatRecord _userChatRecord;

        /// <summary>
        /// Scratch copy of a list box's current controls, used by MenuItem2_Click, sortup and
        /// sortupcommon; each clears it first, copies the items, clears the box and re-adds from
        /// this list, so the same control objects stay in the box.
        /// </summary>
        private List<PhraseControl> PhraseControlList = new List<PhraseControl>();
        /// <summary>
        /// Scratch list of phrases in their new order, built by moveto and commonmoveto from the
        /// box's items before the box is cleared and rebuilt from it.
        /// </summary>
        private List<QuickPhrase> PhraseList = new List<QuickPhrase>();

        /// <summary>
        /// Holds the positions last built for sending. InitData, moveto, commonmoveto, sortup and
        /// sortupcommon clear and refill it.
        /// </summary>
        List<QuickPhraseSort> phraseSortList = new List<QuickPhraseSort>();

        /// <summary>
        /// One response object reused for every order post; insertOrUpdatephraseSortList replaces
        /// its PhraseSortList each time before the call.
        /// </summary>
        QuickPhraseSortListResponse phraseSortListResponse = new QuickPhraseSortListResponse();

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="QuickPhrasePanel"/> class.
        /// </summary>
        public QuickPhrasePanel()
        {
            // Must run first so that the named elements null_C, null_P and the list boxes exist
            // before the lines below use them.
            this.InitializeComponent();
            // Both empty-state elements start visible; a rebuild collapses each one only after its
            // box receives at least one phrase.
            null_C.Visibility = Visibility.Visible;
            null_P.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QuickPhrasePanel"/> class.
        /// </summary>
        /// <param name="userChatRecord">
        /// The user chat record.
        /// </param>
        public QuickPhrasePanel(UserChatRecord userChatRecord, ChatRichTextBox chatRichTextBox = null)
            : this()
        {
            // Goes through the property instead of the field so the setter's change check applies:
            // a non-null record differs from the initial null field and starts InitData, while
            // passing null leaves the field equal and loads nothing.
            this.UserChatRecord = userChatRecord;
            null_C.Visibility = Visibility.Visible;
            null_P.Visibility = Visibility.Visible;
            // This field is read only by listMouseDoubleClick, so setting it after the reload has
            // started does not affect the load.
            this.chatRichTextBox = chatRichTextBox;
        }

        /// <summary>
        /// Public reset: shows both empty-state elements, detaches listMouseDoubleClick from both
        /// boxes and reloads with no row to select afterwards.
        /// </summary>
        public void QuickPhrasePanelInit()
        {
            null_C.Visibility = Visibility.Visible;
            null_P.Visibility = Visibility.Visible;
            // Removing a handler that is not attached leaves the event unchanged, so this method
            // can be called repeatedly without error.
            prListBoxcommon.MouseDoubleClick -= listMouseDoubleClick;
            prListBox.MouseDoubleClick -= listMouseDoubleClick;
            // Passing null means the rebuild neither scrolls to nor selects any row.
            this.InitData(null);
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets or sets the user chat record.
        /// </summary>
        public UserChatRecord UserChatRecord
        {
            get
            {
                return this._userChatRecord;
            }

            set
            {
                // Assigning the record already held does nothing, so setting the same record twice
                // loads only once.
                if (this._userChatRecord != value)
                {
                    this._userChatRecord = value;
                    // InitData reads the user id and token from ChatConst.CurrentUser, not from
                    // the record, so the record only decides when a load happens.
                    this.InitData();
                }
            }
        }

        #endregion
        #region Public Events

        /// <summary>
        /// 双击一条快捷短语.
        /// </summary>
        public event EventHandler<QuickPhraseEventArgs> DoubleClicked;

        public bool IsTextService { get; set; }

        public event EventHandler<ClosingEventArgs> ControlClosing;

        /// <summary>
        /// Returns true unconditionally, so the panel never holds up closing.
        /// </summary>
        public bool CloseControl()
        {
            return true;
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Should not use this method since already merged into the close Logic.
        /// </summary>
        public void CloseWithoutTip( bool needSendMsg = true )
        {
        }

        #endregion
        #region Methods

        /// <summary>
        /// Creates a service per call, places the given list into the shared response object and
        /// posts it with the current user's access token; InitData, moveto, commonmoveto and
        /// sendphraseSortList all send positions through here.
        /// </summary>
        private void insertOrUpdatephraseSortList(List<QuickPhraseSort> phraseSortList)
        {
            IChatPhraseService chatservice = new ChatPhraseService();
            phraseSortListResponse.PhraseSortList = phraseSortList;
            chatservice.addQuickPhraseSortList( ChatConst.CurrentUser.AccessToken, phraseSortListResponse);
        }
        /// <summary>
        /// Numbers the phrases of a list box from 1 in their order there and sends that order.
        /// </summary>
        private void sendphraseSortList(ListBox listBox)
        {
            // Clears the shared list so that only this box's positions are sent, not whatever the
            // last rebuild left in it.
            phraseSortList.Clear();
            long sendno = 0;
            foreach (object child in listBox.Items)
            {
                sendno++;
                QuickPhraseSort thequickphraseSort = new QuickPhraseSort();
                thequickphraseSort.UserId = ChatConst.CurrentUser.UserId;
                thequickphraseSort.Quickphraseid = (child as PhraseControl).QuickPhrase.Id;
                thequickphraseSort.SortNO = sendno;
                phraseSortList.Add(thequickphraseSort);
            }
            insertOrUpdatephraseSortList(phraseSortList);
        }
        /// <summary>
        /// 初始化短语
        /// </summary>
        private void InitData( PhraseControl temp = null )
        {
            // Loads the full phrase list for the current user; both the response and the error
            // handler do their UI work inside Dispatcher.Invoke.
            Task<IRestResponse<QuickPhraseListResponse>> task = new ChatPhraseService().GetQuickPhraseList(ChatConst.CurrentUser.UserId, ChatConst.CurrentUser.AccessToken);
            new AsyncRequestExecuter<QuickPhraseListResponse>()
              .ConfigureRequest(task)
              .UseResponseHander((res) =>
              {
                  this.Dispatcher.Invoke(new Action(() =>
                  {
                      // Only a response with Code "200" rebuilds the boxes; any other code is
                      // logged below and both boxes keep their contents.
                      if (res != null && res.Code == "200")
                      {
                          #region 桌面短语

                          // The non-common box is emptied before PhraseList is checked, so a null
                          // list leaves it empty and returns before the common box or either
                          // empty-state element is touched.
                          this.prListBox.Items.Clear();

                          if (res.PhraseList == null)
                          {
                              return;
                          }

                          // sortno counts only the non-common phrases, so positions run 1..n
                          // within this box however the common ones are interleaved: a server list
                          // of non-common, common, non-common gives positions 1 and 2.
                          long sortno = 0;
                          ListBoxItem listitemnew = new ListBoxItem();
                          // The shared list is reused: it first collects this box's positions, is
                          // posted, then is cleared and refilled for the common box further down.
                          this.phraseSortList.Clear();
                          foreach (QuickPhrase p in res.PhraseList)
                          {
                              PhraseControl Tx = new PhraseControl(p);
                              // Both loops walk the whole server list, each keeping one value of
                              // the Common flag, so every phrase ends up in exactly one box and in
                              // server order.
                              if (! Tx.QuickPhrase.Common)
                              {
                                  sortno++;
                                  // sortNO first takes the stored SortNO, then setsortNO is given
                                  // the running count in both branches, so the row number comes
                                  // from server order whether the stored SortNO is 0 or not.
                                  Tx.sortNO = Tx.QuickPhrase.SortNO;
                                  if (p.SortNO == 0)
                                  {
                                      Tx.setsortNO(sortno, false);
                                  }
                                  else
                                  {
                                      Tx.setsortNO(sortno, false);
                                  }

                                  // One record of user, phrase id and running position per phrase;
                                  // the list is posted after the loop, so the service's numbers
                                  // are rewritten to match the displayed order.
                                  QuickPhraseSort thequickphraseSort = new QuickPhraseSort();

                                  thequickphraseSort.UserId = ChatConst.CurrentUser.UserId;
                                  thequickphraseSort.Quickphraseid = Tx.QuickPhrase.Id;
                                  thequickphraseSort.SortNO = sortno;
                                  phraseSortList.Add(thequickphraseSort);
                                  // Rows in this box handle MenuItem1 (delete), MenuItem2,
                                  // MenuItem3 (move up), MenuItem4 (move down) and MenuItem7 (move
                                  // to a position); MenuItem5 and MenuItem6 are the common box's
                                  // up and down items and are hidden here.
                                  Tx.MouseDoubleClick += this.Tx_MouseDoubleClick;
                                  Tx.MenuItem1.Click += MenuItem1_Click;
                                  Tx.MenuItem2.Click += MenuItem2_Click;
                                  Tx.MenuItem3.Click += MenuItem3_Click;
                                  Tx.MenuItem4.Click += MenuItem4_Click;
                                  Tx.MenuItem7.Click += MenuItem7_Click;
                                  Tx.MenuItem5.Visibility = Visibility.Collapsed;
                                  Tx.MenuItem6.Visibility = Visibility.Collapsed;
                                  // temp is a control from before a delete or an add, and it is
                                  // not in the rebuilt box, so it is replaced by the new control
                                  // carrying the same Id so that this control can be selected
                                  // afterwards.
                                  if (temp != null)
                                  {
                                      if (temp.QuickPhrase.Id == Tx.QuickPhrase.Id)
                                      {
                                          temp = Tx;
                                      }
                                  }

                                  // The first row has no row above it, so its move-up item is
                                  // disabled.
                                  if (sortno == 1)
                                  {
                                      Tx.MenuItem3.IsEnabled = false;
                                  }
                                  this.prListBox.Items.Add(Tx);
                              }
                          }
                          // Posting and the last-row adjustment run only when at least one phrase
                          // went into this box; because the box holds exactly sortno items, index
                          // sortno - 1 is the last row, whose move-down item is disabled.
                          if (sortno >= 1)
                          {
                              insertOrUpdatephraseSortList(phraseSortList);
                              (prListBox.Items[((int)sortno - 1)] as PhraseControl).MenuItem4.IsEnabled = false;
                              this.null_P.Visibility = Visibility.Collapsed;
                              // When temp still carries Id 0 (no phrase matched it), the first row
                              // is selected instead; otherwise the matched row is scrolled into
                              // view, selected and focused.
                              if (temp != null)
                              {
                                  if (temp.QuickPhrase.Id == 0)
                                  {
                                      temp = prListBox.Items[0] as PhraseControl;
                                  }
                                  this.prListBox.ScrollIntoView(temp);
                                  prListBox.SelectedItem = temp;
                                  prListBox.Focus();
                              }
                          }
                          else
                          {
                              // No non-common phrase came back, so the empty-state element for
                              // this box is shown again.
                              this.null_P.Visibility = Visibility.Visible;
                          }

                          #endregion

                          #region 通用短语

                          // The counter and the shared list start over so the common box is
                          // numbered from 1 independently of the other box.
                          sortno = 0;
                          this.prListBoxcommon.Items.Clear();
                          phraseSortList.Clear();
                          foreach (QuickPhrase p in res.PhraseList)
                          {
                              PhraseControl Tx = new PhraseControl(p);
                              // Rows in this box use MenuItem5 (up), MenuItem6 (down) and
                              // MenuItem7 through MenuItem7_1_Click, which acts on
                              // prListBoxcommon; the other box's items 1 to 4 are hidden.
                              if (Tx.QuickPhrase.Common)
                              {
                                  sortno++;
                                  if (p.SortNO == 0)
                                  {
                                      Tx.setsortNO(sortno, false);
                                  }
                                  else
                                  {
                                      Tx.setsortNO(sortno, false);
                                  }

                                  Tx.MouseDoubleClick += this.Tx_MouseDoubleClick;
                                  Tx.MenuItem5.Click += MenuItem5_Click;
                                  Tx.MenuItem6.Click += MenuItem6_Click;
                                  Tx.MenuItem7.Click += MenuItem7_1_Click;
                                  Tx.MenuItem1.Visibility = Visibility.Collapsed;
                                  Tx.MenuItem2.Visibility = Visibility.Collapsed;
                                  Tx.MenuItem3.Visibility = Visibility.Collapsed;
                                  Tx.MenuItem4.Visibility = Visibility.Collapsed;

                                  // The top row's move-up item is disabled here, and the last
                                  // row's move-down item after the loop.
                                  if (sortno == 1)
                                  {
                                      Tx.MenuItem5.IsEnabled = false;
                                  }
                                  QuickPhraseSort thequickphraseSort = new QuickPhraseSort();

                                  thequickphraseSort.UserId = ChatConst.CurrentUser.UserId;
                                  thequickphraseSort.Quickphraseid = Tx.QuickPhrase.Id;
                                  thequickphraseSort.SortNO = sortno;
                                  phraseSortList.Add(thequickphraseSort);
                                  this.prListBoxcommon.Items.Add(Tx);
                              }
                          }
                          // As above, index sortno - 1 is the last row of the common box because
                          // it holds exactly sortno items.
                          if (sortno >= 1)
                          {
                              insertOrUpdatephraseSortList(phraseSortList);
                              this.null_C.Visibility = Visibility.Collapsed;
                              (prListBoxcommon.Items[((int)sortno - 1)] as PhraseControl).MenuItem6.IsEnabled = false;
                          }
                          else
                          {
                              this.null_C.Visibility = Visibility.Visible;
                          }

                          #endregion
                      }
                      else
                      {
                          // A non-200 code only logs the service's ErrMsg; nothing is shown to the
                          // user on this path.
                          LogHelper.ExceptionLog("Chat", "get phrase error", res.ErrMsg);
                      }
                  }));
              })
              .Error((response) =>
              {
                  // Transport or request failure: the exception, response content and error
                  // message are logged, then a message box shows either the text
                  // TryAnalysisGeneralError extracts or the ConnectError resource.
                  if (response.ErrorException != null)
                  {
                      LogHelper.ExceptionLog("Chat", "get phrase error", response.ErrorException);
                  }
                  LogHelper.ExceptionLog("Chat", "get phrase error", response.Content);
                  LogHelper.ExceptionLog("Chat", "get phrase error", response.ErrorMessage);

                  this.Dispatcher.Invoke(new Action(() =>
                  {
                      string msg;
                      // When TryAnalysisGeneralError finds no general error in the response, the
                      // generic ConnectError resource text is used instead.
                      if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out msg))
                      {
                          msg = TryFindResource("ConnectError") as string;
                      }
                      ScpMessageBox.Show(msg, MessageBoxImage.Error);
                  }));
              })
              .Execute();
        }

        /// <summary>
        /// The tx_ mouse double click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void Tx_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button double-click from a PhraseControl raises DoubleClicked; other
            // buttons and other senders are ignored.
            if (e.ChangedButton == MouseButton.Left)
            {
                var tx = sender as PhraseControl;
                if (tx != null)
                {
                    if (this.DoubleClicked != null)
                    {
                        // The panel, not the row, is passed as sender; only the clicked row's
                        // QuickPhrase travels in the event arguments.
                        this.DoubleClicked(this, new QuickPhraseEventArgs { QuickPhrase = tx.QuickPhrase });
                    }
                }
            }
        }

        /// <summary>
        /// Searches the phrases by the text in the search box.
        /// </summary>
        private void Searchforphrase()
        {
            // Searches by the current text of txtSearch for the current user; the response
            // handling mirrors InitData's split into the two boxes.
            Task<IRestResponse<QuickPhraseListResponse>> task =
               new ChatPhraseService().GetQuickPhraseListByContent(ChatConst.CurrentUser.UserId, this.txtSearch.Text, ChatConst.CurrentUser.AccessToken);
            new AsyncRequestExecuter<QuickPhraseListResponse>()
              .ConfigureRequest(task)
              .UseResponseHander((res) =>
              {
                  this.Dispatcher.Invoke(new Action(() =>
                  {
                      if (res != null && res.Code == "200")
                      {
                          // As in InitData, a null PhraseList leaves this box empty and returns
                          // before the common box is rebuilt.
                          this.prListBox.Items.Clear();

                          if (res.PhraseList == null)
                          {
                              return;
                          }

                          // Here sortno only counts matches for the empty-state element and the
                          // last-row lookup; no positions are collected or posted, so a search
                          // never changes the stored order.
                          long sortno = 0;
                          foreach (QuickPhrase p in res.PhraseList)
                          {
                              PhraseControl Tx = new PhraseControl(p);
                              if (!Tx.QuickPhrase.Common)
                              {
                                  sortno++;

                                  Tx.MouseDoubleClick += this.Tx_MouseDoubleClick;
                                  Tx.MenuItem1.Click += MenuItem1_Click;
                                  Tx.MenuItem2.Click += MenuItem2_Click;
                                  Tx.MenuItem3.Click += MenuItem3_Click;
                                  Tx.MenuItem4.Click += MenuItem4_Click;
                                  Tx.MenuItem7.Click += MenuItem7_Click;
                                  // In search results a non-common row keeps only MenuItem1 and
                                  // MenuItem2 visible; the up, down and move-to items are
                                  // collapsed along with the common box's items.
                                  Tx.MenuItem3.Visibility = Visibility.Collapsed;
                                  Tx.MenuItem4.Visibility = Visibility.Collapsed;
                                  Tx.MenuItem5.Visibility = Visibility.Collapsed;
                                  Tx.MenuItem6.Visibility = Visibility.Collapsed;
                                  Tx.MenuItem7.Visibility = Visibility.Collapsed;
                                  this.prListBox.Items.Add(Tx);
                              }
                          }
                          // The last match's move-down item is disabled as in InitData, even
                          // though that item is collapsed on these rows.
                          if (sortno >= 1)
                          {
                              (prListBox.Items[((int)sortno - 1)] as PhraseControl).MenuItem4.IsEnabled = false;
                              this.null_P.Visibility = Visibility.Collapsed;
                          }
                          else
                          {
                              this.null_P.Visibility = Visibility.Visible;
                          }

                          sortno = 0;
                          this.prListBoxcommon.Items.Clear();
                          foreach (QuickPhrase p in res.PhraseList)
                          {
                              PhraseControl Tx = new PhraseControl(p);
                              if (Tx.QuickPhrase.Common)
                              {
                                  sortno++;
                                  // Common matches keep the stored SortNO in sortNO and setsortNO
                                  // is not called, unlike InitData, which numbers rows by their
                                  // position.
                                  Tx.sortNO = Tx.QuickPhrase.SortNO;
                                  Tx.MouseDoubleClick += this.Tx_MouseDoubleClick;
                                  Tx.MenuItem5.Click += MenuItem5_Click;
                                  Tx.MenuItem6.Click += MenuItem6_Click;
                                  Tx.MenuItem7.Click += MenuItem7_1_Click;
                                  Tx.MenuItem1.Visibility = Visibility.Collapsed;
                                  Tx.MenuItem2.Visibility = Visibility.Collapsed;
                                  Tx.MenuItem3.Visibility = Visibility.Collapsed;
                                  Tx.MenuItem4.Visibility = Visibility.Collapsed;
                                  Tx.MenuItem5.Visibility = Visibility.Collapsed;
                                  Tx.MenuItem6.Visibility = Visibility.Collapsed;
                                  Tx.MenuItem7.Visibility = Visibility.Collapsed;
                                  // Beyond collapsing every item, the context menu of the row's
                                  // inner phraseListBox is collapsed, so a common search result
                                  // offers only the double-click.
                                  Tx.phraseListBox.ContextMenu.Visibility = Visibility.Collapsed;
                                  if (sortno == 1)
                                  {
                                      Tx.MenuItem5.IsEnabled = false;
                                  }
                                  this.prListBoxcommon.Items.Add(Tx);
                              }
                          }
                          if (sortno >= 1)
                          {
                              this.null_C.Visibility = Visibility.Collapsed;
                              (prListBoxcommon.Items[((int)sortno - 1)] as PhraseControl).MenuItem6.IsEnabled = false;
                          }
                          else
                          {
                              this.null_C.Visibility = Visibility.Visible;
                          }
                      }
                      else
                      {
                          LogHelper.ExceptionLog("Chat", "get phrase error", res.ErrMsg);
                      }
                  }));
              })
              .Error((response) =>
              {
                  if (response.ErrorException != null)
                  {
                      LogHelper.ExceptionLog("Chat", "get phrase error", response.ErrorException);
                  }
                  LogHelper.ExceptionLog("Chat", "get phrase error", response.Content);
                  LogHelper.ExceptionLog("Chat", "get phrase error", response.ErrorMessage);

                  this.Dispatcher.Invoke(new Action(() =>
                  {
                      string msg;
                      if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out msg))
                      {
                          msg = TryFindResource("ConnectError") as string;
                      }
                      ScpMessageBox.Show(msg, MessageBoxImage.Error);
                  }));
              })
              .Execute();
        }
        /// <summary>
        /// The txt search_ key down.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // Only the Return key starts a search; typing alone only toggles the watermark in
            // txtSearch_TextChanged.
            if (e.Key == Key.Return)
            {
                Searchforphrase();
            }
        }

        /// <summary>
        /// The txt search_ text changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The watermark label is shown only while the search box is empty; Hidden keeps its
            // layout space when text is present.
            if (this.txtSearch.Text == "")
            {
                this.lblWaterMark.Visibility = Visibility.Visible;
            }
            else
            {
                this.lblWaterMark.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The refresh_ mouse left button up.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void refresh_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Reloads the full list and empties the search box; emptying it fires TextChanged,
            // which shows the watermark again.
            this.InitData();
            this.txtSearch.Text = "";
        }

        /// <summary>
        /// The menu item 1_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void MenuItem1_Click(object sender, RoutedEventArgs e)
        {
            // Acts on the row selected in prListBox, not on the menu's sender, and sends the
            // delete only after the user answers Yes in the confirmation box.
            PhraseControl TargetPhraseControl = this.prListBox.SelectedItem as PhraseControl;
            if (ScpMessageBox.Show2(TryFindResource("deleteprompt") as string, TryFindResource("wraning") as string, ScpMessageButtonType.YesNo, 350d, 90d, MessageBoxImage.Information, null) == MessageBoxResult.Yes)
            {
                Task<IRestResponse<QuickPhrase>> task = new ChatPhraseService().deleteById(TargetPhraseControl.QuickPhrase.Id, ChatConst.CurrentUser.AccessToken);
                new AsyncRequestExecuter<QuickPhrase>()
                  .ConfigureRequest(task)
                  .UseResponseHander((res) =>
                  {
                      // Any successful response reloads both boxes, passing the deleted row's
                      // control as the selection target.
                      this.InitData(TargetPhraseControl);
                  })
                  .Error((response) =>
                  {
                      // A failed delete is only logged; the list stays as shown and no message box
                      // appears.
                      if (response.ErrorException != null)
                      {
                          LogHelper.ExceptionLog("Chat", "get phrase error", response.ErrorException);
                      }
                      LogHelper.ExceptionLog("Chat", "delete phrase error", response.Content);
                      LogHelper.ExceptionLog("Chat", "delete phrase error", response.ErrorMessage);
                  })
                  .Execute();
            }
        }

        /// <summary>
        /// The menu item 2_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void MenuItem2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Copies every control of prListBox, clears the box and re-adds the same controls
                // in the same order, assigning each QuickPhrase to itself on the way, then
                // reselects and focuses the row that was selected.
                PhraseControl TargetPhraseControl = this.prListBox.SelectedItem as PhraseControl;
                // The work runs through Dispatcher.Invoke, and any exception it raises is caught
                // and logged below instead of escaping the click handler.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.PhraseControlList.Clear();
                    foreach (object child in this.prListBox.Items)
                    {
                        var TempPhraseControl = child as PhraseControl;
                        this.PhraseControlList.Add(TempPhraseControl);
                    }

                    this.prListBox.Items.Clear();

                    foreach (PhraseControl Tx in this.PhraseControlList)
                    {
                        Tx.QuickPhrase = Tx.QuickPhrase;
                        this.prListBox.Items.Add(Tx);
                    }
                    this.prListBox.ScrollIntoView(TargetPhraseControl);
                    prListBox.SelectedItem = TargetPhraseControl;
                    prListBox.Focus();
                }));
            }
            catch (Exception ex)
            {
                LANTAVO.Common.LoggerUtils.ExceptionLog("QuickPhrasePanel", "MenuItem2_Click", ex);
            }
        }

        /// <summary>
        /// The edit_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void edit_Click(object sender, RoutedEventArgs e)
        {
            // Reloads both boxes from the service with no row to select afterwards.
            this.InitData();
        }

        /// <summary>
        /// The menu item 3_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void MenuItem3_Click(object sender, RoutedEventArgs e)
        {
            // Moves the selected row up one place by swapping it with its neighbour: a row
            // numbered 3 becomes sortup(3, 2).
            PhraseControl phrasetemp = prListBox.SelectedItem as PhraseControl;
            this.sortup(phrasetemp.sortNO, phrasetemp.sortNO - 1);
        }

        /// <summary>
        /// The menu item 4_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void MenuItem4_Click(object sender, RoutedEventArgs e)
        {

            // Moves the selected row down one place: a row numbered 3 becomes sortup(3, 4); on the
            // last row sortup finds the target out of range and changes nothing.
            PhraseControl phrasetemp = prListBox.SelectedItem as PhraseControl;
            this.sortup(phrasetemp.sortNO, phrasetemp.sortNO + 1);
        }

        /// <summary>
        /// The menu item 5_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void MenuItem5_Click(object sender, RoutedEventArgs e)
        {
            // Same as the move-up item but for the common box, using the selected row of
            // prListBoxcommon.
            PhraseControl phrasetemp = prListBoxcommon.SelectedItem as PhraseControl;
            this.sortupcommon(phrasetemp.sortNO, phrasetemp.sortNO - 1);
        }

        /// <summary>
        /// The menu item 6_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void MenuItem6_Click(object sender, RoutedEventArgs e)
        {
            // Move-down for the common box; a target past the last row is rejected inside
            // sortupcommon.
            PhraseControl phrasetemp = prListBoxcommon.SelectedItem as PhraseControl;
            this.sortupcommon(phrasetemp.sortNO, phrasetemp.sortNO + 1);
        }

        /// <summary>
        /// The menu item 7_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void MenuItem7_Click(object sender, RoutedEventArgs e)
        {
            // Opens the move-to dialog modally and acts only when it closes with IsOK, reading the
            // target position from texSortno.
            PhraseMoveToWin phrasemovetowin = new PhraseMoveToWin();
            phrasemovetowin.ShowDialog();
            if (phrasemovetowin.IsOK)
            {
                // A target beyond the row count is reported and then clamped to the count: with
                // five rows, typing 9 shows the prompt and moves the phrase to 5. Values below 1
                // are not clamped here; moveto returns without changing the box for them.
                if (long.Parse(phrasemovetowin.texSortno.Text) > prListBox.Items.Count)
                {
                    ScpMessageBox.Show2(TryFindResource("moveprompt2") as string, TryFindResource("prompt") as string, ScpMessageButtonType.OK, 500d, 200d, MessageBoxImage.Information, null);
                    phrasemovetowin.texSortno.Text = prListBox.Items.Count.ToString();
                }
                // The row to move is the selected one, identified by its sortNO position.
                PhraseControl phrasetemp = prListBox.SelectedItem as PhraseControl;
                this.moveto(phrasetemp.sortNO, long.Parse(phrasemovetowin.texSortno.Text));
            }
        }

        /// <summary>
        /// The menu item 7_ 1_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void MenuItem7_1_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as MenuItem7_Click but clamps against and reorders prListBoxcommon through
            // commonmoveto.
            PhraseMoveToWin phrasemovetowin = new PhraseMoveToWin();
            phrasemovetowin.ShowDialog();
            if (phrasemovetowin.IsOK)
            {
                if (long.Parse(phrasemovetowin.texSortno.Text) > prListBoxcommon.Items.Count)
                {
                    ScpMessageBox.Show2(TryFindResource("moveprompt2") as string, TryFindResource("prompt") as string, ScpMessageButtonType.OK, 500d, 200d, MessageBoxImage.Information, null);
                    phrasemovetowin.texSortno.Text = prListBoxcommon.Items.Count.ToString();
                }
                PhraseControl phrasetemp = prListBoxcommon.SelectedItem as PhraseControl;
                this.commonmoveto(phrasetemp.sortNO, long.Parse(phrasemovetowin.texSortno.Text));
            }
        }

        /// <summary>
        /// The bgadd_ mouse left button down.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void bgadd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Collects a new phrase through phrasewindows in "add" mode; only when the dialog
            // reports IsOk is it posted, always as a non-common phrase of the current user, and on
            // success both boxes are reloaded.
            QuickPhrase phrasetemp = new QuickPhrase();
            PhraseControl TargetPhraseControl = new PhraseControl();

            phrasewindows phrasewindows = new phrasewindows(TryFindResource("AddQuickPhrase2") as string, phrasetemp);//打开一个添加窗口
            phrasewindows.status = "add";
            phrasewindows.ShowDialog();
            // The wrapper control carries the new phrase so InitData can select the row whose Id
            // matches it, or the first row when that Id is 0.
            TargetPhraseControl.QuickPhrase = phrasetemp;
            if (phrasewindows.IsOk)
            {//如果存入了东西
                // The content is taken from the dialog's text box after it closes, overwriting
                // whatever the dialog left in phrasetemp.Content.
                phrasetemp.Content = phrasewindows.texphrasee.Text;
                phrasetemp.Common = false;
                phrasetemp.UserId = ChatConst.CurrentUser.UserId;
                Task<IRestResponse<QuickPhrase>> task = new ChatPhraseService().addQuickPhrase(ChatConst.CurrentUser.AccessToken, phrasetemp);
                new AsyncRequestExecuter<QuickPhrase>()
                  .ConfigureRequest(task)
                  .UseResponseHander((res) =>
                  {
                      // The reload runs for any successful response; a failure below is only
                      // logged.
                      this.InitData(TargetPhraseControl);
                  })
                  .Error((response) =>
                  {
                      if (response.ErrorException != null)
                      {
                          LogHelper.ExceptionLog("Chat", "get phrase error", response.ErrorException);
                      }
                      LogHelper.ExceptionLog("Chat", "delete phrase error", response.Content);
                      LogHelper.ExceptionLog("Chat", "delete phrase error", response.ErrorMessage);
                  })
                  .Execute();
            }
        }
        /// <summary>
        /// The moveto.排序
        /// </summary>
        /// <param name="Current">
        /// The current.
        /// </param>
        /// <param name="Target">
        /// The target.
        /// </param>
        private void moveto(long Current, long Target)
        {
            // Moves the phrase at 1-based position Current to position Target in prListBox,
            // rebuilds the box with new controls and posts the new numbering.
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // tempPhrase is the phrase being moved; the loop then builds the new order in
                    // PhraseList by skipping it at Current and inserting it at Target.
                    PhraseList.Clear();
                    QuickPhrase tempPhrase = new QuickPhrase();
                    QuickPhrase tempPhrasecurrent = new QuickPhrase();
                    tempPhrase = (prListBox.Items[((int)Current - 1)] as PhraseControl).QuickPhrase;
                    long newsortno = 0;
                    phraseSortList.Clear();
                    foreach (object child in prListBox.Items)
                    {
                        newsortno++;
                        var TempPhraseControl = child as PhraseControl;
                        QuickPhrase tempPhrasechild = new QuickPhrase();
                        tempPhrasechild = TempPhraseControl.QuickPhrase;
                        // Moving up inserts the phrase before the child at Target, moving down
                        // inserts it after: with A B C D, moving 4 to 2 gives A D B C and moving 1
                        // to 3 gives B C A D; when Current equals Target the phrase is inserted
                        // and its own slot skipped, so the order is unchanged.
                        if (newsortno == (int)Target && Current >= Target)
                        {
                            PhraseList.Add(tempPhrase);
                        }
                        if (newsortno != (int)Current)
                        {
                            PhraseList.Add(tempPhrasechild);
                        }
                        if (newsortno == (int)Target && Current < Target)
                        {
                            PhraseList.Add(tempPhrase);
                        }
                    }

                    // Checked after the loop, when newsortno equals the row count; an out-of-range
                    // Target returns with the box untouched, though phraseSortList has already
                    // been cleared.
                    if (Target < 1 || Target > newsortno)
                        return;
                    // All old controls are dropped and new ones created, so every handler and menu
                    // state has to be set up again below exactly as InitData does.
                    prListBox.Items.Clear();
                    newsortno = 0;
                    PhraseControl Tempphrasecontrol = new PhraseControl();

                    foreach (QuickPhrase p in PhraseList)
                    {
                        newsortno++;
                        PhraseControl Tx = new PhraseControl();
                        QuickPhrase tempphrase = p;
                        Tx.QuickPhrase = tempphrase;
                        // Each rebuilt row is numbered by its new position, so sortNO stays equal
                        // to the row index plus one for later moves.
                        Tx.setsortNO(newsortno, false);
                        Tx.MouseDoubleClick += this.Tx_MouseDoubleClick;
                        Tx.MenuItem1.Click += MenuItem1_Click;
                        Tx.MenuItem2.Click += MenuItem2_Click;
                        Tx.MenuItem3.Click += MenuItem3_Click;
                        Tx.MenuItem4.Click += MenuItem4_Click;
                        Tx.MenuItem7.Click += MenuItem7_Click;
                        Tx.MenuItem5.Visibility = Visibility.Collapsed;
                        Tx.MenuItem6.Visibility = Visibility.Collapsed;

                        if (newsortno == 1)
                        {
                            Tx.MenuItem3.IsEnabled = false;
                        }

                        // By construction the phrase at slot Target is the moved one, so the
                        // reassignment keeps it there; this control is remembered for selection
                        // after the rebuild.
                        if (newsortno == Target)
                        {
                            Tx.QuickPhrase = tempPhrase;
                            Tx.setsortNO(newsortno, false);
                            this.prListBox.Items.Add(Tx);
                            Tempphrasecontrol = Tx;
                        }
                        else
                        {
                            this.prListBox.Items.Add(Tx);
                        }
                        QuickPhraseSort thequickphraseSort = new QuickPhraseSort();

                        thequickphraseSort.UserId = ChatConst.CurrentUser.UserId;
                        thequickphraseSort.Quickphraseid = Tx.QuickPhrase.Id;
                        thequickphraseSort.SortNO = newsortno;
                        phraseSortList.Add(thequickphraseSort);


                    }

                    // Posts the new order and disables the last row's move-down item and the first
                    // row's move-up item; all other rows are new controls with those items
                    // enabled.
                    if (newsortno >= 1)
                    {
                        insertOrUpdatephraseSortList(phraseSortList);
                        (prListBox.Items[((int)newsortno - 1)] as PhraseControl).MenuItem4.IsEnabled = false;
                        (prListBox.Items[0] as PhraseControl).MenuItem3.IsEnabled = false;
                        this.null_P.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.null_P.Visibility = Visibility.Visible;
                    }

                    // Scrolls to, focuses and selects the moved phrase in its new place.
                    prListBox.ScrollIntoView(Tempphrasecontrol);
                    prListBox.Focus();
                    prListBox.SelectedItem = Tempphrasecontrol;
                }));
            }
            catch (Exception ex)
            {
                // Dispatcher.Invoke passes exceptions from the delegate back to the caller, so
                // errors inside the rebuild, such as a Current beyond the row count, are logged
                // here.
                LANTAVO.Common.LoggerUtils.ExceptionLog("QuickPhrasePanel", "moveto", ex);
            }
        }
        /// <summary>
        /// The commonmoveto.
        /// </summary>
        /// <param name="Current">
        /// The current.
        /// </param>
        /// <param name="Target">
        /// The target.
        /// </param>
        private void commonmoveto(long Current, long Target)
        {
            // The common-box version of moveto: same insertion rules, bounds check and rebuild,
            // but with the common box's menu items and handlers.
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    PhraseList.Clear();
                    QuickPhrase tempPhrase = new QuickPhrase();
                    QuickPhrase tempPhrasecurrent = new QuickPhrase();
                    phraseSortList.Clear();
                    // Reading the row at Current - 1 throws when Current is outside the box; that
                    // exception reaches the catch below.
                    tempPhrase = (prListBoxcommon.Items[((int)Current - 1)] as PhraseControl).QuickPhrase;
                    long newsortno = 0;
                    foreach (object child in prListBoxcommon.Items)
                    {
                        newsortno++;
                        var TempPhraseControl = child as PhraseControl;
                        QuickPhrase tempPhrasechild = new QuickPhrase();
                        tempPhrasechild = TempPhraseControl.QuickPhrase;
                        // Same placement rule as moveto: before the child at Target when moving
                        // up, after it when moving down, with the moved phrase's old slot skipped.
                        if (newsortno == (int)Target && Current >= Target)
                        {
                            PhraseList.Add(tempPhrase);
                        }
                        if (newsortno != (int)Current)
                        {
                            PhraseList.Add(tempPhrasechild);
                        }
                        if (newsortno == (int)Target && Current < Target)
                        {
                            PhraseList.Add(tempPhrase);
                        }
                    }

                    // An out-of-range Target leaves prListBoxcommon as it was and returns before
                    // clearing it.
                    if (Target < 1 || Target > newsortno)
                        return;
                    prListBoxcommon.Items.Clear();
                    newsortno = 0;
                    PhraseControl Tempphrasecontrol = new PhraseControl();
                    foreach (QuickPhrase p in PhraseList)
                    {
                        newsortno++;
                        PhraseControl Tx = new PhraseControl();
                        QuickPhrase tempphrase = p;
                        Tx.QuickPhrase = tempphrase;
                        Tx.setsortNO(newsortno, false);
                        Tx.MouseDoubleClick += this.Tx_MouseDoubleClick;
                        Tx.MenuItem5.Click += MenuItem5_Click;
                        Tx.MenuItem6.Click += MenuItem6_Click;
                        Tx.MenuItem7.Click += MenuItem7_1_Click;
                        Tx.MenuItem1.Visibility = Visibility.Collapsed;
                        Tx.MenuItem2.Visibility = Visibility.Collapsed;
                        Tx.MenuItem3.Visibility = Visibility.Collapsed;
                        Tx.MenuItem4.Visibility = Visibility.Collapsed;

                        // Unlike moveto, setsortNO is not called again for the moved row; the call
                        // above with the same position already numbered it.
                        if (newsortno == Target)
                        {
                            Tx.QuickPhrase = tempPhrase;
                            this.prListBoxcommon.Items.Add(Tx);
                            Tempphrasecontrol = Tx;
                        }
                        else
                        {
                            this.prListBoxcommon.Items.Add(Tx);
                        }
                        QuickPhraseSort thequickphraseSort = new QuickPhraseSort();

                        thequickphraseSort.UserId = ChatConst.CurrentUser.UserId;
                        thequickphraseSort.Quickphraseid = Tx.QuickPhrase.Id;
                        thequickphraseSort.SortNO = newsortno;
                        phraseSortList.Add(thequickphraseSort);
                    }

                    if (newsortno >= 1)
                    {
                        // Posts the new common order, then disables MenuItem6 on the last row and
                        // MenuItem5 on the first.
                        insertOrUpdatephraseSortList(phraseSortList);
                        (prListBoxcommon.Items[((int)newsortno - 1)] as PhraseControl).MenuItem6.IsEnabled = false;
                        (prListBoxcommon.Items[0] as PhraseControl).MenuItem5.IsEnabled = false;
                        this.null_C.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.null_C.Visibility = Visibility.Visible;
                    }
                    prListBoxcommon.ScrollIntoView(Tempphrasecontrol);
                    prListBoxcommon.Focus();
                    prListBoxcommon.SelectedItem = Tempphrasecontrol;
                }));
            }
            catch (Exception ex)
            {
                LANTAVO.Common.LoggerUtils.ExceptionLog("QuickPhrasePanel", "commonmoveto", ex);
            }
        }
        /// <summary>
        /// The sortup.升降
        /// </summary>
        /// <param name="Current">
        /// The current.
        /// </param>
        /// <param name="Target">
        /// The target.
        /// </param>
        private void sortup(long Current, long Target)
        {

            try
            {
                // After the swap the full order of the list box is sent to the service, as in
                // InitData, moveto and commonmoveto.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    PhraseControlList.Clear();
                    PhraseControl tempphrase = new PhraseControl();
                    // The control being moved is read before the range check, so a Current outside
                    // the box throws here and is logged by the catch.
                    PhraseControl tempcurphrase = prListBox.Items[((int)Current - 1)] as PhraseControl;
                    long newsortno = 0;
                    foreach (object child in prListBox.Items)
                    {
                        PhraseControl tempPhraseControl = child as PhraseControl;
                        newsortno++;
                        PhraseControlList.Add(tempPhraseControl);
                    }


                    // Target is checked against the row count counted in the loop; moving the
                    // first row up (Target 0) or the last row down returns with nothing changed.
                    if (Target < 1 || Target > newsortno)
                        return;
                    tempphrase = prListBox.Items[((int)Target - 1)] as PhraseControl;//目标位置的控件
                    prListBox.Items.Clear();
                    // Every row's up and down items are re-enabled before the rebuild, so only the
                    // new first and last rows get them disabled afterwards.
                    tempcurphrase.MenuItem3.IsEnabled = true;
                    tempcurphrase.MenuItem4.IsEnabled = true;
                    tempphrase.MenuItem3.IsEnabled = true;
                    tempphrase.MenuItem4.IsEnabled = true;
                    newsortno = 0;
                    foreach (PhraseControl Tx in PhraseControlList)
                    {
                        newsortno++;
                        PhraseControl Txx = Tx;
                        Txx.MenuItem3.IsEnabled = true;
                        Txx.MenuItem4.IsEnabled = true;

                        // The moved control takes slot Target and the control that was at Target
                        // takes slot Current; both are renumbered so their sortNO matches their
                        // new slot.
                        if (newsortno == Target)
                        {
                            tempcurphrase.setsortNO(Target, false);
                            prListBox.Items.Add(tempcurphrase);
                        }
                        else if (newsortno == Current)
                        {
                            tempphrase.setsortNO(Current, false);
                            prListBox.Items.Add(tempphrase);
                        }
                        else
                        {
                            prListBox.Items.Add(Txx);
                        }
                    }

                    // sendphraseSortList numbers the rows 1..n in their new box order and posts
                    // them, so the service receives the full order, not just the two swapped rows.
                    if (newsortno >= 1)
                    {
                        sendphraseSortList(prListBox);
                        (prListBox.Items[((int)newsortno - 1)] as PhraseControl).MenuItem4.IsEnabled = false;
                        (prListBox.Items[0] as PhraseControl).MenuItem3.IsEnabled = false;
                        this.null_P.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.null_P.Visibility = Visibility.Visible;
                    }
                    // Keeps the moved phrase selected so repeated up or down clicks act on it.
                    prListBox.ScrollIntoView(tempcurphrase);
                    prListBox.Focus();
                    prListBox.SelectedItem = tempcurphrase;


                }));
            }
            catch (Exception ex)
            {
                LANTAVO.Common.LoggerUtils.ExceptionLog("QuickPhrasePanel", "sortup", ex);
            }


        }
        /// <summary>
        /// The sortupcommon.升降
        /// </summary>
        /// <param name="Current">
        /// The current.
        /// </param>
        /// <param name="Target">
        /// The target.
        /// </param>
        private void sortupcommon(long Current, long Target)
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    PhraseControlList.Clear();
                    PhraseControl tempphrase = new PhraseControl();
                    // As in sortup, a Current outside the box throws here and the exception is
                    // logged by the catch.
                    PhraseControl tempcurphrase = prListBoxcommon.Items[((int)Current - 1)] as PhraseControl;
                    long newsortno = 0;
                    foreach (object child in prListBoxcommon.Items)
                    {
                        PhraseControl tempPhraseControl = child as PhraseControl;
                        newsortno++;
                        PhraseControlList.Add(tempPhraseControl);
                    }

                    // An out-of-range Target returns before prListBoxcommon is cleared, so the box
                    // keeps its rows.
                    if (Target < 1 || Target > newsortno)
                        return;
                    tempphrase = prListBoxcommon.Items[((int)Target - 1)] as PhraseControl;//目标位置的控件
                    prListBoxcommon.Items.Clear();
                    tempcurphrase.MenuItem5.IsEnabled = true;
                    tempcurphrase.MenuItem6.IsEnabled = true;
                    tempphrase.MenuItem5.IsEnabled = true;
                    tempphrase.MenuItem6.IsEnabled = true;
                    newsortno = 0;

                    foreach (PhraseControl Tx in PhraseControlList)
                    {
                        newsortno++;
                        PhraseControl Txx = Tx;
                        Txx.MenuItem5.IsEnabled = true;
                        Txx.MenuItem6.IsEnabled = true;
                        // The moved control is placed at Target and the displaced one at Current,
                        // both renumbered to their new slots.
                        if (newsortno == Target)
                        {
                            tempcurphrase.setsortNO(Target, false);
                            prListBoxcommon.Items.Add(tempcurphrase);
                        }
                        else if (newsortno == Current)
                        {
                            tempphrase.setsortNO(Current, false);
                            prListBoxcommon.Items.Add(tempphrase);
                        }
                        else
                        {
                            prListBoxcommon.Items.Add(Txx);
                        }
                    }

                    if (newsortno >= 1)
                    {
                        // Posts the whole common order in its new sequence, then disables the end
                        // rows' outward items.
                        sendphraseSortList(prListBoxcommon);
                        (prListBoxcommon.Items[((int)newsortno - 1)] as PhraseControl).MenuItem6.IsEnabled = false;
                        (prListBoxcommon.Items[0] as PhraseControl).MenuItem5.IsEnabled = false;
                        this.null_C.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.null_C.Visibility = Visibility.Visible;
                    }
                    prListBoxcommon.ScrollIntoView(tempcurphrase);
                    prListBoxcommon.Focus();
                    prListBoxcommon.SelectedItem = tempcurphrase;
                }));
            }
            catch (Exception ex)
            {
                LANTAVO.Common.LoggerUtils.ExceptionLog("QuickPhrasePanel", "sortupcommon", ex);
            }
        }

        /// <summary>
        /// Clicking the search image runs the same search as pressing Return in the search box.
        /// </summary>
        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Searchforphrase();
        }
        #endregion

        /// <summary>
        /// Optional editor passed to the second constructor; null means listMouseDoubleClick does
        /// nothing.
        /// </summary>
        private ChatRichTextBox chatRichTextBox;

        /// <summary>
        /// When an editor is set, gives its RichTextBox focus and puts the caret at the end of its
        /// document.
        /// </summary>
        private void listMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (chatRichTextBox != null)
            {
                chatRichTextBox.RichTextBox.Focus();
                chatRichTextBox.RichTextBox.CaretPosition = chatRichTextBox.RichTextBox.CaretPosition.DocumentEnd;
            }
        }

        public void ReloadMultiLanguage()
        {
        }
    }
}
