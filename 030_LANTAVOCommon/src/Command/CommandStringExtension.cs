using System.Collections.Generic;

namespace LANTAVO.Common.Command
{
    /// <summary>
    /// codeplex 做法
    /// https://winservicesharp.codeplex.com/SourceControl/latest#source/trunk/TreeNinja.WindowsService/Core/IAddServiceBuilder.cs
    /// 以前的做法 split get value equal value or null
    /// 用途1 install 服務用 sc config 來進行登入使用者帳號設定
    /// </summary>
    public static class CommandStringExtension
    {
        /// <summary>
        /// This always returns an empty dictionary, whatever the input string is.
        /// </summary>
        public static Dictionary<string, string> ToKeyValuePairs(this string commandString)
        {
            return new Dictionary<string, string>();
        }
    }
}
