/*
 * Turns issue description text into a single line for display in a WPF binding. It is one-way:
 * empty input gives an empty string, and converting back is refused.
 */
using System;
using System.Windows.Data;
using LANTAVO.Desktop.Components.Core;

namespace LANTAVO.Desktop.Components.IM
{
    public class IssueDescDataConverter : IValueConverter
    {
        /// <param name="value">绑定的值</param>
        /// <param name="targetType">目标的类型但是目标类型是由绑定到的属性类型决定的，并不能由此定义改变它，
        /// 如果你非要在这里转化一下类型，那么结果也是系统从这个方法返回值的类型再转化为目标的类型</param>
        /// <param name="parameter">参数</param>
        /// <param name="culture">区域化</param>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The direct cast means a non-string value throws InvalidCastException, while null
            // passes through and gives an empty string.
            string text = (string)value;
            if (String.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            // After HtmlConverterHelper.NoHTML, each CRLF becomes two spaces, so "a\r\nb" becomes
            // "a  b". A lone "\n" is left as it is.
            return HtmlConverterHelper.NoHTML(text).ToString().Replace("\r\n", "  ");
        }

        /// <param name="value">绑定的值</param>
        /// <param name="targetType">绑定的目标类型</param>
        /// <param name="parameter">参数</param>
        /// <param name="culture">区域化</param>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any two-way binding that tries to write back through this converter fails here.
            throw new NotSupportedException();
        }
    }
}
