/*
 * Declares the BlackBody device type with an empty command table and a Dispose that does nothing.
 */
using Inframet.BlackbodyDriver;
using System;
using System.Collections.Generic;

namespace DeviceDaemon.Modules
{
    public partial class BlackBody : IDevice
    {
        private readonly Blackbody device;

        public string Type => "BlackBody";

        public Dictionary<string, CommandDefinition> SupportedCommands => new Dictionary<string, CommandDefinition>();

        public void Dispose()
        {
        }
    }
}
