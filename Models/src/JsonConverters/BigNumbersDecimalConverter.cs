/*
 * Writes decimal values to JSON as invariant-culture strings rather than numbers, for properties
 * that name this converter by attribute. The converter is write-only, so only the serializing
 * direction works.
 */
using System;
using System.Diagnostics.Contracts;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Numerics;

namespace Models.JsonConverters
{
    class BigNumbersDecimalConverter : JsonConverter
    {

        public override bool CanConvert(Type objectType)
        {
            // Covers both decimal and nullable decimal.
            return objectType == typeof(decimal) || objectType == typeof(decimal?);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
             // Deserializing through this converter always throws, so a type that uses it can be
             // written out but not read back through it.
             throw new NotSupportedException();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A null value becomes an empty JSON string, not JSON null.
            if(value == null)
            {
                JToken.FromObject(String.Format(CultureInfo.InvariantCulture, "{0}", "")).WriteTo(writer);
                return;
            }

            // InvariantCulture keeps the decimal point as a dot whatever the thread culture, so
            // 1234.5m is written as the string "1234.5".
            JToken.FromObject(String.Format(CultureInfo.InvariantCulture, "{0}", value)).WriteTo(writer);
        }
    }
}
