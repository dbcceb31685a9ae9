/*
 * Entry point: takes a log file path as its only required argument and runs a Daemon over the
 * process's standard input and output streams.
 */
using DeviceDaemon.Modules;
using System;
using System.IO;

namespace DeviceDaemon
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                throw new Exception("Not enough input args. Usage: DeviceDaemon.exe <log-file-path>");
            }
            string logFilePath = args[0];
            Stream input = Console.OpenStandardInput();
            Stream output = Console.OpenStandardOutput();
            Daemon daemon = new Daemon(input, output, logFilePath);
            daemon.Run();
        }
    }
}
