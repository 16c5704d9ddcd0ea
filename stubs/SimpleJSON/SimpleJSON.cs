// Stand-in for the SDK's vendored SimpleJSON library (outside code, not rebuilt): the members the SDK calls, on Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DIYAvatar.SimpleJSON
{
    public static class JSON
    {
        /// <summary>
        /// Parses one JSON value. Strings that look like dates stay strings. Invalid JSON, or
        /// text after the value, throws JsonReaderException.
        /// </summary>
        public static JSONNode Parse(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }
            using (JsonTextReader reader = new JsonTextReader(new StringReader(text)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                reader.FloatParseHandling = FloatParseHandling.Double;
                JToken token = JToken.ReadFrom(reader);
                while (reader.Read())
                {
                    if (reader.TokenType != JsonToken.Comment)
                    {
                        throw new JsonReaderException("Additional text found after the JSON value.");
                    }
                }
                return new JSONNode(token);
            }
        }
    }

    /// <summary>
    /// A JSON value. A node for a missing key has no token: it reads as "", 0 and false, and has
    /// no keys.
    /// </summary>
    public class JSONNode
    {
        private readonly JToken m_token;

        internal JSONNode(JToken token)
        {
            m_token = token;
        }

        internal JToken Token
        {
            get { return m_token; }
        }

        /// <summary>
        /// Get gives a missing node when this is not an object or has no such key. Set adds or
        /// replaces the key; it throws when this node is not an object.
        /// </summary>
        public JSONNode this[string key]
        {
            get
            {
                JObject obj = m_token as JObject;
                JToken value;
                if (obj != null && obj.TryGetValue(key, out value))
                {
                    return new JSONNode(value);
                }
                return new JSONNode(null);
            }
            set
            {
                JObject obj = m_token as JObject;
                if (obj == null)
                {
                    throw new InvalidOperationException("Cannot set key '" + key + "' on a JSON node that is not an object.");
                }
                JToken token = ReferenceEquals(value, null) ? null : value.m_token;
                // A token that already has a parent is copied by Newtonsoft when added.
                obj[key] = token ?? JValue.CreateNull();
            }
        }

        public bool IsArray
        {
            get { return m_token is JArray; }
        }

        public JSONArray AsArray
        {
            get { return IsArray ? new JSONArray(this) : null; }
        }

        public bool HasKey(string key)
        {
            JObject obj = m_token as JObject;
            return obj != null && obj.ContainsKey(key);
        }

        /// <summary>Object keys in document order; empty for anything that is not an object.</summary>
        public IEnumerable<string> Keys
        {
            get
            {
                List<string> keys = new List<string>();
                JObject obj = m_token as JObject;
                if (obj != null)
                {
                    foreach (JProperty property in obj.Properties())
                    {
                        keys.Add(property.Name);
                    }
                }
                return keys;
            }
        }

        /// <summary>
        /// Text of a string, number or boolean (numbers in invariant culture); "" for a missing
        /// node, null, an object or an array.
        /// </summary>
        public string Value
        {
            get
            {
                JValue value = m_token as JValue;
                if (value == null || value.Value == null)
                {
                    return "";
                }
                switch (value.Type)
                {
                    case JTokenType.String:
                        return (string)value.Value;
                    case JTokenType.Boolean:
                        return (bool)value.Value ? "true" : "false";
                    default:
                        return Convert.ToString(value.Value, CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>A number, or a string holding one, truncated to int; 0 otherwise.</summary>
        public int AsInt
        {
            get
            {
                if (m_token != null && m_token.Type == JTokenType.String)
                {
                    int result;
                    if (int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                    {
                        return result;
                    }
                }
                return (int)AsDouble();
            }
        }

        private double AsDouble()
        {
            JValue value = m_token as JValue;
            if (value == null || value.Value == null)
            {
                return 0;
            }
            if (value.Type == JTokenType.Integer || value.Type == JTokenType.Float)
            {
                return (double)value;
            }
            if (value.Type == JTokenType.String)
            {
                double result;
                if (double.TryParse((string)value.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                {
                    return result;
                }
            }
            return 0;
        }

        /// <summary>Compact JSON with invariant-culture numbers; "" for a missing node.</summary>
        public override string ToString()
        {
            return m_token == null ? "" : m_token.ToString(Formatting.None);
        }

        /// <summary>Null for a null reference, so that comparing a node with null still works.</summary>
        public static implicit operator string(JSONNode node)
        {
            return ReferenceEquals(node, null) ? null : node.Value;
        }

        public static explicit operator float(JSONNode node)
        {
            return ReferenceEquals(node, null) ? 0f : (float)node.AsDouble();
        }

        public static implicit operator JSONNode(string value)
        {
            return new JSONNode(value == null ? JValue.CreateNull() : new JValue(value));
        }

        public static implicit operator JSONNode(float value)
        {
            return new JSONNode(new JValue(value));
        }

        public static implicit operator JSONNode(int value)
        {
            return new JSONNode(new JValue(value));
        }
    }

    /// <summary>A view of an array node.</summary>
    public class JSONArray
    {
        private readonly JArray m_array;

        internal JSONArray(JSONNode node)
        {
            m_array = (JArray)node.Token;
        }

        public int Count
        {
            get { return m_array.Count; }
        }

        /// <summary>A missing node when the index is out of range.</summary>
        public JSONNode this[int index]
        {
            get { return index >= 0 && index < m_array.Count ? new JSONNode(m_array[index]) : new JSONNode(null); }
        }
    }

    /// <summary>
    /// A new, empty object. It does not derive from JSONNode but converts to it implicitly (to the
    /// same object, not a copy), so that new DIYAvatarData(jsonObject) picks the JSONNode
    /// constructor rather than being ambiguous with the string one.
    /// </summary>
    public class JSONObject
    {
        private readonly JSONNode m_node = new JSONNode(new JObject());

        public JSONNode this[string key]
        {
            get { return m_node[key]; }
            set { m_node[key] = value; }
        }

        public override string ToString()
        {
            return m_node.ToString();
        }

        public static implicit operator JSONNode(JSONObject obj)
        {
            return ReferenceEquals(obj, null) ? null : obj.m_node;
        }
    }
}
