// Stand-in for Codeplex.Data.DynamicJson (dynamic JSON reading and writing), written for this repository from its callers; it hands on to Newtonsoft.Json.
using System.Dynamic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Codeplex.Data
{
    /// <summary>
    /// JSON as dynamic values: objects are read by name (json["a"] or json.a), arrays are
    /// enumerated, and strings, numbers (double) and booleans come out as plain values, so the
    /// runtime binder can pass them on (e.g. new Scalar(value.B, ...)).
    /// </summary>
    public class DynamicJson : DynamicObject
    {
        private readonly JObject _obj;

        private DynamicJson(JObject obj)
        {
            _obj = obj;
        }

        public static dynamic Parse(string json)
        {
            return ToValue(JToken.Parse(json));
        }

        /// <summary>A value, or an object's (e.g. an anonymous type's) properties, as JSON text.</summary>
        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
        {
            result = ToValue(_obj[(string)indexes[0]]);
            return true;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = ToValue(_obj[binder.Name]);
            return true;
        }

        // A missing member reads as null.
        private static object ToValue(JToken token)
        {
            switch (token?.Type)
            {
                case JTokenType.Object:
                    return new DynamicJson((JObject)token);
                case JTokenType.Array:
                    return token.Select(ToValue).ToArray();
                case JTokenType.Integer:
                case JTokenType.Float:
                    return token.Value<double>();
                case JTokenType.Boolean:
                    return token.Value<bool>();
                case JTokenType.String:
                    return token.Value<string>();
                default:
                    return null;
            }
        }
    }
}
