/*
 * Converts dates between the server's time zone and the client's as Json.NET reads and writes
 * them, taking both offsets from UserSession.Current. Reading treats text without its own zone as
 * server wall time and returns the value at the client's offset. Writing does the reverse and
 * emits text without an offset. String members are converted too, so a string that holds a date is
 * rewritten rather than passed through. A failed parse is carried as DateTimeOffset.MinValue
 * rather than thrown, and SerializerTransfer set to false changes only writing, which then falls
 * back to the base converter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using LANTAVO.Common;
using LANTAVO.Desktop.Core.Session;

using System;
using System.Globalization;
using System.Text;

namespace LANTAVO.Desktop.Core
{
    //date time converter for service
    public class TimeZoneTransferConverter : IsoDateTimeConverter
    {
        /// <summary>
        /// Output format for string values. It is used only when DateTimeFormat is empty, because a
        /// non-empty DateTimeFormat replaces it. A blank value means yyyy-MM-dd HH:mm:ss.
        /// </summary>
        public string ReturnStringFormat { get; set; }

        public const string DEFAULT_DATETIME_FORMAT = "yyyy'-'MM'-'dd HH':'mm':'ss.FFFFFFFK";
        public const string DEFAULT_DATETIME_WRITE_FORMAT = "yyyy'-'MM'-'dd HH':'mm':'ss.FFFFFFF";
        public const string DEFAULT_DATETIME_STRING_FORMAT = "yyyy'-'MM'-'dd HH':'mm':'ss";

        /// <summary>
        /// false：采用base IosDateTimeConverter default string format 进行序列化
        /// true： Json string parse datetime and transfer to server timezone  in deserializer
        ///  datetime transfer to cliet timezone string in serializer
        /// </summary>
        private bool _serializerTransfer = true;

        public TimeZoneTransferConverter()
        {
            // The invariant culture keeps parsing and formatting independent of the thread
            // culture, which LoadLanguageHelper may change.
            this.Culture = CultureInfo.InvariantCulture;
        }

        public TimeZoneTransferConverter(bool serializerTransfer)
            : this()
        {
            _serializerTransfer = serializerTransfer;
        }

        public TimeZoneTransferConverter(string dateTimeFormat)
            : this()
        {
            DateTimeFormat = dateTimeFormat;
        }

        public TimeZoneTransferConverter(string dateTimeFormat, string returnStringFormat)
            : this()
        {
            DateTimeFormat = dateTimeFormat;
            ReturnStringFormat = returnStringFormat;
        }

        public bool SerializerTransfer
        {
            get
            {
                return _serializerTransfer;
            }
            set
            {
                _serializerTransfer = value;
            }
        }

        public override bool CanConvert(Type objectType)
        {
            // Accepting string lets the converter be put on string members that hold dates;
            // TransferStringTimeZone handles those.
            return typeof(String) == objectType || base.CanConvert(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            Type t = objectType;
            //是否可空类型
            bool isNullable = GetUnderlyingType(ref t);

            if (reader.TokenType == JsonToken.Null)
            {
                // Null is allowed for Nullable<T> and string targets. A null for a plain DateTime
                // or DateTimeOffset throws an error that includes the JSON path and line.
                if (!isNullable && t != typeof(String))
                    throw new JsonSerializationException(FormatMessage(reader as IJsonLineInfo, reader.Path, string.Concat("Cannot convert null value ", objectType, ".")));

                return null;
            }

            // UserSession.Current must be populated before any read or write. The client offset
            // is the one in force now, daylight saving included, and is used for every value.
            var session = UserSession.Current;
            var serverTimeZone = session.ServerTimeZone;
            var clientTimeZone = session.TimeZone.GetUtcOffset(DateTime.UtcNow);

            // A token the reader has already parsed as a date is not shifted between zones. A
            // DateTimeOffset target keeps its offset, or gets the client offset attached if the
            // token is a DateTime. A DateTime target drops any offset.
            if (reader.TokenType == JsonToken.Date)
            {
                object d = reader.Value;
                if (t == typeof(DateTimeOffset))
                {
                    if (d is DateTimeOffset)
                        return d;
                    else
                        return new DateTimeOffset((DateTime)d, clientTimeZone);
                }
                else
                {
                    if (d is DateTimeOffset)
                        return ((DateTimeOffset)reader.Value).DateTime;
                    else
                        return d;
                }
            }

            if (reader.TokenType != JsonToken.String)
                throw new JsonSerializationException(
                    FormatMessage(reader as IJsonLineInfo, reader.Path,
                    "Unexpected token parsing date. Expected String, got" + reader.TokenType.ToString() + "."));

            string dateText = reader.Value.ToString();

            // An empty string becomes null for nullable targets. For other targets it fails to
            // parse below and yields the MinValue marker.
            if (string.IsNullOrEmpty(dateText) && isNullable)
                return null;

            string dateTimeFormat = DateTimeFormat;

            DateTimeStyles dateTimeStyles = DateTimeStyles;
            if (t == typeof(String))
            {
                if (dateText == null)
                    return null;
                else if (dateText.Trim().Length == 0)
                    return string.Empty;
                else
                    return TransferStringTimeZone(dateText, dateTimeFormat, dateTimeStyles, serverTimeZone, clientTimeZone, ReturnStringFormat);
            }
            else if (t == typeof(DateTimeOffset))
            {
                //按照服务端时区解析出 DateTimeOffset
                var dateTimeO = GetDateTimeOffset(dateText, dateTimeFormat, dateTimeStyles, serverTimeZone);
                // MinValue is returned unshifted as the failed-parse marker.
                if (dateTimeO == DateTimeOffset.MinValue)
                    return dateTimeO;
                return dateTimeO.ToOffset(clientTimeZone);
            }
            else
            {
                //按照服务端时区解析出 DateTimeOffset
                var dateTimeO = GetDateTimeOffset(dateText, dateTimeFormat, dateTimeStyles, serverTimeZone);
                if (dateTimeO == DateTimeOffset.MinValue)
                    return DateTime.MinValue;
                // For example, with the server at +08:00 and the client at +09:00, text 10:00:00
                // is read as 10:00 at +08:00 and returned as 11:00 wall time with DateTimeKind
                // Unspecified.
                return dateTimeO.ToOffset(clientTimeZone).DateTime;
            }
        }

        //获取是否可空类型
        private bool GetUnderlyingType(ref Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            // Replaces a Nullable<T> with its underlying type in place, so callers compare against
            // the plain type, and reports whether it was nullable.
            var isNullable = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);
            type = isNullable ? Nullable.GetUnderlyingType(type) : type;

            return isNullable;
        }

        private string FormatMessage(IJsonLineInfo lineInfo, string path, string message)
        {
            if (lineInfo == null)
                return message;

            var error = new StringBuilder();

            if (!message.EndsWith(Environment.NewLine, StringComparison.Ordinal))
            {
                message = message.Trim();

                error.Append(message);
                if (!message.EndsWith("."))
                    error.Append(".");

                error.Append(" ");
            }

            error.Append("Path '");
            error.Append(path);
            error.Append("'");

            var hasLineInfo = lineInfo != null && lineInfo.HasLineInfo();
            if (hasLineInfo)
            {
                error.Append(", line ");
                error.Append(lineInfo.LineNumber);
                error.Append(", position ");
                error.Append(lineInfo.LinePosition);
            }

            error.Append(".");

            return error.ToString();
        }

        private string TransferStringTimeZone(string stringValue, string dateTimeFormat, DateTimeStyles dateTimeStyles, TimeSpan sourceTimeZone, TimeSpan targetTimeZone
            , string returnStringFormat = DEFAULT_DATETIME_STRING_FORMAT)
        {
            if (string.IsNullOrWhiteSpace(returnStringFormat)) returnStringFormat = DEFAULT_DATETIME_STRING_FORMAT;
            // A non-empty parse format also becomes the output format, so the parsed and returned
            // strings share one layout.
            if (!string.IsNullOrEmpty(dateTimeFormat)) returnStringFormat = dateTimeFormat;

            DateTimeOffset dtoffset = default(DateTimeOffset);
            // Text that carries its own zone, as judged by TimeZoneHelper, is parsed with that
            // offset. Other text is taken as wall time in sourceTimeZone.
            if (TimeZoneHelper.IsContaintTimeZone(stringValue))
                dtoffset = GetDateTimeOffset(stringValue, dateTimeFormat, dateTimeStyles);
            else
                dtoffset = GetDateTimeOffset(stringValue, dateTimeFormat, dateTimeStyles, sourceTimeZone);
            // A failed parse is returned as the minimum value formatted, without any zone
            // conversion.
            if (dtoffset == DateTimeOffset.MinValue || dtoffset == default(DateTimeOffset))
                return dtoffset.ToString(returnStringFormat, Culture);

            // For example, on write from a client at +09:00 to a server at +08:00, 11:00:00
            // becomes 10:00:00. On read, the same call runs with the two zones swapped.
            var returnDtOffset = dtoffset.ToOffset(targetTimeZone);
            return returnDtOffset.ToString(returnStringFormat, Culture);
        }

        private DateTimeOffset GetDateTimeOffset(string stringValue, string dateTimeFormat, DateTimeStyles dateTimeStyles)
        {
            DateTimeOffset dtOffset;
            if (!string.IsNullOrEmpty(dateTimeFormat))
            {
                // When parsing fails, the out value is DateTimeOffset.MinValue, which the callers
                // treat as the failure marker.
                DateTimeOffset.TryParseExact(stringValue, dateTimeFormat, Culture, dateTimeStyles, out dtOffset);
                return dtOffset;
            }
            else
            {
                DateTimeOffset.TryParse(stringValue, Culture, dateTimeStyles, out dtOffset);
                return dtOffset;
            }
        }

        private DateTimeOffset GetDateTimeOffset(string stringValue, string dateTimeFormat, DateTimeStyles dateTimeStyles, TimeSpan sourceTimeZone)
        {
            DateTime dt;
            if (!string.IsNullOrEmpty(dateTimeFormat))
            {
                DateTime.TryParseExact(stringValue, dateTimeFormat, Culture, dateTimeStyles, out dt);
                // A failed parse leaves the minimum DateTime and is reported as
                // DateTimeOffset.MinValue. Otherwise the parsed wall time gets sourceTimeZone
                // attached as its offset, without converting the time.
                if (dt == DateTime.MinValue || dt == default(DateTime))
                    return DateTimeOffset.MinValue;
                return new DateTimeOffset(dt, sourceTimeZone);
            }
            else
            {
                DateTime.TryParse(stringValue, Culture, dateTimeStyles, out dt);
                if (dt == DateTime.MinValue || dt == default(DateTime))
                    return DateTimeOffset.MinValue;
                return new DateTimeOffset(dt, sourceTimeZone);
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteValue(value);
                return;
            }
            // With transfer off, strings are written as they are and dates use the base ISO
            // formatting, with no zone change.
            if (!_serializerTransfer)
            {
                if (value is string)
                {
                    writer.WriteValue(value);
                    return;
                }
                base.WriteJson(writer, value, serializer);
                return;
            }
            var session = UserSession.Current;
            var serverTimeZone = session.ServerTimeZone;
            var clientTimeZone = session.TimeZone.GetUtcOffset(DateTime.UtcNow);

            string dateTimeFormat = DateTimeFormat;

            DateTimeStyles dateTimeStyles = DateTimeStyles;
            string returnValue;
            if (value is string)
            {
                var stringValue = value.ToString();
                // Strings are converted from client to server, the reverse of ReadJson.
                returnValue = TransferStringTimeZone(stringValue, dateTimeFormat, dateTimeStyles, clientTimeZone, serverTimeZone, ReturnStringFormat);
            }
            else if (value is DateTime)
            {
                DateTime date = (DateTime)value;

                // With a universal style, the DateTime is converted according to its Kind, where
                // Unspecified counts as local. Otherwise the Kind is ignored and the wall time is
                // taken as client time.
                if ((dateTimeStyles & DateTimeStyles.AdjustToUniversal) == DateTimeStyles.AdjustToUniversal || (dateTimeStyles & DateTimeStyles.AssumeUniversal) == DateTimeStyles.AssumeUniversal)
                    date = date.ToUniversalTime();
                else
                {
                    //将DateTime 修改为 clientTimeZone时区的 DateTimeOffset
                    var tempDate = DateTime.SpecifyKind(date, DateTimeKind.Unspecified);
                    // MinValue is passed through unchanged. Attaching a positive client offset to
                    // it would put its UTC instant below the minimum and throw.
                    if (tempDate == DateTime.MinValue) date = DateTimeOffset.MinValue.DateTime;
                    else
                    {
                        DateTimeOffset dtOffset = new DateTimeOffset(
                                                tempDate,
                                                clientTimeZone);
                        dtOffset = dtOffset.ToOffset(serverTimeZone);
                        date = dtOffset.DateTime;
                    }
                }
                // The default write format has no K specifier, so the server receives a wall time
                // with no offset.
                returnValue = date.ToString(string.IsNullOrEmpty(dateTimeFormat) ? DEFAULT_DATETIME_WRITE_FORMAT : dateTimeFormat, Culture);
            }
            else if (value is DateTimeOffset)
            {
                DateTimeOffset dt = (DateTimeOffset)value;
                if ((dateTimeStyles & DateTimeStyles.AdjustToUniversal) == DateTimeStyles.AdjustToUniversal || (dateTimeStyles & DateTimeStyles.AssumeUniversal) == DateTimeStyles.AssumeUniversal)
                    dt = dt.ToUniversalTime();
                else
                    dt = dt.ToOffset(serverTimeZone);

                returnValue = dt.ToString(string.IsNullOrEmpty(dateTimeFormat) ? DEFAULT_DATETIME_WRITE_FORMAT : dateTimeFormat, Culture);
            }
            else
            {
                // Only strings, DateTime and DateTimeOffset values can be written. Anything else
                // throws an error naming its runtime type.
                throw new JsonSerializationException(string.Concat("Unexpected value when converting date. Expected DateTime or DateTimeOffset, got ", GetObjectType(value), "."));
            }
            writer.WriteValue(returnValue);
        }

        public static Type GetObjectType(object v)
        {
            if (v == null)
                return null;
            return v.GetType();
        }
    }
}
