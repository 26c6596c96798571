/*
 * Holds the criteria for filtering issues: a status, an optional start and end time, and codes for
 * service region, product, employee, customer level, service, CRM, support and classification.
 * Each code and time property keeps its value in a private field and raises PropertyChanged with
 * its own name on every assignment, so bound views refresh. The matching display-text properties
 * are plain auto-properties that hold button captions and raise no notification.
 * BetweenDateTimeDisplayText is rebuilt from the two times on each read and is not itself
 * notified, so a view must read it again after either time changes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Globalization;

namespace LANTAVO.Desktop.Components.IM
{
    public class IssueFilterCondition : INotifyPropertyChanged
    {
        /// <summary>
        /// Invariant-culture pattern with a 24-hour clock and seconds, used for both ends of
        /// BetweenDateTimeDisplayText; because "HH" is 24-hour, no AM/PM marker is needed to tell
        /// morning from afternoon.
        /// </summary>
        internal const string DATETIME_FORMAT = "yyyy-MM-dd HH:mm:ss";

        private string _issueStatus;
        
        /// <summary>
        /// Null means the range has no lower bound; BetweenDateTimeDisplayText then shows
        /// DateTime.MinValue in its place.
        /// </summary>
        private DateTime? _startDateTime;

        /// <summary>
        /// Null means the range has no upper bound; BetweenDateTimeDisplayText then shows
        /// DateTime.MaxValue in its place.
        /// </summary>
        private DateTime? _endDateTime;

        private string _serviceRegion;

        private string _productCode;

        private string _employeeId;

        private string _customerLevel;

        private string _serviceCode;

        private string _crmId;

        private string _supportId;

        private string _classificationId;

        /// <summary>
        /// Raised by every code and time setter, never by the display-text properties.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sets every string to empty rather than null, so callers can test values with
        /// string.IsNullOrEmpty without a null check; both times stay null, meaning no time bound.
        /// Each assignment goes through a setter and raises PropertyChanged, though no handler can
        /// be attached yet.
        /// </summary>
        public IssueFilterCondition()
        {
            IssueStatus = string.Empty;
            IssueStatusDisplayText = string.Empty;
            StartDateTime = null;
            EndDateTime = null;
            ServiceRegion = string.Empty;
            ServiceRegionDisplayText = string.Empty;
            ProductCode = string.Empty;
            ProductDisplayText = string.Empty;
            EmployeeId = string.Empty;
            EmployeeDisplayText = string.Empty;
            CustomerLevel = string.Empty;
            CustomerLevelDisplayText = string.Empty;
            ServiceCode = string.Empty;
            SupportId = string.Empty;
            SupportDisplayText = string.Empty;
            ClassificationId = string.Empty;
            ClassificationDisplayText = string.Empty;
            CrmId = string.Empty;
        }

        /// <summary>
        /// Fills only the eight criteria given; SupportId, ClassificationId, CrmId and every
        /// display-text property are not assigned and stay null, unlike in the parameterless
        /// constructor.
        /// </summary>
        public IssueFilterCondition(string issueStatus, DateTime? startDateTime, DateTime? endDateTime, string serviceRegion, string productCode, string employeeId, string customerLevel, string serviceCode)
        {
            IssueStatus = issueStatus;
            StartDateTime = startDateTime;
            EndDateTime = endDateTime;
            ServiceRegion = serviceRegion;
            ProductCode = productCode;
            EmployeeId = employeeId;
            CustomerLevel = customerLevel;
            ServiceCode = serviceCode;
        }

        /// <summary>
        /// Same as the eight-argument form plus SupportId; ClassificationId, CrmId and all display
        /// texts stay null.
        /// </summary>
        public IssueFilterCondition(string issueStatus, DateTime? startDateTime, DateTime? endDateTime, string serviceRegion, string productCode, string employeeId, string customerLevel, string serviceCode, string supportId)
        {
            IssueStatus = issueStatus;
            StartDateTime = startDateTime;
            EndDateTime = endDateTime;
            ServiceRegion = serviceRegion;
            ProductCode = productCode;
            EmployeeId = employeeId;
            CustomerLevel = customerLevel;
            ServiceCode = serviceCode;
            SupportId = supportId;
        }

        /// <summary>
        /// 添加ClassificationId
        /// </summary>
        /// <param name="issueStatus"></param>
        /// <param name="startDateTime"></param>
        /// <param name="endDateTime"></param>
        /// <param name="serviceRegion"></param>
        /// <param name="productCode"></param>
        /// <param name="employeeId"></param>
        /// <param name="customerLevel"></param>
        /// <param name="serviceCode"></param>
        /// <param name="supportId"></param>
        /// <param name="classificationId"></param>
        public IssueFilterCondition(string issueStatus, DateTime? startDateTime, DateTime? endDateTime, string serviceRegion, string productCode, string employeeId, string customerLevel, string serviceCode, string supportId, string classificationId)
        {
            // Adds ClassificationId to the nine-argument form; CrmId and the display texts are
            // still left null.
            IssueStatus = issueStatus;
            StartDateTime = startDateTime;
            EndDateTime = endDateTime;
            ServiceRegion = serviceRegion;
            ProductCode = productCode;
            EmployeeId = employeeId;
            CustomerLevel = customerLevel;
            ServiceCode = serviceCode;
            SupportId = supportId;
            ClassificationId = classificationId;
        }

        /// <summary>
        /// Copies the delegate into a local before the null test, so a handler removed on another
        /// thread between the test and the call cannot cause a null invocation.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Issue的状态
        /// </summary>
        public string IssueStatus { 
            get { return _issueStatus; }
            set{
                // The event fires even when the new value equals the old one, so listeners can
                // receive repeated notifications for the same value.
                _issueStatus = value;
                NotifyPropertyChanged("IssueStatus");
            }
        }
        /// <summary>
        /// Issue的状态，为按钮提供显示文本
        /// </summary>
        public string IssueStatusDisplayText { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime? StartDateTime
        {
            get { return _startDateTime; }
            set
            {
                _startDateTime = value;
                NotifyPropertyChanged("StartDateTime");
            }
        }
        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime? EndDateTime
        {
            get { return _endDateTime; }
            set
            {
                _endDateTime = value;
                NotifyPropertyChanged("EndDateTime");
            }
        }

        /// <summary>
        /// Builds "start, To text, end" for the time-range button. With neither time set it returns
        /// an empty string; with only one set, the missing side is filled by DateTime.MinValue or
        /// DateTime.MaxValue in DATETIME_FORMAT, so an open range still reads as a full span.
        /// Example: start null and end set gives MinValue formatted, then the "To" resource, then
        /// the end time formatted.
        /// </summary>
        public string BetweenDateTimeDisplayText
        {
            get
            {
                // Reads each property once into a local, so the null checks and the casts below
                // see the same values.
                DateTime? startDateTime = StartDateTime;
                DateTime? endDateTime = EndDateTime;
                StringBuilder sb = new StringBuilder();
                if (startDateTime != null || endDateTime != null)
                {
                    if (startDateTime != null)
                    {
                        sb.Append(((DateTime)startDateTime).ToString(DATETIME_FORMAT, CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        sb.Append(DateTime.MinValue.ToString(DATETIME_FORMAT, CultureInfo.InvariantCulture));
                    }
                    // The separator is the application resource keyed "To", looked up on each read
                    // so that it follows the current resource dictionaries. If the key is missing,
                    // TryFindResource returns null, StringBuilder.Append(object) adds nothing, and
                    // the two times run together.
                    sb.Append(Application.Current.TryFindResource("To"));
                    if (endDateTime != null)
                    {
                        sb.Append(((DateTime)endDateTime).ToString(DATETIME_FORMAT, CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        sb.Append(DateTime.MaxValue.ToString(DATETIME_FORMAT, CultureInfo.InvariantCulture));
                    }
                }
                return sb.ToString();
            }
        }
        /// <summary>
        /// 服务区域
        /// </summary>
        public string ServiceRegion
        {
            get { return _serviceRegion; }
            set
            {
                _serviceRegion = value;
                NotifyPropertyChanged("ServiceRegion");
            }
        }
        /// <summary>
        /// 服务区域，为按钮提供显示文本
        /// </summary>
        public string ServiceRegionDisplayText { get; set; }
        /// <summary>
        /// Product Code
        /// </summary>
        public string ProductCode
        {
            get { return _productCode; }
            set
            {
                _productCode = value;
                NotifyPropertyChanged("ProductCode");
            }
        }
        /// <summary>
        /// Product Code，为按钮提供显示文本
        /// </summary>
        public string ProductDisplayText { get; set; }
        /// <summary>
        /// 客服编码
        /// </summary>
        public string EmployeeId
        {
            get { return _employeeId; }
            set
            {
                _employeeId = value;
                NotifyPropertyChanged("EmployeeId");
            }
        }
        /// <summary>
        /// 客服编码，为按钮提供显示文本
        /// </summary>
        public string EmployeeDisplayText { get; set; }
        /// <summary>
        /// 客服等级
        /// </summary>
        public string CustomerLevel
        {
            get { return _customerLevel; }
            set
            {
                _customerLevel = value;
                NotifyPropertyChanged("CustomerLevel");
            }
        }
        /// <summary>
        /// 客服等级，为按钮提供显示文本
        /// </summary>
        public string CustomerLevelDisplayText { get; set; }
        /// <summary>
        /// 服务代码
        /// </summary>
        public string ServiceCode
        {
            get { return _serviceCode; }
            set
            {
                _serviceCode = value;
                NotifyPropertyChanged("ServiceCode");
            }
        }
        /// <summary>
        /// Crm Id
        /// </summary>
        public string CrmId
        {
            get { return _crmId; }
            set
            {
                _crmId = value;
                NotifyPropertyChanged("CrmId");
            }
        }
        /// <summary>
        /// 支持人员
        /// </summary>
        public string SupportId
        {
            get { return _supportId; }
            set
            {
                _supportId = value;
                NotifyPropertyChanged("SupportId");
            }
        }
        /// <summary>
        /// 支持人员，为按钮提供显示文本
        /// </summary>
        public string SupportDisplayText { get; set; }

        /// <summary>
        /// 服务分类
        /// </summary>
        public string ClassificationId
        {
            get { return _classificationId; }
            set
            {
                _classificationId = value;
                NotifyPropertyChanged("ClassificationId");
            }
        }

        /// <summary>
        /// 服务分类，为按钮提供显示文本
        /// </summary>
        public String ClassificationDisplayText { get; set; }
    }
}
