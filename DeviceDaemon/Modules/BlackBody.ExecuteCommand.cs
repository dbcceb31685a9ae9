/*
 * Dispatches a named command: it rejects names not in SupportedCommands with
 * NotSupportedException, validates the parameter list, then returns the handler's result.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace DeviceDaemon.Modules
{
    public partial class BlackBody : IDevice
    {
        public Dictionary<string, object> ExecuteCommand(string command, List<object> parameters)
        {
            if (!SupportedCommands.TryGetValue(command, out var def))
                throw new NotSupportedException($"Command {command} not supported");

            def.ValidateParameters(parameters);
            return def.Handler(parameters);
        }
    }
}
