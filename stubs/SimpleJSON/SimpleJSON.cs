// Replacement for the SimpleJSON library over System.Text.Json: parse, index by key or position,
// and read a value as text. A missing key gives an empty node whose Value is "".
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string text) { return new JSONNode(JsonDocument.Parse(text).RootElement); }
    }

    public class JSONNode
    {
        readonly JsonElement element;
        readonly bool present;

        internal JSONNode(JsonElement element) { this.element = element; present = true; }
        JSONNode() { }

        public JSONNode this[string key]
        {
            get
            {
                JsonElement child;
                return present && element.ValueKind == JsonValueKind.Object && element.TryGetProperty(key, out child) ? new JSONNode(child) : new JSONNode();
            }
        }

        public JSONNode this[int index]
        {
            get
            {
                if (present && element.ValueKind == JsonValueKind.Array && index >= 0 && index < element.GetArrayLength()) return new JSONNode(element[index]);
                // On an object, a position is looked up here as a key spelled by its digits,
                // whereas SimpleJSON's object node gives the value at that position.
                return this[index.ToString()];
            }
        }

        public string Value
        {
            get
            {
                if (!present) return "";
                return element.ValueKind == JsonValueKind.String ? element.GetString() : element.ValueKind == JsonValueKind.Null ? "" : element.GetRawText();
            }
        }

        public int Count { get { return !present ? 0 : element.ValueKind == JsonValueKind.Array ? element.GetArrayLength() : element.ValueKind == JsonValueKind.Object ? System.Linq.Enumerable.Count(element.EnumerateObject()) : 0; } }

        public int AsInt { get { int v; return int.TryParse(Value, out v) ? v : 0; } }
        public float AsFloat { get { float v; return float.TryParse(Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v) ? v : 0f; } }
        public override string ToString() { return Value; }
    }
}
