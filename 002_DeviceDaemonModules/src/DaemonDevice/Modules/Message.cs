using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using DeviceDaemon.Modules;

namespace DaemonDevice.Modules
{
    /// <summary>
    /// One line of standard input deserializes into this shape; "type" is echoed back with a
    /// _RESPONSE suffix.
    /// </summary>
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

        /// <summary>
        /// Positional: handlers read parameters by index, so order must match the command's
        /// declared parameter types.
        /// </summary>
        [JsonPropertyName("params")]
        public List<DataParameter> Params { get; set; }
    }

    // Class to handle different parameter types
    public class DataParameter
    {
        [JsonPropertyName("type")]
        public string Type { get; set; }

        /// <summary>
        /// Kept as a raw JsonElement so conversion waits until the declared type string is known.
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

        /// <summary>
        /// Values are serialized as object, so their runtime type decides the JSON written.
        /// </summary>
        [JsonPropertyName("data")]
        public Dictionary<string, object> Data { get; set; }

        [JsonPropertyName("error")]
        public string Error { get; set; }

        [JsonPropertyName("status")]
        public string Status { get; set; }
    }

    // Parameter parser helper
    public static class ParameterParser
    {
        public static object ParseParameter(DataParameter param)
        {
            // Matching ignores case, so "Float" and "FLOAT" both work; any other type string
            // throws ArgumentException and becomes an error reply.
            return param.Type.ToLower() switch
            {
                "float" => param.Value.GetDouble(),
                "int" => param.Value.GetInt32(),
                "string" => param.Value.GetString(),
                "bool" => param.Value.GetBoolean(),
                "list<float>" => param.Value.EnumerateArray().Select(x => x.GetDouble()).ToList(),
                "list<int>" => param.Value.EnumerateArray().Select(x => x.GetInt32()).ToList(),
                "list<string>" => param.Value.EnumerateArray().Select(x => x.GetString()).ToList(),
                _ => throw new ArgumentException($"Unsupported parameter type: {param.Type}")
            };
        }
    }
}
