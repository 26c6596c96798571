/*
 * Splits a phone string into a number and an extension at the first '#', and joins the two back
 * into "number#extension". Both directions use GetCurrentPhoneExt, which strips '#' from the ends
 * of the extension text and keeps only what comes before any further '#'. When the phone text
 * already holds an extension, MergePhone uses it instead of the separate extension argument.
 */
using System;
using System.Text;

namespace LANTAVO.Common
{
    /// <summary>
    /// 电话和电话分机的合并帮助工具类
    /// </summary>
    public class PhoneSplitHelper
    {
        /// <summary>
        /// 将电话字符串拆分为电话以及电话分机
        /// </summary>
        public static PhoneAndPhoneExt SplitPhone(string originalPhone)
        {
            // The constructor sets both parts to empty strings, so blank input still returns
            // non-null members.
            PhoneAndPhoneExt result = new PhoneAndPhoneExt();
            if (string.IsNullOrWhiteSpace(originalPhone))
            {
                return result;
            }

            originalPhone = originalPhone.Trim();

            int phoneIndex = -1;
            // Only the first '#' splits the text, and the number part is not trimmed again. For
            // example, "02-1234#56#78" gives Phone "02-1234" and PhoneExt "56".
            if ((phoneIndex = originalPhone.IndexOf("#", StringComparison.InvariantCulture)) < 0)
            {
                result.Phone = originalPhone;
                return result;
            }

            // A leading '#' means there is no number, so the whole text is read as the extension:
            // "#12#3" gives PhoneExt "12".
            if (phoneIndex == 0)
            {
                result.PhoneExt = GetCurrentPhoneExt(originalPhone);
                return result;
            }

            result.Phone = originalPhone.Substring(0, phoneIndex);
            result.PhoneExt = GetCurrentPhoneExt(originalPhone.Substring(phoneIndex + 1));

            return result;
        }

        private static string GetCurrentPhoneExt(string phoneExt)
        {
            // Trimming both ends first leaves any remaining '#' past index 0, so the cut keeps the
            // leading segment: "##12#3#" becomes "12#3", then "12". All-'#' input gives an empty
            // string.
            string result = phoneExt.Trim('#');
            if (string.IsNullOrEmpty(result))
            {
                return string.Empty;
            }

            int phoneExtIndex = result.IndexOf("#", StringComparison.InvariantCulture);
            if (phoneExtIndex > 0)
            {
                return result.Substring(0, phoneExtIndex);
            }

            return result;
        }

        /// <summary>
        /// 合并电话和电话分机
        /// </summary>
        public static string MergePhone(string phone, string phoneExt)
        {
            if (string.IsNullOrWhiteSpace(phone) && string.IsNullOrWhiteSpace(phoneExt))
            {
                return string.Empty;
            }

            phone = (phone ?? string.Empty).Trim();
            phoneExt = (phoneExt ?? string.Empty).Trim();

            StringBuilder result = new StringBuilder(phone.Length + phoneExt.Length + 1);
            int phoneIndex = -1;
            if ((phoneIndex = phone.IndexOf("#", StringComparison.InvariantCulture)) < 0)
            {
                result.Append(phone);
                phoneExt = GetCurrentPhoneExt(phoneExt);
                if (!string.IsNullOrEmpty(phoneExt))
                {
                    result.Append("#");
                    result.Append(phoneExt);
                }

                return result.ToString();
            }

            if (phoneIndex == 0)
            {
                // In this case the phoneExt argument is ignored, so ("#5", "9") gives "#5".
                phoneExt = GetCurrentPhoneExt(phone);
                if (!string.IsNullOrEmpty(phoneExt))
                {
                    return "#" + phoneExt;
                }

                return string.Empty;
            }

            result.Append(phone.Substring(0, phoneIndex));
            // ("123#45", "67") gives "123#45", while ("123#", "67") falls through to the argument
            // and gives "123#67".
            string phoneExtStr = GetCurrentPhoneExt(phone.Substring(phoneIndex + 1));
            if (!string.IsNullOrEmpty(phoneExtStr))
            {
                result.Append("#");
                result.Append(phoneExtStr);
                return result.ToString();
            }

            phoneExt = GetCurrentPhoneExt(phoneExt);
            if (!string.IsNullOrEmpty(phoneExt))
            {
                result.Append("#");
                result.Append(phoneExt);
                return result.ToString();
            }

            return result.ToString();
        }
    }

    /// <summary>
    /// 用于保存电话和电话分机的实体
    /// </summary>
    public class PhoneAndPhoneExt
    {
        public PhoneAndPhoneExt()
        {
            this.PhoneExt = this.Phone = string.Empty;
        }

        public string Phone { get; set; }
        public string PhoneExt { get; set; }
    }
}
