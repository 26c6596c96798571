/*
 * Wraps a lazily created string-to-object dictionary that the service classes fill with form
 * fields and pass to the REST executor.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Authentication.Model
{
    /// <summary>
    /// EService登陆请求
    /// </summary>
    public class AuthorizeRequest
    {
        private Dictionary<string, object> dictionaryUtil;

        public virtual Dictionary<string, object> DictionaryUtil
        {
            get { return dictionaryUtil; }
            set { dictionaryUtil = value; }
        }

        /// <summary>
        /// 添加键值对
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void Add(string key, object value)
        {
            // The dictionary exists only after the first Add or an explicit set, so a request with
            // no fields exposes null. Dictionary.Add throws ArgumentException if the same key is
            // added twice.
            if (dictionaryUtil == null)
            {
                dictionaryUtil = new Dictionary<string, object>();
            }
            DictionaryUtil.Add(key, value);
        }
    }
}
