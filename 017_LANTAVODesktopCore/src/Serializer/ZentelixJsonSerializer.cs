/*
 * Adapts a Newtonsoft JsonSerializer to RestSharp's serializer and deserializer interfaces, so
 * request bodies are written and response bodies are read with one shared configuration. The
 * factory members build that JsonSerializer through CreateSerializer. It always drops null values,
 * and can also embed type names checked by a restricting binder and use camel-cased property
 * names. Serialize and Deserialize run the configured serializer over in-memory text. They rewrap
 * any failure as a SerializationException that carries the object's type and content, or the
 * response URI and body.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using RestSharp.Deserializers;
using RestSharp.Serializers;
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace LANTAVO.Desktop.Core.Serializer
{
    public class ZentelixJsonSerializer : ISerializer, IDeserializer
    {
        /// <summary>
        /// Set once in the constructor and used by both Serialize and Deserialize, so its settings
        /// govern both directions for this instance.
        /// </summary>
        private JsonSerializer _serializer;

        public ZentelixJsonSerializer(JsonSerializer serializer)
        {
            _serializer = serializer;
        }


        #region ISerializer Members
        /// <summary>
        /// The getter always returns the fixed JSON media type; any value assigned is discarded.
        /// </summary>
        public string ContentType
        {
            get
            {
                return "application/json; charset=utf-8";
            }
            set { }
        }

        public string DateFormat
        {
            get;
            set;
        }

        public string Namespace
        {
            get;
            set;
        }

        public string RootElement
        {
            get;
            set;
        }

        public string Serialize(object obj)
        {
            try
            {
                using(StringWriter stringWriter = new StringWriter())
                {
                    using(JsonTextWriter jsonTextWriter = new JsonTextWriter(stringWriter))
                    {
                        _serializer.Serialize(jsonTextWriter, obj);
                        return stringWriter.ToString();
                    }
                }
            }
            catch(Exception exception)
            {
                // The message appends the object's ToString result so the failing value shows in
                // the exception text; a null object leaves the type name empty.
                StringBuilder builder = new StringBuilder(
                    "Serialization exception, object type:");
                builder.Append((obj == null) ? null : obj.GetType().Name);
                builder.AppendLine("content:");
                builder.Append(obj);
                throw new SerializationException(
                    builder.ToString(), exception);
            }
        }
        #endregion

        #region IDeserializer Members
        public T Deserialize<T>(RestSharp.IRestResponse response)
        {
            string content = response.Content;
            try
            {
                // A plain-text body is turned into a JSON string literal so it can be read as
                // string: abc becomes "abc". This happens only when neither end has a quote, so a
                // body of "abc stays unchanged. A null body throws here and is wrapped below.
                if(typeof(T) == typeof(string) &&
                    !content.StartsWith("\"") && !content.EndsWith("\""))
                {
                    content = "\"" + content + "\"";
                }

                using(StringReader stringReader = new StringReader(content))
                {
                    using(JsonTextReader jsonTextReader = new JsonTextReader(
                        stringReader))
                    {
                        return _serializer.Deserialize<T>(jsonTextReader);
                    }
                }
            }
            catch(Exception exception)
            {
                StringBuilder builder = new StringBuilder(
                    "Deserialization exception, uri:");
                // Rethrown with the request URI and the raw body so the failing response can be
                // identified.
                builder.Append(response.ResponseUri);
                builder.AppendLine(" response content:");
                builder.Append(content);
                throw new SerializationException(
                    builder.ToString(), exception);
            }
        }
        #endregion

        /// <summary>
        /// Builds a new serializer on each read, with nulls ignored and no type names or camel
        /// case.
        /// </summary>
        public static ZentelixJsonSerializer Default
        {
            get
            {
                var serializer = CreateSerializer();
                return new ZentelixJsonSerializer(serializer);
            }
        }

        public static ZentelixJsonSerializer CreateInstance(
            bool hasDerivedType = false, bool isCamelCase = false)
        {
            var serializer = CreateSerializer(hasDerivedType, isCamelCase);
            return new ZentelixJsonSerializer(serializer);
        }

        /// <summary>
        /// Creates the serializer.
        /// </summary>
        /// <returns>JsonSerializer.</returns>
        private static JsonSerializer CreateSerializer(bool hasDerivedType = false, bool isCamelCase = false)
        {
            JsonSerializer serializer = new JsonSerializer
            {
                NullValueHandling = NullValueHandling.Ignore,
            };

            // 继承类型的序列化支持
            if(hasDerivedType)
            {
                // Every object and collection is written with a "$type" entry and read back
                // through it, which lets derived types round-trip. The binder below limits which
                // names are accepted.
                serializer.TypeNameHandling = TypeNameHandling.All;
                serializer.SerializationBinder = new DerivedTypeBinder();
            }

            if(isCamelCase)
            {
                serializer.ContractResolver = new CamelCasePropertyNamesContractResolver();
            }
            return serializer;
        }

        /// <summary>
        /// A "$type" read from a response may name only the suite's own types, strings and the
        /// framework's value types, arrays of them and the generic collections that hold them; any
        /// other .NET type is refused, so a response cannot choose what is created. Type names
        /// are written as before.
        /// </summary>
        private class DerivedTypeBinder : DefaultSerializationBinder
        {
            /// <summary>
            /// The base binder first resolves the name to a Type. A type that fails IsAllowed stops
            /// deserialization with a JsonSerializationException.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = base.BindToType(assemblyName, typeName);
                if(!IsAllowed(type))
                {
                    throw new JsonSerializationException("Type not allowed in JSON: " + type.FullName);
                }
                return type;
            }

            private static bool IsAllowed(Type type)
            {
                if(type.IsArray)
                {
                    // Arrays are judged by their element type, so int[][] recurses twice and ends
                    // at int.
                    return IsAllowed(type.GetElementType());
                }
                // Every generic argument must pass before the type itself is checked. A List of a
                // type from a LANTAVO. assembly passes, but Dictionary<string, Uri> fails on Uri,
                // which is not a value type.
                if(type.IsGenericType && !type.GetGenericArguments().All(IsAllowed))
                {
                    return false;
                }
                // Accepts string, object, value types from the core library assembly such as int
                // or DateTime, anything from an assembly whose name starts with "LANTAVO.", and
                // enumerable types in System.Collections.Generic. Nullable<int> passes as a core
                // value type once its argument has been checked.
                return type == typeof(string) || type == typeof(object)
                    || (type.IsValueType && type.Assembly == typeof(object).Assembly)
                    || type.Assembly.GetName().Name.StartsWith("LANTAVO.")
                    || (type.Namespace == "System.Collections.Generic" && typeof(IEnumerable).IsAssignableFrom(type));
            }
        }
    }
}
