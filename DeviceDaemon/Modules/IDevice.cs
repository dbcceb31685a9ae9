/*
 * What the daemon needs from a device: a type name, named commands it can run, and Dispose for
 * close.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Text.Json;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace DeviceDaemon.Modules
{
 public interface IDevice : IDisposable
 {
   string Type {get;}
   Dictionary<string, CommandDefinition> SupportedCommands{get;}
 }
}
