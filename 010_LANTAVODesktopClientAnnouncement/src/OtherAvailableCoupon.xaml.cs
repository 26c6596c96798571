/*
 * Shows one usable coupon that belongs to another user, filled from OaCouponInfo at load. It uses
 * the same subject, unit, date and product-line mapping as the other coupon cards, and it adds the
 * owner's name. The property must be assigned before the control loads.
 */
using LANTAVO.Desktop.RestfulService.Promotion;
using System;
using System.Windows;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Client.Announcement
{
    /// <summary>
    /// Interaction logic for OtherAvailableCoupon.xaml
    /// </summary>
    public partial class OtherAvailableCoupon : UserControl
    {
        /// <summary>
        /// This holds the enum parsed from the coupon's CouponType string, which decides the unit
        /// text.
        /// </summary>
        private CouponType _couponType;
        /// <summary>
        /// 其他可用优惠券信息
        /// </summary>
        private CouponInfo oaCouponInfo;

        /// <summary>
        /// 其他可用优惠券信息
        /// </summary>
        public CouponInfo OaCouponInfo
        {
            get { return oaCouponInfo; }
            set { oaCouponInfo = value; }
        }
        /// <summary>
        /// 页面初始化
        /// </summary>
        private void IniData()
        {
            this.tbSubject.Text = oaCouponInfo.Subject;
            // Enum.Parse throws when the string matches no CouponType member name exactly.
            this._couponType = (CouponType)Enum.Parse(typeof(CouponType), oaCouponInfo.CouponType);

            switch (this._couponType)
            {
                case CouponType.CASH_MINUS:
                    this.tbUnit.Text = this.TryFindResource("Yuan") as string;
                    break;
                case CouponType.DISCOUNT:
                    // A DISCOUNT subject of "0" is shown as "free" with no unit; any other subject
                    // keeps the discount unit.
                    if (oaCouponInfo.Subject.Equals("0"))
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

            this.tbSubstandard.ToolTip = this.tbSubstandard.Text = oaCouponInfo.Substandard;
            this.tbCouponRuleName.Text = oaCouponInfo.CouponRuleName;

            this.tbUseStartDate.Text = oaCouponInfo.UseStartDate.ToString("yyyy-MM-dd HH:mm:ss");
            this.tbUseEndDate.Text = oaCouponInfo.UseEndDate.ToString("yyyy-MM-dd HH:mm:ss");

            this.tbProductLine.ToolTip = this.tbProductLine.Text = oaCouponInfo.ProductLine;

            //用户名
            if (string.IsNullOrWhiteSpace(oaCouponInfo.UserFullName))
            {
                this.tbUserName.ToolTip = this.tbUserName.Text = this.TryFindResource("UnKnowUserName") as string;
            }
            else
            {
                this.tbUserName.ToolTip = this.tbUserName.Text = oaCouponInfo.UserFullName;
            }
        }
        public OtherAvailableCoupon()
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
            // IniData runs at load so that an OaCouponInfo assigned after construction is the one
            // displayed.
            this.IniData();
        }
    }
}
