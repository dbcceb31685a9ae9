using System;
using System.Collections.Generic;
using System.Text.Json;

namespace DeviceDaemon.Modules
{
    internal class ClimateChamber : IDevice
    {
        public string Type => "ClimateChamber";

        /// <summary>
        /// No commands registered, so ExecuteCommand always throws NotSupportedException.
        /// </summary>
        public Dictionary<string, CommandDefinition> SupportedCommands { get; } = new()
        {
        };

        public void Dispose()
        {
        }

        /// <summary>
        /// Same pattern as the other devices: unknown name, then count check, then handler.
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
