/*
 * Json.NET converter that maps DateTime and nullable DateTime fields to and from Unix seconds.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Zalmeto.Core.Utility.UnixDateTime
{
    /// <summary>
    /// Reads and writes DateTime values as Unix seconds (UTC).
    /// </summary>
    public class UnixDateTimeConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTime) || objectType == typeof(DateTime?);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return objectType == typeof(DateTime) ? (object)DateTime.MinValue : null;
            if (reader.TokenType == JsonToken.Date)
                return (DateTime)reader.Value;
            // Accepts numbers or numeric strings and keeps fractions, so 1.5 is 1.5 seconds after
            // the epoch, in UTC.
            var seconds = Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
            return UnixDateTimeExtensions.Epoch.AddSeconds(seconds);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Writes whole seconds, so fractional input is not restored exactly on write.
            writer.WriteValue(((DateTime)value).ToUnixTime());
        }
    }
}
