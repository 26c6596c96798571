/*
 * Wraps Newtonsoft.Json with preset settings for turning objects into indented JSON and back.
 * Writing uses a fixed date format and, by default, camelCase names. Both SerializeObject and
 * DeserializeJsonToObject can embed or read $type entries when derived types must round-trip, and
 * a thin wrapper covers deserializing into an anonymous-type template.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace LANTAVO.Common
{
    public class JsonHelper
    {
        public static string SerializeObject(object o, bool ignoreCase = true, bool hasDerivedType = false, string dateTimeFormat = "yyyy-MM-dd HH:mm:ss")
        {
            IsoDateTimeConverter timeFormat = new IsoDateTimeConverter
            {
                DateTimeFormat = dateTimeFormat,
                Culture = CultureInfo.InvariantCulture
            };
            // ignoreCase selects camelCase property names on output, so a property UserName is
            // written as userName.
            var setting = ignoreCase ? new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() } : new JsonSerializerSettings();
            if (hasDerivedType)
            {
                // TypeNameHandling.All adds a $type entry to every object. DeserializeJsonToObject
                // must be called with hasDerivedType true to rebuild those concrete types.
                setting.TypeNameHandling = TypeNameHandling.All;
            }
            setting.Converters.Add(timeFormat);
            string json = JsonConvert.SerializeObject(o, Formatting.Indented, setting);
            return json;
        }

        public static T DeserializeJsonToObject<T>(string json, bool hasDerivedType = false) where T : class
        {
            JsonSerializer serializer = new JsonSerializer();
            if (hasDerivedType)
            {
                serializer.TypeNameHandling = TypeNameHandling.All;
            }
            StringReader sr = new StringReader(json);
            object o = serializer.Deserialize(new JsonTextReader(sr), typeof(T));
            // The "as" cast yields null when the result is not a T, for example when the JSON text
            // is null.
            T t = o as T;
            return t;
        }

        public static List<T> DeserializeJsonToList<T>(string json) where T : class
        {

            JsonSerializer serializer = new JsonSerializer();
            serializer.Formatting = Newtonsoft.Json.Formatting.Indented;
            serializer.ContractResolver = new CamelCasePropertyNamesContractResolver();
            StringReader sr = new StringReader(json);
            // The JSON must be an array to produce a list. JSON null gives a null list.
            object o = serializer.Deserialize(new JsonTextReader(sr), typeof(List<T>));
            List<T> list = o as List<T>;
            return list;
        }

        /// <summary>
        /// 反序列化匿名類型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json"></param>
        /// <param name="anonymousTypeObject"></param>
        /// <returns></returns>
        public static T DeserializeAnonymousType<T>(string json, T anonymousTypeObject)
        {
            return JsonConvert.DeserializeAnonymousType<T>(json, anonymousTypeObject);
        }
    }
}
