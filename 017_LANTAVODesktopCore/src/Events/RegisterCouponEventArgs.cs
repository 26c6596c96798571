/*
 * Coupon registration event data: the constructor sets the tip title and theme, while CouponCount
 * stays 0 until a caller sets it.
 */
using System;

namespace LANTAVO.Desktop.Core.Events
{

    public class RegisterCouponEventArgs : EventArgs
    {
        public string TipTitle
        {
            get;
            set;
        }
        public string Theme
        {
            get;
            set;
        }
        public int CouponCount
        {
            get;
            set;
        }
        public RegisterCouponEventArgs(string tipTitle, string theme)
        {
            this.TipTitle = tipTitle;
            this.Theme = theme;
        }
    }
}
