/*
 * Writes timestamped lines to one file: the constructor truncates it with a start line, and each
 * Log call appends, silently dropping lines that fail to write.
 */
using System;
using System.IO;

namespace DeviceDaemon.Modules
{
    public class Logger
    {
        private readonly string _logPath;
        public Logger(string logPath){
            _logPath = logPath;
            File.WriteAllText(_logPath, $"Log started at {DateTime.Now}\n");
        }

        public void Log(string message){
            try{
                File.AppendAllText(_logPath, $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] " + message + "\n");
            }catch{}
        }
    }
}
