/*
 * Lets a definition list its parameter types inline; they are copied into a list for the main
 * constructor.
 */
using System;
using System.Collections.Generic;

namespace DeviceDaemon.Modules
{
    public partial class CommandDefinition
    {
        public CommandDefinition(Func<List<object>, Dictionary<string, object>> handler, params Type[] parameterTypes)
            : this(handler, new List<Type>(parameterTypes))
        {
        }
    }
}
