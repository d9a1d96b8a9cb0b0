// Stand-in for SimpleJSON, written over System.Text.Json: a missing key or index gives a node that
// == null, and a node converts to its string or int value.
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            try { return new JSONNode(JsonDocument.Parse(text).RootElement.Clone()); }
            catch (JsonException) { return null; }
        }
    }

    public class JSONNode
    {
        readonly JsonElement element;
        readonly bool missing;
        internal JSONNode(JsonElement element) { this.element = element; }
        JSONNode() { missing = true; }

        bool IsNull => missing || element.ValueKind == JsonValueKind.Null || element.ValueKind == JsonValueKind.Undefined;

        /// <summary>
        /// Read-only here. SimpleJSON's indexers can also set values and add keys.
        /// </summary>
        public JSONNode this[string key] =>
            !missing && element.ValueKind == JsonValueKind.Object && element.TryGetProperty(key, out var v) ? new JSONNode(v) : new JSONNode();

        public JSONNode this[int index] =>
            !missing && element.ValueKind == JsonValueKind.Array && index >= 0 && index < element.GetArrayLength() ? new JSONNode(element[index]) : new JSONNode();

        public string Value => IsNull ? "" : element.ValueKind == JsonValueKind.String ? element.GetString()
            : element.ValueKind == JsonValueKind.True ? "true" : element.ValueKind == JsonValueKind.False ? "false" : element.GetRawText();

        int AsInt => int.TryParse(Value, out var i) ? i : double.TryParse(Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? (int)d : 0;

        public static implicit operator string(JSONNode n) => n == null ? null : n.Value;
        public static implicit operator int(JSONNode n) => n == null ? 0 : n.AsInt;

        public static bool operator ==(JSONNode a, object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.IsNull;
            if (b == null) return aNull;
            if (aNull) return false;
            if (b is string s) return a.Value == s;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(JSONNode a, object b) => !(a == b);
        public override bool Equals(object obj) => this == obj;
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => missing ? "" : element.GetRawText();
    }
}
