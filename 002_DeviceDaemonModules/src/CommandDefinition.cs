using System;
using System.Collections.Generic;

namespace DeviceDaemon.Modules
{
    public class CommandDefinition
    {
        public Func<List<object>, Dictionary<string, object>> Handler { get; }
        public List<Type> ParameterTypes { get; }

        /// <summary>
        /// Only counts are compared; null on either side counts as zero, so no parameters matches
        /// no declared types.
        /// </summary>
        public void ValidateParameters(List<object> parameters)
        {
            var expected = ParameterTypes?.Count ?? 0;
            var actual = parameters?.Count ?? 0;
            if (actual != expected)
                throw new ArgumentException($"Expected {expected} parameters, got {actual}");
        }
    }
}
