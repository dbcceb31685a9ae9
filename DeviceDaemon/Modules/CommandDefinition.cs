/*
 * Pairs a command handler with the exact parameter types it expects. ValidateParameters checks the
 * count, then each position's runtime type for an exact match, so a boxed int passes typeof(int)
 * but a long or double does not. A null entry makes GetType throw.
 */
using System;
using System.Collections.Generic;

namespace DeviceDaemon.Modules
{
    public partial class CommandDefinition
    {
        public Func<List<object>, Dictionary<string, object>> Handler { get; }
        public List<Type> ParameterTypes { get; }

        public CommandDefinition(Func<List<object>, Dictionary<string, object>> handler, List<Type> parameterTypes)
        {
            this.Handler = handler;
            this.ParameterTypes = parameterTypes;
        }
        public void ValidateParameters(List<object> parameters)
        {
            if (parameters.Count != this.ParameterTypes.Count)
            {
                throw new ArgumentException($"Expected {this.ParameterTypes.Count} parameters, got {parameters.Count}");
            }

            for (int i = 0; i < parameters.Count; i++)
            {
                if (parameters[i].GetType() != this.ParameterTypes[i])
                {
                    throw new ArgumentException(
                        $"Parameter {i} expected {this.ParameterTypes[i].Name}, " +
                        $"got {parameters[i].GetType().Name}");
                }
            }
        }
    }

}
