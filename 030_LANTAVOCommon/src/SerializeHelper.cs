/*
 * Converts objects to and from UTF-8 bytes that hold their JSON text, using Newtonsoft.Json. The
 * bytes are plain JSON rather than a binary format.
 */
using Newtonsoft.Json;
using System.Text;

namespace LANTAVO.Common
{
    public static class SerializeHelper
    {
        /// <summary>
        /// 序列化对象T=>Bytes
        /// </summary>
        public static byte[] BinarySerializeObject<T>(this T obj)
        {
            // A null object gives null bytes, and BinaryDeserializeObject turns null bytes into
            // default(T), so null survives a round trip.
            if (obj == null)
            {
                return null;
            }

            string json = JsonConvert.SerializeObject(obj);
            byte[] buffer = Encoding.UTF8.GetBytes(json);

            return buffer;
        }

        /// <summary>
        /// 反序列化对象Bytes=>T
        /// </summary>
        public static T BinaryDeserializeObject<T>(byte[] bytes)
        {
            T result = default(T);
            if (bytes == null)
            {
                return result;
            }

            string json = Encoding.UTF8.GetString(bytes);
            result = JsonConvert.DeserializeObject<T>(json);
            return result;
        }
    }
}
