/*
 * Shows one usable coupon as a card and raises an event when the card is clicked. The caller must
 * set MaCouponInfo before the control loads, because the Loaded handler reads it to fill the text
 * blocks. The coupon type string picks the unit text shown next to the subject.
 */
using LANTAVO.Desktop.RestfulService.Promotion;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LANTAVO.Desktop.Client.Announcement
{
    /// <summary>
    /// Interaction logic for MyAvailableCoupon.xaml
    /// </summary>
    public partial class MyAvailableCoupon : UserControl
    {
        /// <summary>
        /// This holds the parsed form of the coupon's CouponType string and is set again on every
        /// load.
        /// </summary>
        private CouponType _couponType;

        /// <summary>
        /// 构造函数
        /// </summary>
        public MyAvailableCoupon()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 我的可用优惠券信息
        /// </summary>
        private CouponInfo maCouponInfo;

        /// <summary>
        /// 我的可用优惠券信息
        /// </summary>
        public CouponInfo MaCouponInfo
        {
            get { return maCouponInfo; }
            set { maCouponInfo = value; }
        }

        /// <summary>
        /// 页面初始化
        /// </summary>
        private void IniData()
        {
            this.tbSubject.Text = maCouponInfo.Subject;

            // Enum.Parse is case-sensitive and throws when the string names no CouponType member,
            // which stops the whole fill.
            this._couponType = (CouponType)Enum.Parse(typeof(CouponType), maCouponInfo.CouponType);

            // A DISCOUNT coupon with Subject "8" shows "8" followed by the Discount text. One with
            // Subject "0" shows the Free text and no unit. Every other type shows the Yuan unit.
            switch (this._couponType)
            {
                case CouponType.CASH_MINUS:
                    this.tbUnit.Text = this.TryFindResource("Yuan") as string;
                    break;
                case CouponType.DISCOUNT:
                    if (maCouponInfo.Subject.Equals("0"))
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

            // The tooltip repeats the text, so long values that the layout cuts off can still be
            // read.
            this.tbSubstandard.ToolTip = this.tbSubstandard.Text = maCouponInfo.Substandard;
            this.tbCouponRuleName.Text = maCouponInfo.CouponRuleName;

            // Dates use a fixed 24-hour format, so 1:05 PM on 3 March 2021 shows as 2021-03-03
            // 13:05:00.
            this.tbUseStartDate.Text = maCouponInfo.UseStartDate.ToString("yyyy-MM-dd HH:mm:ss");
            this.tbUseEndDate.Text = maCouponInfo.UseEndDate.ToString("yyyy-MM-dd HH:mm:ss");
            this.tbProductLine.ToolTip = this.tbProductLine.Text = maCouponInfo.ProductLine;

        }

        /// <summary>
        /// Event delegate: Use Coupon
        /// </summary>
        public event EventHandler MyAvailableCouponUseEvent;

        /// <summary>
        /// OnLoad
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The fill happens at load rather than in the constructor because the coupon is
            // assigned after construction.
            this.IniData();
        }

        /// <summary>
        /// MouseLeftButtonUp
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking the card's border raises the event only when a handler is attached; the
            // card itself does nothing else with the click.
            if (this.MyAvailableCouponUseEvent != null)
            {
                this.MyAvailableCouponUseEvent(this, new EventArgs());
            }
        }
    }
}
