using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Media.Imaging;
using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService.Issue;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// Status texts and icons for the issue windows. A status description holds one text per
    /// language, joined by "||" in the order zh-CN, zh-TW, vi-VN, en-US, th-TH.
    /// </summary>
    public static class IssueUtils
    {
        private static readonly string[] LANGUAGES = { "zh-CN", "zh-TW", "vi-VN", "en-US", "th-TH" };

        /// <summary>
        /// The status text in the current user's language; zh-CN when the language is unknown.
        /// </summary>
        public static string GetIssueStatus(IssueStatus status)
        {
            return GetDescription(status);
        }

        /// <summary>
        /// One item per member of T: Value is the member name (the code the server uses), Name its
        /// text in the current language.
        /// </summary>
        public static List<IssueStatusModel> GetItems<T>() where T : struct
        {
            List<IssueStatusModel> items = new List<IssueStatusModel>();
            foreach (Enum value in Enum.GetValues(typeof(T)))
            {
                items.Add(new IssueStatusModel { Value = value.ToString(), Name = GetDescription(value) });
            }
            return items;
        }

        /// <summary>
        /// An image embedded in this assembly (e.g. "SCP.Desktop.Components.IM.Resources.closed.png");
        /// null when there is no such resource.
        /// </summary>
        public static BitmapImage EmbeddedResourceToBitmapImage(string embeddedResource)
        {
            try
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = Assembly.GetExecutingAssembly().GetManifestResourceStream(embeddedResource);
                image.EndInit();
                return image;
            }
            catch
            {
                return null;
            }
        }

        private static string GetDescription(Enum value)
        {
            string[] texts = LANTAVO.Common.Utils.GetEnumDescription(value).Split(new[] { "||" }, StringSplitOptions.None);
            string language = ChatConst.CurrentUser == null ? null : ChatConst.CurrentUser.Language;
            int index = Array.IndexOf(LANGUAGES, language);
            return index >= 0 && index < texts.Length ? texts[index] : texts[0];
        }
    }
}
