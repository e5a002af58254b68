/*
 * Lets Newtonsoft.Json rebuild System.Security.Claims.Claim objects from JSON. It reads the Type,
 * Value, ValueType, Issuer and OriginalIssuer properties and passes them to the Claim constructor,
 * while writing is left to the serializer's default.
 */
using System;
using System.Security.Claims;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SYSAREN.Mobile.Helpers
{
    /// <summary>
    /// Reads a stored Claim back; Claim has no default constructor.
    /// </summary>
    public class ClaimConverter : JsonConverter
    {
        /// <summary>
        /// False makes the serializer write claims its own way, so WriteJson is never reached.
        /// </summary>
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) => objectType == typeof(Claim);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var json = JObject.Load(reader);
            // Type and Value must be present: a missing property casts to null, and the Claim
            // constructor rejects a null type or value.
            return new Claim(
                (string)json["Type"],
                (string)json["Value"],
                (string)json["ValueType"],
                (string)json["Issuer"],
                (string)json["OriginalIssuer"]);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
