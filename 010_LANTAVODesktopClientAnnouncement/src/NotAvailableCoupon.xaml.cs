/*
 * Shows one coupon that can no longer be used, filled from NaCouponInfo when the control loads. It
 * uses the same field and unit mapping as the usable coupon card, and it adds a status image for
 * the coupon. The property must be set before Loaded fires.
 */
using LANTAVO.Desktop.RestfulService.Promotion;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace LANTAVO.Desktop.Client.Announcement
{
    /// <summary>
    /// Interaction logic for NotAvailableCoupon.xaml
    /// </summary>
    public partial class NotAvailableCoupon : UserControl
    {
        /// <summary>
        /// 优惠券类型
        /// </summary>
        private CouponType _couponType;

        /// <summary>
        /// 不可用优惠券信息
        /// </summary>
        private CouponInfo naCouponInfo;

        /// <summary>
        /// 不可用优惠券信息
        /// </summary>
        public CouponInfo NaCouponInfo
        {
            get { return naCouponInfo; }
            set { naCouponInfo = value; }
        }

        /// <summary>
        /// 页面初始化
        /// </summary>
        private void IniData()
        {
            this.tbSubject.Text = naCouponInfo.Subject;

            // A type string that names no CouponType member makes Enum.Parse throw, and the
            // remaining fields are then left unfilled.
            this._couponType = (CouponType)Enum.Parse(typeof(CouponType), naCouponInfo.CouponType);

            switch (this._couponType)
            {
                case CouponType.CASH_MINUS:
                    this.tbUnit.Text = this.TryFindResource("Yuan") as string;
                    break;
                // A zero discount is displayed as "free" with an empty unit instead of "0"
                // followed by the discount unit.
                case CouponType.DISCOUNT:
                    if (naCouponInfo.Subject.Equals("0"))
                    {
                        this.tbSubject.Text = this.TryFindResource("Free") as string;
                        this.tbUnit.Text = string.Empty;
                    }
                    else
                    {
                        this.tbUnit.Text = this.TryFindResource("Discount") as string;
                    }
                    break;
                default:
                    this.tbUnit.Text = this.TryFindResource("Yuan") as string;
                    break;
            }

            this.tbSubstandard.ToolTip = this.tbSubstandard.Text = naCouponInfo.Substandard;
            this.tbCouponRuleName.Text = naCouponInfo.CouponRuleName;

            // Both dates are shown in a 24-hour "yyyy-MM-dd HH:mm:ss" form.
            this.tbUseStartDate.Text = naCouponInfo.UseStartDate.ToString("yyyy-MM-dd HH:mm:ss");
            this.tbUseEndDate.Text = naCouponInfo.UseEndDate.ToString("yyyy-MM-dd HH:mm:ss");

            this.tbProductLine.ToolTip = this.tbProductLine.Text = naCouponInfo.ProductLine;

            //状态提示图标
            if (naCouponInfo.UseDate == null)
            {
                this.imgStatus.Source = new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Client.Announcement;component/Resources/Expired.png", UriKind.Absolute));
            }
            else
            {
                this.imgStatus.Source = new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Client.Announcement;component/Resources/Used.png", UriKind.Absolute));
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public NotAvailableCoupon()
        {
            InitializeComponent();
        }

        /// <summary>
        /// OnLoad
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The fill waits for Loaded so that the caller has a chance to set NaCouponInfo after
            // constructing the control.
            this.IniData();
        }
    }
}
