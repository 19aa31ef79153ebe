// Stands in for Topten.JsonKit's Json and JsonOptions, handed on to System.Text.Json.
// As in JsonKit, untyped values read back as plain objects: Dictionary<string, object>, List<object>,
// string, bool, long (whole numbers), double, null; output is indented; enums are written by name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Topten.JsonKit
{
    [Flags]
    public enum JsonOptions { None = 0 }

    public static class Json
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            WriteIndented = true,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
            Converters = { new JsonStringEnumConverter() },
        };

        public static string Format(object o, JsonOptions options = JsonOptions.None)
            => JsonSerializer.Serialize(o, o?.GetType() ?? typeof(object), Json.options);

        public static T Parse<T>(string data, JsonOptions options = JsonOptions.None)
        {
            if (typeof(T) == typeof(object) || typeof(T) == typeof(Dictionary<string, object>) || typeof(T) == typeof(List<object>))
            {
                using JsonDocument doc = JsonDocument.Parse(data);
                return (T)Plain(doc.RootElement);
            }
            return JsonSerializer.Deserialize<T>(data, Json.options);
        }

        static object Plain(JsonElement e) => e.ValueKind switch
        {
            JsonValueKind.Object => e.EnumerateObject().ToDictionary(p => p.Name, p => Plain(p.Value)),
            JsonValueKind.Array => e.EnumerateArray().Select(Plain).ToList(),
            JsonValueKind.String => e.GetString(),
            JsonValueKind.Number => e.TryGetInt64(out long l) ? (object)l : e.GetDouble(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            _ => null,
        };
    }
}
