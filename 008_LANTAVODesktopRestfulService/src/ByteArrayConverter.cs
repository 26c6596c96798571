using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace LANTAVO.Desktop.Core
{
    /// <summary>
    /// Writes a byte array as a JSON array of numbers, the form the case service uses for
    /// attachments, and reads it back from that form or from a Base64 string.
    /// </summary>
    public class ByteArrayConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(byte[]);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            writer.WriteStartArray();
            foreach (byte b in (byte[])value)
            {
                writer.WriteValue(b);
            }
            writer.WriteEndArray();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            switch (reader.TokenType)
            {
                case JsonToken.Null:
                    return null;
                case JsonToken.String:
                    return Convert.FromBase64String((string)reader.Value);
                case JsonToken.StartArray:
                    var bytes = new List<byte>();
                    while (reader.Read() && reader.TokenType != JsonToken.EndArray)
                    {
                        // Signed bytes (-128..-1) come back as the same bit pattern.
                        bytes.Add(unchecked((byte)Convert.ToInt64(reader.Value)));
                    }
                    return bytes.ToArray();
                default:
                    throw new JsonSerializationException("Unexpected token " + reader.TokenType + " for a byte array.");
            }
        }
    }
}
