/*
 * Thin wrappers over Json.NET's JsonConvert with default settings; decode throws on malformed
 * JSON.
 */
using System;
using Newtonsoft.Json;

namespace EVVOVANTools
{
    public class JSON
    {
        public static String encode(Object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T decode<T>(String json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
