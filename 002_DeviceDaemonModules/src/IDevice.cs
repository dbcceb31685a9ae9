using System;
using System.Collections.Generic;

namespace DeviceDaemon.Modules
{
    /// <summary>
    /// ExecuteCommand is not part of this contract; the device classes each declare it separately.
    /// </summary>
    public interface IDevice : IDisposable
    {
        string Type { get; }
        Dictionary<string, CommandDefinition> SupportedCommands { get; }
    }
}
