using System;
using System.Text.Json;
using DaemonDevice.Modules;

namespace DeviceDaemon.Modules
{
    public class Logger
    {
        public void Log(string message)
        {
            // Written to standard error so log lines never mix with JSON replies on standard
            // output.
            Console.Error.WriteLine($"[{DateTime.Now}] {message}");
        }
    }
}
