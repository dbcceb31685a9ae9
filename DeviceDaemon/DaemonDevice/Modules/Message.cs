/*
 * Defines the JSON shapes exchanged with the daemon and turns typed parameters into plain .NET
 * values. A Message carries an id, a type and a CommandData naming a command with a list of
 * DataParameter entries, each a type tag plus an unparsed JsonElement value. ParameterParser reads
 * the tag and converts the value, recursing through ParseDictionary and ParseList for nested data.
 * A Response carries the id and type back with a result dictionary, an error text and a status.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DaemonDevice.Modules
{
    public class Message
    {

        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("type")]
        public string Type { get; set; }

        [JsonPropertyName("data")]
        public CommandData Data { get; set; }

    }


    public class CommandData
    {
        [JsonPropertyName("name")]
        public string CommandName { get; set; }

        [JsonPropertyName("params")]
        public List<DataParameter> Params { get; set; }
    }

    public class DataParameter
    {

        [JsonPropertyName("type")]
        public string Type { get; set; }

        /// <summary>
        /// Kept as a raw JsonElement so the conversion can be chosen later from Type rather than
        /// during deserialization.
        /// </summary>
        [JsonPropertyName("value")]
        public JsonElement Value { get; set; }

    }

    public class Response
    {

        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("type")]
        public string Type { get; set; }

        [JsonPropertyName("data")]
        public Dictionary<string, object> Data { get; set; }

        [JsonPropertyName("error")]
        public string Error { get; set; }

        [JsonPropertyName("status")]
        public string Status { get; set; }


    }

    public static class ParameterParser
    {
        /// <summary>
        /// Converts by the lowercased tag, so "Int" and "int" both work, and the result is boxed:
        /// {"type":"int","value":5} gives int 5 and "float" gives a float, the exact types
        /// CommandDefinition.ValidateParameters compares against. Each Get call throws if the JSON
        /// value has another kind or does not fit, and an unknown tag throws JsonException.
        /// </summary>
        public static object ParseParameter(DataParameter param)
        {
            switch (param.Type.ToLower())
            {
                case "string":
                    return param.Value.GetString();
                case "int":
                    return param.Value.GetInt32();
                case "float":
                    return param.Value.GetSingle();
                case "bool":
                    return param.Value.GetBoolean();
                case "dict":
                    return ParseDictionary(param.Value);
                case "list":
                    return ParseList(param.Value);
                default:
                    throw new JsonException($"Unsupported parameter type: {param.Type}");
            }
        }
        /// <summary>
        /// Handles untagged objects: each member's own JSON kind picks the .NET type, so
        /// {"a":1,"b":"x"} becomes a=int 1 and b="x". Nested objects recurse here and arrays go to
        /// ParseList. A null member falls to the default arm and throws, and a repeated member name
        /// keeps the last value.
        /// </summary>
        private static Dictionary<string, object> ParseDictionary(JsonElement element)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();

            foreach (var kvp in element.EnumerateObject())
            {
                dictionary[kvp.Name] = kvp.Value.ValueKind switch
                {
                    JsonValueKind.String => kvp.Value.GetString(),
                    JsonValueKind.Number => GetNumber(kvp.Value),
                    JsonValueKind.True => true,
                    JsonValueKind.False => false,
                    JsonValueKind.Object => ParseDictionary(kvp.Value),
                    JsonValueKind.Array => ParseList(kvp.Value),
                    _ => throw new JsonException($"Unsupported JSON value kind: {kvp.Value.ValueKind}")
                };
            }

            return dictionary;
        }

        /// <summary>
        /// Unlike ParseDictionary, each array item must itself be a tagged {"type":...,"value":...}
        /// object, re-read from its JSON text as a DataParameter, so
        /// [{"type":"int","value":1},{"type":"string","value":"a"}] yields [1, "a"]. The tag is
        /// matched exactly as written, without lowercasing.
        /// </summary>
        private static List<object> ParseList(JsonElement element)
        {
            List<object> list = new List<object>();

            foreach (var item in element.EnumerateArray())
            {
                DataParameter dataParameter = JsonSerializer.Deserialize<DataParameter>(item.ToString());
                switch (dataParameter.Type)
                {
                    case "string":
                        list.Add(dataParameter.Value.GetString());
                        break;
                    case "int":
                        list.Add(dataParameter.Value.GetInt32());
                        break;
                    case "float":
                        list.Add(dataParameter.Value.GetSingle());
                        break;
                    case "bool":
                        list.Add(dataParameter.Value.GetBoolean());
                        break;
                    case "dict":
                        list.Add(ParseDictionary(dataParameter.Value));
                        break;
                    case "list":
                        list.Add(ParseList(dataParameter.Value));
                        break;
                    default:
                        throw new JsonException($"Unsupported parameter type: {dataParameter.Type}");
                }
            }
            return list;
        }
        /// <summary>
        /// Prefers int so whole numbers that fit Int32 stay integers: 7 gives int 7, while 7.5 or
        /// 3000000000 give double. Anything TryGetDouble rejects comes back as its raw JSON text.
        /// </summary>
        private static object GetNumber(JsonElement element)
        {
            if (element.TryGetInt32(out int intValue))
            {
                return intValue;
            }

            if (element.TryGetDouble(out double doubleValue))
            {
                return doubleValue;
            }
            return element.GetRawText();
        }

    }
}
