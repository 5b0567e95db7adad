// Stand-in for SimpleJSON: a tree of JSON nodes, parsed and written by System.Text.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace SimpleJSON
{
    public abstract class JSONNode
    {
        /// <summary>
        /// Assigning through a missing node's creator, as in root["a"]["b"] = x, does nothing in
        /// this stub, whereas SimpleJSON builds the object under "a" and attaches it.
        /// </summary>
        public virtual JSONNode this[string key] { get => new JSONLazyCreator(); set { } }
        public virtual JSONNode this[int index] { get => new JSONLazyCreator(); set { } }
        public virtual string Value { get => ""; set { } }
        public virtual int Count => 0;
        public virtual IEnumerable<JSONNode> Values => Enumerable.Empty<JSONNode>();
        public virtual JSONObject AsObject => this as JSONObject;
        public virtual JSONArray AsArray => this as JSONArray;

        public virtual void Add(string key, JSONNode item) { }
        public virtual void Add(JSONNode item) => Add(null, item);

        internal abstract JsonNode ToNode();
        public override string ToString() => ToNode()?.ToJsonString() ?? "null";

        public static implicit operator JSONNode(string s) => s == null ? new JSONNull() : new JSONString(s);
        public static implicit operator string(JSONNode d) => d?.Value;

        internal static JSONNode From(JsonNode node)
        {
            switch (node)
            {
                case null: return new JSONNull();
                case JsonObject o:
                    var obj = new JSONObject();
                    foreach (var pair in o) obj.Add(pair.Key, From(pair.Value));
                    return obj;
                case JsonArray a:
                    var array = new JSONArray();
                    foreach (var item in a) array.Add(From(item));
                    return array;
                default:
                    var value = node.AsValue();
                    if (value.TryGetValue(out string s)) return new JSONString(s);
                    if (value.TryGetValue(out bool b)) return new JSONBool(b);
                    return new JSONNumber(node.ToJsonString());
            }
        }
    }

    public static class JSON
    {
        /// <summary>Parses JSON text; malformed text throws.</summary>
        public static JSONNode Parse(string aJSON) => JSONNode.From(JsonNode.Parse(aJSON));
    }

    public class JSONObject : JSONNode
    {
        readonly List<KeyValuePair<string, JSONNode>> items = new List<KeyValuePair<string, JSONNode>>();

        public override JSONNode this[string key]
        {
            get
            {
                var i = items.FindIndex(p => p.Key == key);
                return i >= 0 ? items[i].Value : new JSONLazyCreator(this, key);
            }
            set => Add(key, value);
        }

        public override int Count => items.Count;
        public override IEnumerable<JSONNode> Values => items.Select(p => p.Value);

        public override void Add(string key, JSONNode item)
        {
            item ??= new JSONNull();
            if (key == null) key = Guid.NewGuid().ToString();
            var i = items.FindIndex(p => p.Key == key);
            if (i >= 0) items[i] = new KeyValuePair<string, JSONNode>(key, item);
            else items.Add(new KeyValuePair<string, JSONNode>(key, item));
        }

        internal override JsonNode ToNode()
        {
            var o = new JsonObject();
            foreach (var p in items) o[p.Key] = p.Value.ToNode();
            return o;
        }
    }

    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> items = new List<JSONNode>();

        public override JSONNode this[int index]
        {
            // An index out of range gives a creator with no owner, so AsObject or AsArray on it
            // attaches nothing, unlike SimpleJSON, whose creator adds the new node to the array.
            get => index >= 0 && index < items.Count ? items[index] : new JSONLazyCreator();
            set { if (index >= 0 && index < items.Count) items[index] = value; else items.Add(value); }
        }

        public override int Count => items.Count;
        public override IEnumerable<JSONNode> Values => items;
        public override void Add(string key, JSONNode item) => items.Add(item ?? new JSONNull());

        internal override JsonNode ToNode()
        {
            var a = new JsonArray();
            foreach (var item in items) a.Add(item.ToNode());
            return a;
        }
    }

    public class JSONString : JSONNode
    {
        string data;
        public JSONString(string data) { this.data = data; }
        public override string Value { get => data; set => data = value; }
        internal override JsonNode ToNode() => JsonValue.Create(data);
    }

    public class JSONNumber : JSONNode
    {
        string data;
        public JSONNumber(string data) { this.data = data; }
        /// <summary>
        /// Value is the number's JSON text as parsed, so 1.50 stays "1.50", whereas SimpleJSON
        /// keeps a double and gives "1.5".
        /// </summary>
        public override string Value { get => data; set => data = value; }
        internal override JsonNode ToNode() => JsonNode.Parse(data);
    }

    public class JSONBool : JSONNode
    {
        bool data;
        public JSONBool(bool data) { this.data = data; }
        public override string Value { get => data ? "true" : "false"; set => data = value == "true"; }
        internal override JsonNode ToNode() => JsonValue.Create(data);
    }

    public class JSONNull : JSONNode
    {
        public override string Value { get => "null"; set { } }
        internal override JsonNode ToNode() => null;
    }

    /// <summary>What a missing key gives: its value is empty, and asking it for an object or array
    /// adds an empty one under that key.</summary>
    public class JSONLazyCreator : JSONNode
    {
        readonly JSONNode owner;
        readonly string key;
        public JSONLazyCreator(JSONNode owner = null, string key = null) { this.owner = owner; this.key = key; }

        public override JSONObject AsObject => Set(new JSONObject());
        public override JSONArray AsArray => Set(new JSONArray());

        T Set<T>(T node) where T : JSONNode
        {
            owner?.Add(key, node);
            return node;
        }

        internal override JsonNode ToNode() => null;
    }
}
