// Stand-in for NetServ.Net.Json, the JSON library the SDK uses, which NuGet does not serve.
// A small working replacement with only what PlugNPlay uses: it writes real, escaped JSON and
// parses through System.Text.Json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace NetServ.Net.Json
{
    public interface IJsonType
    {
        void Write(IJsonWriter writer);
    }

    public class JsonString : IJsonType
    {
        private readonly string value;

        public JsonString(string value)
        {
            this.value = value;
        }

        public void Write(IJsonWriter writer)
        {
            writer.WriteValue(this.value);
        }

        public override string ToString()
        {
            return this.value;
        }
    }

    public class JsonObject : Dictionary<string, IJsonType>, IJsonType
    {
        public void Add(string key, string value)
        {
            this.Add(key, new JsonString(value));
        }

        public void Write(IJsonWriter writer)
        {
            writer.WriteBeginObject();
            foreach (KeyValuePair<string, IJsonType> pair in this)
            {
                writer.WriteName(pair.Key);
                pair.Value.Write(writer);
            }
            writer.WriteEndObject();
        }
    }

    public class JsonArray : List<IJsonType>, IJsonType
    {
        public void Write(IJsonWriter writer)
        {
            writer.WriteBeginArray();
            foreach (IJsonType item in this)
            {
                item.Write(writer);
            }
            writer.WriteEndArray();
        }
    }

    public interface IJsonWriter
    {
        void WriteBeginObject();
        void WriteEndObject();
        void WriteBeginArray();
        void WriteEndArray();
        void WriteName(string name);
        void WriteValue(string value);
    }

    /// <summary>Writes JSON on one line; ToString() is the text written.</summary>
    public class JsonWriter : IJsonWriter
    {
        private static readonly JsonSerializerOptions Escaping = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private readonly StringBuilder text = new StringBuilder();
        private readonly Stack<int> counts = new Stack<int>();
        private readonly bool indented;
        private bool afterName;

        public JsonWriter() : this(false)
        {
        }

        protected JsonWriter(bool indented)
        {
            this.indented = indented;
        }

        public void WriteBeginObject() { this.Open('{'); }
        public void WriteEndObject() { this.Close('}'); }
        public void WriteBeginArray() { this.Open('['); }
        public void WriteEndArray() { this.Close(']'); }

        public void WriteName(string name)
        {
            this.Next();
            this.text.Append(JsonSerializer.Serialize(name, Escaping)).Append(':');
            this.afterName = true;
        }

        public void WriteValue(string value)
        {
            this.Next();
            this.text.Append(JsonSerializer.Serialize(value, Escaping));
        }

        public override string ToString()
        {
            return this.text.ToString();
        }

        private void Open(char bracket)
        {
            this.Next();
            this.text.Append(bracket);
            this.counts.Push(0);
        }

        private void Close(char bracket)
        {
            if (this.counts.Pop() > 0)
            {
                this.NewLine();
            }
            this.text.Append(bracket);
        }

        // Before a value: a comma after the previous item of the same object or array, then a new line.
        private void Next()
        {
            if (this.afterName)
            {
                this.afterName = false;
                return;
            }
            if (this.counts.Count == 0)
            {
                return;
            }
            if (this.counts.Peek() > 0)
            {
                this.text.Append(',');
            }
            this.counts.Push(this.counts.Pop() + 1);
            this.NewLine();
        }

        private void NewLine()
        {
            if (this.indented)
            {
                this.text.Append("\r\n").Append('\t', this.counts.Count);
            }
        }
    }

    /// <summary>Writes JSON with "\r\n" line breaks and "\t" indents.</summary>
    public class IndentedJsonWriter : JsonWriter
    {
        public IndentedJsonWriter() : base(true)
        {
        }
    }

    public sealed class JsonParser : IDisposable
    {
        private readonly TextReader reader;
        private readonly bool ownsReader;

        public JsonParser(TextReader reader, bool ownsReader)
        {
            this.reader = reader;
            this.ownsReader = ownsReader;
        }

        public JsonObject ParseObject()
        {
            using (JsonDocument document = JsonDocument.Parse(this.reader.ReadToEnd()))
            {
                return (JsonObject)Convert(document.RootElement);
            }
        }

        public void Dispose()
        {
            if (this.ownsReader)
            {
                this.reader.Dispose();
            }
        }

        private static IJsonType Convert(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    JsonObject obj = new JsonObject();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        obj[property.Name] = Convert(property.Value);
                    }
                    return obj;
                case JsonValueKind.Array:
                    JsonArray array = new JsonArray();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        array.Add(Convert(item));
                    }
                    return array;
                default:
                    return new JsonString(element.ToString());
            }
        }
    }
}
