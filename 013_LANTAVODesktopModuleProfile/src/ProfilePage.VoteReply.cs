/*
 * This part of the profile page holds static animation frames, text colours and image flags, two
 * helpers that switch controls on, and a holder whose Handle acts on a vote lookup reply. When the
 * reply code is "0", Handle stores the first vote in the page. It then either reports that the
 * event has ended and resets the vote button, or logs the action and opens the vote through the
 * page's search core. A null reply or any other code does nothing.
 */
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Components.Core.KnowledgeSearch;
using LANTAVO.Desktop.Domain;
using LANTAVO.Desktop.Module.Profile.Model;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Evaluation;
using LANTAVO.Desktop.RestfulService.Record;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace LANTAVO.Desktop.Module.Profile
{
    /// <summary>
    /// Interaction logic for ProfilePage.xaml
    /// </summary>
    public partial class ProfilePage : Page
    {
        private static readonly object writeLock = new object();


        /// <summary>
        /// Static key frames shared by every page: the value falls linearly from 350 at 0 s to 0 at
        /// 5 s, so at 2.5 s it is 175.
        /// </summary>
        private static readonly LinearDoubleKeyFrame _k1_img1 = new LinearDoubleKeyFrame(350, KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0)));
        private static readonly LinearDoubleKeyFrame _k2_img1 = new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(new TimeSpan(0, 0, 5)));
        //是否現實Sign 圖片
        private static bool isLoadImage = false;
        //图片URL
        private static string imageUrl = "";

        // 广告的文本颜色
        private static readonly Brush _advsForeground = new SolidColorBrush(Color.FromRgb(0xdf, 0xe8, 0xf6));

        // 广告的高亮显示的文本颜色
        private static readonly Brush _advsHighlighForeground = new SolidColorBrush(Color.FromRgb(0x86, 0xb8, 0xff));

        // 跑马灯的文本颜色
        private static readonly Brush _marqueeForeground = new SolidColorBrush(Color.FromRgb(0xff, 0xdf, 0xe6));

        // 跑马灯的高亮显示的文本颜色
        private static readonly Brush _marqueeHighlighForeground = new SolidColorBrush(Color.FromRgb(0xe3, 0x53, 0x0c));

        private void EnableRobotService()
        {
            imgRobotService.IsEnabled = true;
        }

        private void EnableDynamicSign()
        {
            DynamicSign.IsEnabled = true;
        }

        /// <summary>
        /// Holds the page and the service reply so that Handle can run later against both.
        /// </summary>
        private sealed class VoteDetailReply
        {
            /// <summary>
            /// Both page and response must be set first, since page is dereferenced in every branch
            /// once the code is "0".
            /// </summary>
            internal void Handle()
            {
                if (this.response != null && this.response.Code == "0")
                {
                    if (this.response.Data != null)
                    {
                        IList<VoteInfo> source = this.response.Data;
                        if ((source != null) && (source.Count > 0))
                        {
                            // Only the first vote is used; any others in the list are ignored.
                            this.page._voteInfo = source[0];
                            if (this.page._voteInfo.deleteVote)
                            {
                                ScpMessageBox.Show("該活動已結束", System.Windows.MessageBoxImage.Asterisk);
                                // Here _voteInfo stays set to the ended vote, unlike the
                                // empty-list and null-data branches, which clear it.
                                this.page.InitialVoteBtn();
                            }
                            else
                            {
                                // The create entry is logged before the vote page opens.
                                RecordLogWriteHelper.AddOperationLog("SCPVote", OperateType.Create.ToString(), LOG_NAME, null, true);
                                UserInfoParameter userInfoParameter;
                                this.page.SetUserInfoParameter(out userInfoParameter);
                                // Any region other than "CN", including null, is passed as "TW".
                                // The vote id goes as text along with its cover title.
                                this.page.knowledgeSearchCore.Run(0, ModuleType.Home, this.page._accessToken, OpenType.Home_AnnouncementMoreUrl, this.page._voteInfo.id.ToString(), "", "", this.page._voteInfo.coverTitle, userInfoParameter, this.page._serviceRegion == "CN" ? "CN" : "TW", "scp_session");
                            }
                        }
                        else
                        {
                            this.page._voteInfo = null;
                            ScpMessageBox.Show("該活動已結束", System.Windows.MessageBoxImage.Asterisk);
                        }
                    }
                    else
                    {
                        // Null data gets a read-error message, distinct from the ended message
                        // shown for an empty list.
                        ScpMessageBox.Show("讀取該活動資訊異常", System.Windows.MessageBoxImage.Asterisk);
                        this.page._voteInfo = null;
                    }
                }
            }
            /// <summary>
            /// Set by whoever builds the holder before Handle runs.
            /// </summary>
            internal ProfilePage page;
            internal ResponseBaseV2<IList<VoteInfo>> response;
        }
    }
}
