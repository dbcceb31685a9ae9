using System;
using System.Collections.Generic;
using System.Text.Json;

namespace DeviceDaemon.Modules
{
    public class BlackBody : IDevice
    {
        public string Type => "BlackBody";

        /// <summary>
        /// Empty table: every command is rejected with NotSupportedException.
        /// </summary>
        public Dictionary<string, CommandDefinition> SupportedCommands { get; } = new()
        {
        };

        public void Dispose()
        {
        }

        /// <summary>
        /// Lookup is case-sensitive, so lower-case names are not found.
        /// </summary>
        public Dictionary<string, object> ExecuteCommand(string command, List<object> parameters)
        {
            if (!SupportedCommands.TryGetValue(command, out var def))
                throw new NotSupportedException($"Command {command} not supported");

            def.ValidateParameters(parameters);
            return def.Handler(parameters);
        }
    }
}
