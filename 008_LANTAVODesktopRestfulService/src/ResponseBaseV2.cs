/*
 * Holds a loosely typed server reply whose Data is kept as object, along with helpers to check the
 * code and read Data. CheckSuccessGetErrMsg compares Code with a success code.
 * TryParseToCurrentData hands back Data only when it already has the requested type. TryParseToDic
 * and ToDictionary turn a JObject payload into nested dictionaries, arrays and plain values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace LANTAVO.Desktop.RestfulService
{
    /// <summary>
    /// 配合平台修改response，$.data，$.code，$.msg
    /// </summary>
    public class ResponseBaseV2
    {
        public string Code { get; set; }
        public string ErrMsg { get; set; }
        public object Data { get; set; }

        public string Timestamp { get; set; }
        public string Status { get; set; }
        public string Error { get; set; }
        public string Exception { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Uses string equality, so a null Code fails against the default "0" and errMsg receives
        /// ErrMsg, which may itself be null.
        /// </summary>
        public bool CheckSuccessGetErrMsg(out string errMsg, string successCode = "0")
        {
            if (Code == successCode)
            {
                errMsg = null;
                return true;
            }
            else
            {
                errMsg = ErrMsg;
                return false;
            }
        }

        /// <summary>
        /// No conversion across types happens because the is-check comes first: a boxed long in
        /// Data fails for T=int.
        /// </summary>
        public bool TryParseToCurrentData<T>(out T currentValue)
        {
            if (Data == null)
            {
                currentValue = default(T);
                return false;
            }
            else if (Data is T)
            {
                currentValue = (T)Convert.ChangeType(Data, typeof(T));
                return true;
            }
            else
            {
                currentValue = default(T);
                return false;
            }
        }

        /// <summary>
        /// Returns false unless Data is a JObject; a JArray or string payload, for example, gives
        /// false and a null dictionary.
        /// </summary>
        public bool TryParseToDic(out IDictionary<string, object> dicValue)
        {
            var jObject = Data as JObject;
            if (jObject == null)
            {
                dicValue = null;
                return false;
            }
            else
            {
                dicValue = ToDictionary(jObject);
                return true;
            }
        }

        /// <summary>
        /// Nested objects that are not inside arrays are converted recursively into
        /// dictionaries.
        /// </summary>
        public IDictionary<string, object> ToDictionary(JObject jObject)
        {
            // Example: {"a":1,"b":{"c":"x"},"d":[1,2],"e":[{"f":true}]} gives a→1, b→a nested
            // dictionary, d→an object[] of values and e→a list of dictionaries.
            var dicValue = new Dictionary<string, object>();
            foreach (var item in jObject)
            {
                var valueToken = item.Value;
                var arrayValue = valueToken as JArray;
                if (arrayValue == null)
                {
                    var objValue = valueToken as JObject;
                    dicValue[item.Key] = objValue != null ? ToDictionary(objValue) : ((JValue)valueToken).Value;
                }
                else
                {
                    // The array kind is chosen from its first element only, and an empty array
                    // becomes an empty object[].
                    if (arrayValue.Count == 0 || arrayValue[0] is JValue)
                    {
                        var arryValue = arrayValue.Values().Select(x => ((JValue)x).Value).ToArray();
                        dicValue[item.Key] = arryValue;
                    }
                    else
                    {
                        var listValue = new List<IDictionary<string, object>>();
                        // Each element is cast to JObject here, so this branch expects an array
                        // made only of objects.
                        foreach (JObject jobjInArray in arrayValue)
                        {
                            var dicInArray = ToDictionary(jobjInArray);
                            listValue.Add(dicInArray);
                        }
                        dicValue[item.Key] = listValue;
                    }
                }                
            }
            return dicValue;
        }
    }
}
