// Stands in for the SimpleJSON plug-in (old API with JSONClass); parsing and printing are handed to Newtonsoft.Json.
using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public static class JSON
    {
        // Lenient like SimpleJSON (unquoted keys are fine); strings stay strings (no date parsing).
        public static JSONNode Parse(string aJSON)
        {
            if (string.IsNullOrWhiteSpace(aJSON)) return null;
            using (var reader = new JsonTextReader(new StringReader(aJSON)) { DateParseHandling = DateParseHandling.None })
                return JSONNode.Wrap(JToken.ReadFrom(reader));
        }
    }

    // A view on a JToken. A missing key or index gives a placeholder node that adds itself
    // to its parent when a value is written into it (so node["a"][0] = "x" builds {"a":["x"]}).
    public class JSONNode
    {
        internal JToken token;
        readonly JSONNode parent;
        readonly string key;
        readonly int index = -1;

        internal JSONNode(JToken token) { this.token = token; }
        JSONNode(JSONNode parent, string key, int index) { this.parent = parent; this.key = key; this.index = index; }

        internal static JSONNode Wrap(JToken t)
        {
            if (t is JObject) return new JSONClass(t);
            if (t is JArray) return new JSONArray(t);
            return new JSONNode(t);
        }

        public JSONNode this[string aKey]
        {
            get => token is JObject o && o.TryGetValue(aKey, out JToken v) ? Wrap(v) : new JSONNode(this, aKey, -1);
            set
            {
                var o = Container(true) as JObject;
                if (o != null) o[aKey] = Token(value);
            }
        }

        public JSONNode this[int aIndex]
        {
            get => token is JArray a && aIndex >= 0 && aIndex < a.Count ? Wrap(a[aIndex]) : new JSONNode(this, null, aIndex);
            set
            {
                var a = Container(false) as JArray;
                if (a == null) return;
                if (aIndex >= 0 && aIndex < a.Count) a[aIndex] = Token(value); else a.Add(Token(value));
            }
        }

        public int Count => token is JContainer c ? c.Count : 0;

        public string Value
        {
            get
            {
                if (!(token is JValue v) || v.Value == null) return "";
                if (v.Value is bool b) return b ? "true" : "false";
                return Convert.ToString(v.Value, CultureInfo.InvariantCulture);
            }
            set => Set(new JValue(value));
        }

        public int AsInt
        {
            get => int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i
                : double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? (int)d : 0;
            set => Set(new JValue(value));
        }

        public bool AsBool
        {
            get => bool.TryParse(Value, out bool b) ? b : AsInt != 0;
            set => Set(new JValue(value));
        }

        public JSONArray AsArray => this as JSONArray;

        public override string ToString() => token == null ? "" : token.ToString(Formatting.None);

        public static implicit operator JSONNode(string s) => new JSONNode(new JValue(s));
        public static implicit operator string(JSONNode d) => d?.Value;

        static JToken Token(JSONNode n) => n?.token ?? JValue.CreateNull();

        // Writes a value in this node's place: in the parent if it has one, or as a new member of a placeholder's parent.
        void Set(JToken value)
        {
            if (token != null)
            {
                if (token.Parent != null) token.Replace(value);
                token = value;
            }
            else if (parent != null) Attach(value);
        }

        void Attach(JToken value)
        {
            var c = parent.Container(key != null);
            if (c is JObject o) { o[key] = value; token = o[key]; }
            else if (c is JArray a) { a.Add(value); token = a[a.Count - 1]; }
        }

        // The object (or array) this node stands for, created now if it is a placeholder; null if it holds a plain value.
        JContainer Container(bool obj)
        {
            if (token == null && parent != null) Attach(obj ? new JObject() : (JToken)new JArray());
            return token as JContainer;
        }
    }

    public class JSONClass : JSONNode
    {
        public JSONClass() : base(new JObject()) { }
        internal JSONClass(JToken t) : base(t) { }
    }

    public class JSONArray : JSONNode
    {
        public JSONArray() : base(new JArray()) { }
        internal JSONArray(JToken t) : base(t) { }
        public void Add(JSONNode aItem) => ((JArray)token).Add(aItem?.token ?? JValue.CreateNull());
    }
}
