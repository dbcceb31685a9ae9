/*
 * Declares the ClimateChamber device type, which exposes no commands and has nothing to dispose.
 */
using System;
using System.Collections.Generic;

namespace DeviceDaemon.Modules
{
    partial class ClimateChamber : IDevice
    {
        public string Type => "ClimateChamber";

        public Dictionary<string, CommandDefinition> SupportedCommands => new Dictionary<string, CommandDefinition>();

        public void Dispose()
        {
        }
    }
}
