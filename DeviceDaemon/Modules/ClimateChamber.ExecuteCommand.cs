using System;
using System.Collections.Generic;
using System.Text.Json;

namespace DeviceDaemon.Modules
{
    internal partial class ClimateChamber : IDevice
    {
        /// <summary>
        /// Same pattern as the other devices: unknown name, then parameter check, then handler.
        /// No commands are registered, so this always throws NotSupportedException.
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
