using System;
using System.Collections.Generic;

namespace DeviceDaemon.Modules
{
    public partial class MotorRail : IDevice
    {
        /// <summary>
        /// Rejects unknown names first, then checks the parameter count and types before running
        /// the handler.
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
