/*
 * Measures and shortens text by its byte length in the Big5 encoding, where a character takes one
 * or two bytes. Each public method first asks TryGetEncoding for the encoder. If the encoder is
 * missing, the check fails, the length becomes the character count, or the cut is made by
 * character count. CutOffByBig5 encodes characters one at a time to find where to cut, and returns
 * a prefix of the input in both directions.
 */
using System.Text;
using System.Globalization;

namespace LANTAVO.Common
{
    /// <summary>
    /// 文本长度处理帮助工具类，目前用于转化文本时，根据Big5的双字节和单字节编码方式进行长度校验的工具
    /// </summary>
    public class TextLengthHelper
    {
        public static bool CheckBig5Length(string originalValue, int maxBig5Length)
        {
            // Blank text, including text made only of spaces, passes any non-negative limit
            // without being encoded.
            if (string.IsNullOrWhiteSpace(originalValue) && maxBig5Length >= 0)
            {
                return true;
            }

            if (maxBig5Length < 0)
            {
                return false;
            }

            Encoding big5Encoding = null;
            if (!TryGetEncoding(out big5Encoding, "Big5"))
            {
                return false;
            }

            return big5Encoding.GetBytes(originalValue).Length <= maxBig5Length;
        }

        public static int GetBig5Length(string originalValue)
        {
            Encoding big5Encoding = null;
            if (!TryGetEncoding(out big5Encoding, "Big5"))
            {
                // Without the encoder, the character count is returned, so a double-byte character
                // counts as one.
                return originalValue.Length;
            }

            return big5Encoding.GetBytes(originalValue).Length;
        }

        /// <summary>
        /// 根据字符串中每个字符的Big5编码长度来截取该字符串
        /// </summary>
        /// <param name="originalValue">被截取的字符串</param>
        /// <param name="maxBig5Length">截取后的字符串总Big5编码长度</param>
        /// <param name="direction">截取的方向，true表示从后向前截取，false表示从前向后截取</param>
        public static string CutOffByBig5(string originalValue, int maxBig5Length, bool direction = true)
        {
            if (string.IsNullOrWhiteSpace(originalValue) || maxBig5Length <= 0)
            {
                return string.Empty;
            }

            string result = originalValue;
            Encoding big5Encoding = null;
            if (!TryGetEncoding(out big5Encoding))
            {
                LogHelper.OperationLog("Big5TextHelper", string.Format(CultureInfo.InvariantCulture, "Unable to get Big5 encoding, {0} value will be encoded directly using UTF8.", originalValue));

                // In this fallback the limit applies to characters, not bytes.
                if (originalValue.Length > maxBig5Length)
                {
                    result = originalValue.Substring(0, maxBig5Length);
                }

                return result;
            }

            int valueByteLength = big5Encoding.GetBytes(originalValue).Length;
            if (valueByteLength <= maxBig5Length)
            {
                return result;
            }

            int currentStringByteLength = 0;
            // With direction true, characters are removed from the end and their bytes are
            // subtracted from the total until it fits. For example, "AB中文" (1+1+2+2 = 6 bytes)
            // with limit 3 drops 文 (4 left), then 中 (2 left), and returns "AB".
            if (direction)
            {
                bool extractResult = false;
                // The loop stops before index 0. If the text still does not fit with only its
                // first character left, the result is empty.
                for (int i = originalValue.Length - 1; i > 0; i--)
                {
                    currentStringByteLength = big5Encoding.GetBytes(new char[] { originalValue[i] }).Length;
                    valueByteLength -= currentStringByteLength;
                    if (valueByteLength <= maxBig5Length)
                    {
                        result = originalValue.Substring(0, i);
                        extractResult = true;
                        break;
                    }
                }

                if (!extractResult) { result = string.Empty; }
            }
            else
            {
                int currentResultByteLength = 0;
                int result2CompareMaxResult = 0;
                // The loop adds each character's bytes in turn. Below the limit it goes on,
                // exactly at the limit it includes the current character, and above the limit it
                // stops before that character. "AB中文" gives "AB中" with limit 4 and "AB" with limit
                // 3.
                for (int i = 0; i < originalValue.Length; i++)
                {
                    currentStringByteLength = big5Encoding.GetBytes(new char[] { originalValue[i] }).Length;
                    result2CompareMaxResult = currentResultByteLength + currentStringByteLength;
                    if (result2CompareMaxResult < maxBig5Length)
                    {
                        currentResultByteLength += currentStringByteLength;
                        continue;
                    }
                    else if (result2CompareMaxResult == maxBig5Length)
                    {
                        result = originalValue.Substring(0, i + 1);
                        break;
                    }
                    else if(result2CompareMaxResult > maxBig5Length)
                    {
                        result = originalValue.Substring(0, i);
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 获取Big5的编码器
        /// </summary>
        /// <param name="encodingName">编码的名称</param>
        public static bool TryGetEncoding(out Encoding big5Encoding, string encodingName = "Big5")
        {
            // The name defaults to "Big5", so callers that pass no name get the Big5 encoder. A name
            // the runtime does not know or support gives null.
            try
            {
                big5Encoding = Encoding.GetEncoding(encodingName);
            }
            catch (System.Exception ex) when (ex is System.ArgumentException || ex is System.NotSupportedException)
            {
                big5Encoding = null;
            }
            // An unknown or unsupported name and a null result both end here, logging the name and
            // returning false so that callers take their fallback paths.
            if (big5Encoding == null)
            {
                LogHelper.OperationLog("Big5TextHelper", string.Format(CultureInfo.InvariantCulture, "Unable to get {0} encoding.", encodingName));
                return false;
            }

            return true;
        }
    }
}
