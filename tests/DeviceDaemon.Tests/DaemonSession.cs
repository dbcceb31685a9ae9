using DeviceDaemon.Modules;
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace DeviceDaemon.Tests
{
    /// <summary>
    /// Runs Daemon.Run on pipes, as Program joins it to standard input and output, and exchanges
    /// framed requests and replies with it. Every reply must carry its request's id.
    /// </summary>
    sealed class DaemonSession : IDisposable
    {
        private readonly AnonymousPipeServerStream _toDaemon = new AnonymousPipeServerStream(PipeDirection.Out);
        private readonly AnonymousPipeServerStream _fromDaemon = new AnonymousPipeServerStream(PipeDirection.In);
        private readonly Task _run;
        private int _nextId;

        public DaemonSession()
        {
            var input = new AnonymousPipeClientStream(PipeDirection.In, _toDaemon.ClientSafePipeHandle);
            var output = new AnonymousPipeClientStream(PipeDirection.Out, _fromDaemon.ClientSafePipeHandle);
            string logPath = Path.Combine(Path.GetTempPath(), $"daemon-{Guid.NewGuid()}.log");
            // Like the process's standard output, the reply pipe closes when the daemon stops.
            _run = Task.Run(() => { new Daemon(input, output, logPath).Run(); output.Dispose(); });
        }

        /// <summary>When set, frames go to the daemon this many bytes at a time, with a pause between.</summary>
        public int PieceSize { get; set; }

        public static object P(string type, object value) => new { type, value };

        public JsonElement Call(string name, params object[] parameters)
        {
            string id = (++_nextId).ToString();
            byte[] body = JsonSerializer.SerializeToUtf8Bytes(new { id, type = "request", data = new { name, @params = parameters } });
            byte[] frame = new byte[4 + body.Length];
            new byte[] { (byte)(body.Length >> 24), (byte)(body.Length >> 16), (byte)(body.Length >> 8), (byte)body.Length }.CopyTo(frame, 0);
            body.CopyTo(frame, 4);
            int piece = PieceSize > 0 ? PieceSize : frame.Length;
            for (int at = 0; at < frame.Length; at += piece)
            {
                _toDaemon.Write(frame, at, Math.Min(piece, frame.Length - at));
                _toDaemon.Flush();
                Thread.Sleep(PieceSize > 0 ? 10 : 0);
            }

            byte[] len = new byte[4];
            _fromDaemon.ReadExactly(len);
            byte[] reply = new byte[len[0] << 24 | len[1] << 16 | len[2] << 8 | len[3]];
            _fromDaemon.ReadExactly(reply);
            JsonElement root = JsonDocument.Parse(Encoding.UTF8.GetString(reply)).RootElement;
            Assert.Equal(id, root.GetProperty("id").GetString());
            return root;
        }

        public JsonElement Execute(string referenceId, string command, params object[] parameters)
        {
            return Call("execute", P("string", referenceId), P("string", command), P("list", parameters));
        }

        /// <summary>Executes a command that must succeed and returns its data.</summary>
        public JsonElement Ok(string referenceId, string command, params object[] parameters)
        {
            JsonElement reply = Execute(referenceId, command, parameters);
            Assert.True(reply.GetProperty("status").GetString() == "success", reply.GetProperty("error").GetString());
            return reply.GetProperty("data");
        }

        public string Open(string deviceType, object creation)
        {
            JsonElement reply = Call("open", P("string", deviceType), P("dict", creation));
            Assert.True(reply.GetProperty("status").GetString() == "success", reply.GetProperty("error").GetString());
            Assert.Equal("created", reply.GetProperty("data").GetProperty("status").GetString());
            return reply.GetProperty("data").GetProperty("reference_id").GetString();
        }

        /// <summary>Asserts an error reply and returns its message.</summary>
        public static string Error(JsonElement reply)
        {
            Assert.Equal("error", reply.GetProperty("status").GetString());
            return reply.GetProperty("error").GetString();
        }

        public void Dispose()
        {
            // End of input ends the daemon's loop.
            _toDaemon.Dispose();
            _run.Wait(TimeSpan.FromSeconds(10));
            _fromDaemon.Dispose();
        }
    }
}
