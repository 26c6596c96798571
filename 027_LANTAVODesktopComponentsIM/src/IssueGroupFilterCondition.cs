/*
 * Holds four on/off filter flags for issue groups and raises PropertyChanged with the matching
 * property name whenever one is set, so bound controls can follow the values. The constructor and
 * defaultInfo both assign through the public setters rather than the backing fields. Setters never
 * compare old and new values, so writing the same value still raises a notification.
 */
using System.ComponentModel;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// 问题筛选条件
    /// </summary>
    public class IssueGroupFilterCondition : INotifyPropertyChanged
    {
        /// <summary>
        /// Assigns through the setters, so each assignment runs the notification check; a new
        /// instance has no subscribers yet, so nothing is raised here.
        /// </summary>
        public IssueGroupFilterCondition(bool unReadAdditionalExplanation, bool leaveMessageToClient, bool uploadSystemFile, bool authFileInstall)
        {
            this.UnReadAdditionalExplanation = unReadAdditionalExplanation;
            this.LeaveMessageToClient = leaveMessageToClient;
            this.UploadSystemFile = uploadSystemFile;
            this.AuthFileInstall = authFileInstall;
        }

        /// <summary>
        /// 未读补充说明
        /// </summary>
        private bool _unReadAdditionalExplanation;
        /// <summary>
        /// 未读补充说明
        /// </summary>
        public bool UnReadAdditionalExplanation
        {
            get { return _unReadAdditionalExplanation; }
            set
            {
                // Stores the value without checking whether it changed, then raises
                // PropertyChanged with the literal property name, which must match the property
                // for bindings to refresh.
                _unReadAdditionalExplanation = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("UnReadAdditionalExplanation"));
                }
            }
        }

        /// <summary>
        /// 已留言未回复客户
        /// </summary>
        private bool _leaveMessageToClient;
        /// <summary>
        /// 已留言未回复客户
        /// </summary>
        public bool LeaveMessageToClient
        {
            get { return _leaveMessageToClient; }
            set
            {
                _leaveMessageToClient = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("LeaveMessageToClient"));
                }
            }
        }

        /// <summary>
        /// 客户上传系统文件
        /// </summary>
        private bool _uploadSystemFile;
        /// <summary>
        /// 客户上传系统文件
        /// </summary>
        public bool UploadSystemFile
        {
            get { return _uploadSystemFile; }
            set
            {
                this._uploadSystemFile = value;
                if (this.PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("UploadSystemFile"));
                }
            }
        }

        /// <summary>
        /// 授权文件安装
        /// </summary>
        private bool _authFileInstall;
        /// <summary>
        /// 授权文件安装
        /// </summary>
        public bool AuthFileInstall
        {
            get { return _authFileInstall; }
            set
            {
                this._authFileInstall = value;
                if (this.PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("AuthFileInstall"));
                }
            }
        }

        /// <summary>
        /// 恢复默认值
        /// </summary>
        public void defaultInfo()
        {
            // Each assignment goes through its setter, so a subscribed listener receives four
            // separate PropertyChanged events, including for flags that were already false.
            this.UnReadAdditionalExplanation = false;
            this.LeaveMessageToClient = false;
            this.UploadSystemFile = false;
            this.AuthFileInstall = false;
        }

        /// <summary>
        /// 属性更改触发
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

    }
}
