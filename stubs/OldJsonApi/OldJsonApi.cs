// Stands in for the old Json.NET API (JavaScriptObject, JavaScriptArray, JavaScriptConvert)
// that the add-in was written against; parsing is handed on to Newtonsoft.Json 13 and its
// tokens converted to the old API's types.
extern alias NJ;

using System.Collections.Generic;
using System.IO;
using NJ::Newtonsoft.Json.Linq;

namespace Newtonsoft.Json
{
    /// <summary>A JSON object: member names to values.</summary>
    public class JavaScriptObject : Dictionary<string, object>
    {
    }

    /// <summary>A JSON array.</summary>
    public class JavaScriptArray : List<object>
    {
    }

    public static class JavaScriptConvert
    {
        /// <summary>
        /// Parses JSON text: an object gives a JavaScriptObject, an array a JavaScriptArray, an
        /// integer a long, a real a double, and strings, booleans and null themselves.
        /// </summary>
        public static object DeserializeObject(string value)
        {
            NJ::Newtonsoft.Json.JsonTextReader reader = new NJ::Newtonsoft.Json.JsonTextReader(new StringReader(value));
            reader.DateParseHandling = NJ::Newtonsoft.Json.DateParseHandling.None;
            reader.FloatParseHandling = NJ::Newtonsoft.Json.FloatParseHandling.Double;
            return Convert(JToken.ReadFrom(reader));
        }

        private static object Convert(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    JavaScriptObject obj = new JavaScriptObject();
                    foreach (JProperty property in ((JObject)token).Properties())
                        obj[property.Name] = Convert(property.Value);
                    return obj;
                case JTokenType.Array:
                    JavaScriptArray array = new JavaScriptArray();
                    foreach (JToken item in (JArray)token)
                        array.Add(Convert(item));
                    return array;
                default:
                    // The reader gives integers as long and reals as double; null stays null.
                    return ((JValue)token).Value;
            }
        }
    }
}
