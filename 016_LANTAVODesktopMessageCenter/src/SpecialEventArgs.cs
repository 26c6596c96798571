/*
 * Event data pairing a type string with a dictionary of named parameters.
 */
using System;
using System.Collections.Generic;
using RestSharp;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Common;
using SCP.Encryption;

namespace LANTAVO.Desktop.MessageCenter
{
    public class SpecialEventArgs : EventArgs
    {
        public SpecialEventArgs(String type, IDictionary<String, Object> dic)
        {
            this.Type = type;
            // A null dictionary is replaced by an empty one, so ParamsDic is never null. Both
            // properties are fixed after construction, though the dictionary's contents can still
            // change.
            if (dic == null)
            {
                dic = new Dictionary<String, Object>();
            }
            this.ParamsDic = dic;
        }

        /// <summary>
        /// 类型
        /// </summary>
        public String Type { get; private set; }

        /// <summary>
        /// 参数字典集合
        /// </summary>
        public IDictionary<String, Object> ParamsDic { get; private set; }
    } 
}
