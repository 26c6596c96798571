// Stand-in for the Chinese conversion helper library (no registry serves it): Simplified to
// Traditional Chinese through Windows' own character mapping (VB StrConv, zh-CN locale).
using Microsoft.VisualBasic;

namespace ChineseStringHelper
{
    public static class ChineseStringUtility
    {
        public static string ToTraditional(string text)
        {
            return string.IsNullOrEmpty(text) ? text : Strings.StrConv(text, VbStrConv.TraditionalChinese, 0x0804);
        }
    }
}
