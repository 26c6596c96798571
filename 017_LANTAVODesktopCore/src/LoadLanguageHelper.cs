/*
 * Merges one language ResourceDictionary per named assembly into the application resources and
 * sets the current thread's culture. Each dictionary comes from a pack URI of the form
 * assembly;component/Resources/Language/<lang>.xaml. When that load fails, the zh_CN file of the
 * same assembly is loaded instead. A culture change applies only to the calling thread, and only
 * when the requested code resolves.
 */
using LANTAVO.Common;
using System;
using System.Text;
using System.Windows;
using System.Globalization;
using System.Threading;

namespace LANTAVO.Desktop.Core
{
    /// <summary>
    /// 加载语言资源文件
    /// </summary>
    public static class LoadLanguageHelper
    {
        public const string DEFAULTLANGUAGE = "zh_CN";
        public const string DEFAULTCULTURECODE = "zh-CN";
        private const string LOG_NAME = "LoadLanguageHelper";

        public static void TryLoadCurrentLanguage(string language,params string[] assemblyNames)
        {
            // Converts the code to the file-name form, so "en-US" becomes "en_US". A blank value
            // means zh_CN, and a hyphen at position 0 is left as it is.
            if (string.IsNullOrWhiteSpace(language))
                language = DEFAULTLANGUAGE;
            else if (language.IndexOf("-") > 0)
                language = language.Replace("-", "_");

            if (assemblyNames == null || assemblyNames.Length == 0)
                return;

            var resourceDictionary = new ResourceDictionary();
            var uriString = new StringBuilder();
            int subAfterIndex = 0;
            string uri;

            foreach (var assemblyName in assemblyNames)
            {
                resourceDictionary = new ResourceDictionary();
                uriString.Append("pack://application:,,,/");
                uriString.Append(assemblyName);
                uriString.Append(";component/Resources/Language/");
                // Marks where the language part starts, so the fallback can cut it off and append
                // the default name while keeping the assembly prefix.
                subAfterIndex = uriString.Length;
                uriString.Append(language);
                uriString.Append(".xaml");

                uri = uriString.ToString();                

                try
                {                    
                    resourceDictionary.Source = new Uri(uri, UriKind.Absolute);
                    Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
                }
                catch(Exception ex)
                {
                    // If the zh_CN file also fails, that exception is not caught and leaves the
                    // method, so assemblies later in the list are not processed.
                    uriString.Remove(subAfterIndex, uriString.Length - subAfterIndex);
                    uriString.Append(DEFAULTLANGUAGE);
                    uriString.Append(".xaml");

                    StringBuilder sbLogDesc = new StringBuilder();
                    sbLogDesc.Append("load language package uri:");
                    sbLogDesc.Append(uri);
                    sbLogDesc.Append("fail, uri not exist.");
                    LogHelper.ExceptionLog(LOG_NAME, sbLogDesc.ToString(), ex);

                    resourceDictionary.Source = new Uri(uriString.ToString(), UriKind.Absolute);
                    Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
                }
                // Clears the builder so the next assembly's URI is built from scratch.
                uriString.Length = subAfterIndex = 0;
            }
        }

        /// <summary>
        /// An unknown code leaves both thread cultures unchanged. TryGetCultureInfo returns false
        /// in that case, even though it has computed a fallback culture.
        /// </summary>
        public static void TryChangeThreadCulture(string language)
        {
            CultureInfo culture;
            if (TryGetCultureInfo(language, out culture, DEFAULTCULTURECODE))
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }


        /// <summary>
        /// Returns true only for a code that resolves. On CultureNotFoundException it still fills
        /// culture, using DefaultCultureCode's culture, or the current culture when that code is
        /// null or also unknown, and then returns false.
        /// </summary>
        private static bool TryGetCultureInfo(string cultureCode, out CultureInfo culture
            , string DefaultCultureCode = DEFAULTCULTURECODE)
        {

            try
            {
                culture = CultureInfo.GetCultureInfo(cultureCode);
                return true;
            }
            catch (CultureNotFoundException)
            {
                if (DefaultCultureCode == null)
                    culture = CultureInfo.CurrentCulture;
                else
                {
                    try
                    {
                        culture = CultureInfo.GetCultureInfo(DefaultCultureCode);
                    }
                    catch (CultureNotFoundException)
                    {
                        culture = CultureInfo.CurrentCulture;
                    }
                }
            }
            return false;
        }
    }    
}
