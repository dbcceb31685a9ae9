using System;
using System.Collections.Generic;

namespace DeviceDaemon.Modules
{
    public class MotorRail : IDevice
    {
        public string Type => "MotorRail";

        /// <summary>
        /// Each key is the command name sent in data.name; the definition carries its handler and
        /// expected parameter types.
        /// </summary>
        public Dictionary<string, CommandDefinition> SupportedCommands { get; } = new()
        {
            {
                "MOVE_ABSOLUTE", new CommandDefinition(
                    parameters => {
                        // Unboxing needs a boxed float; a double from the "float" parameter type
                        // throws InvalidCastException here.
                        var position = (float)parameters[0];
                        return new Dictionary<string, object> { { "position", position } };
                    },
                    typeof(float))
            },
            {
                "READ_POSITION", new CommandDefinition(
                    _ => {
                        // Always reports zero; no value is read here.
                        float position = 0;
                        return new Dictionary<string, object> { { "position", position } };
                    })
            },
            {
                "SET_HOME", new CommandDefinition(
                    _ => {
                        return new Dictionary<string, object>();
                    })
            }
        };

        /// <summary>
        /// Rejects unknown names first, then checks only the parameter count before running the
        /// handler.
        /// </summary>
        public Dictionary<string, object> ExecuteCommand(string command, List<object> parameters)
        {
            if (!SupportedCommands.TryGetValue(command, out var def))
                throw new NotSupportedException($"Command {command} not supported");

            def.ValidateParameters(parameters);
            return def.Handler(parameters);
        }

        public void Dispose()
        {
        }
    }
}
