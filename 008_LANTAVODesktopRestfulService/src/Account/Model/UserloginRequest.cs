/*
 * Collects login request values in a string-keyed dictionary of objects, which Add creates on
 * first use.
 */
using System;
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Account.Model
{
    public class UserloginRequest
    {
        private Dictionary<string, object> dictionaryUtil;
        public virtual Dictionary<string, object> DictionaryUtil
        {
            get { return dictionaryUtil; }
            set { dictionaryUtil = value; }
        }

        /// <summary>
        /// Creates the dictionary if it is missing, then adds the entry. Dictionary.Add throws
        /// ArgumentException on a repeated key and ArgumentNullException on a null key.
        /// </summary>
        public void Add(string key, Object value)
        {
            if (dictionaryUtil == null)
                dictionaryUtil = new Dictionary<string, Object>();

            DictionaryUtil.Add(key, value);
        }
    }
}
