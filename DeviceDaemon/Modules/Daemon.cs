/*
 * Serves framed requests over two streams: each message is a 4-byte big-endian length followed by
 * UTF-8 JSON, dispatched by command name to an open, close or execute handler and answered with a
 * framed JSON response. Open builds a device by reflection and stores it under a new reference id,
 * close disposes and forgets it, and execute runs one of that device's own commands. The device
 * registry is the state the three handlers share, so close and execute work only on ids an earlier
 * open returned.
 */
using System.Text.Json;
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Renci.SshNet;
using DaemonDevice.Modules;

namespace DeviceDaemon.Modules
{
    public class Daemon
    {
        private readonly Stream _stdIn;
        private readonly Stream _stdOut;
        private readonly Logger _logger;
        private readonly Dictionary<string, CommandDefinition> _commandHandlers;
        /// <summary>
        /// Live devices keyed by their DeviceReference id; open adds entries and close removes
        /// them.
        /// </summary>
        private readonly Dictionary<string, DeviceReference> _activeDevices = new Dictionary<string, DeviceReference>();
        private delegate Dictionary<string, object> CommandHandler(List<object> parameters);
        /// <summary>
        /// Type names accepted by open, each mapped to the class it instantiates.
        /// </summary>
        private readonly Dictionary<string, Type> _supportedDeviceTypes = new Dictionary<string, Type>
        {
            ["BlackBody"] = typeof(BlackBody),
            ["ClimateChamber"] = typeof(ClimateChamber),
            ["MotorRail"] = typeof(MotorRail),
            ["BidentifierMwir"] = typeof(BidentifierMwir)
        };

        public Daemon(Stream stdIn, Stream stdOut, string logPath)
        {
            _stdIn = stdIn;
            _stdOut = stdOut;
            _logger = new Logger(logPath);

            // Each handler receives the parsed parameter list by position and returns the
            // dictionary that becomes the response Data.
            _commandHandlers = new Dictionary<string, CommandDefinition>
            {
                ["open"] = new CommandDefinition(OpenCommandHandler,
                    new List<Type> { typeof(string), typeof(Dictionary<string, object>) }),

                ["close"] = new CommandDefinition(CloseCommandHandler,
                    new List<Type> { typeof(string) }),

                ["execute"] = new CommandDefinition(ExecuteCommandHandler,
                    new List<Type> { typeof(string), typeof(string), typeof(List<object>) })
            };
        }

        public void Run()
        {
            _logger.Log("Daemon started");

            // Handler failures are answered inside ProcessMessage, so the loop ends only when
            // reading or sending throws, such as the input stream ending mid-frame.
            while (true)
            {
                try
                {
                    var message = ReadMessage();
                    ProcessMessage(message);
                }
                catch (Exception ex)
                {
                    _logger.Log($"Critical error: {ex}");
                    break;
                }
            }
        }

        private Message ReadMessage()
        {
            byte[] lenBuf = new byte[4];
            // The prefix may arrive in pieces, so reading waits for all four bytes.
            _stdIn.ReadExactly(lenBuf, 0, 4);
            foreach (var b in lenBuf)
            {
                 _logger.Log($"len byte: 0x{b:X}");
            }
            // BitConverter uses host byte order, so reversing reads the prefix as big-endian on a
            // little-endian host: bytes 00 00 01 02 become 02 01 00 00, which ToInt32 reads as
            // 258.
            Array.Reverse(lenBuf);

            int msgLen = BitConverter.ToInt32(lenBuf, 0);
            _logger.Log($"Got new msg len: {msgLen}");

            // A zero length gives an empty body, which the JSON deserializer rejects, ending the
            // loop in Run.
            byte[] buffer = new byte[msgLen];
            // The body may arrive in pieces too, so reading waits until the buffer is full.
            _stdIn.ReadExactly(buffer, 0, msgLen);
            _logger.Log($"Got new buffer with len: {buffer.Length}");
            _logger.Log(Encoding.UTF8.GetString(buffer));

            return JsonSerializer.Deserialize<Message>(Encoding.UTF8.GetString(buffer));
        }

        private void ProcessMessage(Message message)
        {
            // The request Id is copied first so that even a message failing before dispatch gets a
            // reply the sender can match.
            var response = new Response
            {
                Id = message.Id,
                Type = "response",
                Status = "error"
            };

            try
            {
                response.Status = "error";

                // Validate command
                if (!_commandHandlers.TryGetValue(message.Data.CommandName, out var cmdDef))
                {
                    // This lands in the catch below, so the client receives the text as Error.
                    throw new Exception($"Unknown command: {message.Data.CommandName} ");
                }

                //Convert and parse message parameters
                var args = message.Data.Params
                    .Select((p,i) => ParameterParser.ParseParameter(p))
                    .ToList();

                //Execute command with parameters
                var result = cmdDef.Handler(args);

                // Success is set only after lookup, parameter parsing and the handler all returned
                // without throwing.
                response.Status = "success";
                response.Data = result;
            }
            catch (Exception ex)
            {
                // The client gets only the message; the full exception with stack trace goes to
                // the log.
                response.Error = ex.Message;
                _logger.Log($"Command failed: {ex}");
            }
            finally
            {
                // Sending in finally answers every message once whatever happened above; a send
                // failure escapes to Run and stops the loop.
                SendResponse(response);
            }
        }

        private void SendResponse(Response response)
        {
            string json = JsonSerializer.Serialize(response);
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            // The prefix counts UTF-8 bytes, not characters, and is reversed to the same
            // big-endian order ReadMessage expects.
            byte[] lenBytes = BitConverter.GetBytes(bytes.Length);
            Array.Reverse(lenBytes, 0, lenBytes.Length);
        
            _stdOut.Write(lenBytes, 0, 4);
            _stdOut.Write(bytes, 0, bytes.Length);
            _stdOut.Flush();
        }

        private Dictionary<string, object> OpenCommandHandler(List<object> parameters)
        {
            if (parameters.Count != 2)
            {
                throw new ArgumentException("Open command requires 2 parameters");
            }
            var deviceType = parameters[0] as string;
            var creationParams = parameters[1] as Dictionary<string, object>;

            if (!_supportedDeviceTypes.TryGetValue(deviceType, out var type))
            {
                throw new ArgumentException($"Unsupported device type: {deviceType}");
            }

            // Injected under key lg, overwriting any client value, so a constructor parameter
            // named lg receives the daemon's logger.
            creationParams["lg"] = _logger;

            // Arguments are taken by parameter name from creationParams in the first constructor's
            // order; a missing key throws and the open fails. For MotorRail(Logger lg) the array
            // is just the logger, so an empty dictionary suffices.
            var paramsList = type.GetConstructors().First().GetParameters().Select(p => creationParams[p.Name]).ToArray();
            var device = Activator.CreateInstance(type, paramsList) as IDevice;
            var devRef = new DeviceReference(device);

            _activeDevices.Add(devRef.Id, devRef);
            _logger.Log("Added new device reference: " + device.Type + ", id: " + devRef.Id);

            var responseMsg = new Dictionary<string, object>
            {
                ["reference_id"] = devRef.Id,
                ["status"] = "created"
            };
            return responseMsg;
        }

        private Dictionary<string, object> CloseCommandHandler(List<object> parameters)
        {
            var refId = parameters[0] as string;
            // Removing before Dispose means the id is gone even if Dispose throws, and a repeated
            // close fails as an invalid reference.
            if (!_activeDevices.Remove(refId, out var devRef))
            {
                throw new KeyNotFoundException("Invalid device reference");
            }

            devRef.Device.Dispose();
            var responseMsg = new Dictionary<string, object>
            {
                ["reference_id"] = refId,
                ["status"] = "closed"
            };
            return responseMsg;
        }

        private Dictionary<string, object> ExecuteCommandHandler(List<object> parameters)
        {
            // Positions are reference id, device command name, then that command's argument list.
            var refId = parameters[0] as string;
            var commandName = parameters[1] as string;
            var commandParams = parameters[2] as List<object>;

            if (!_activeDevices.TryGetValue(refId, out var devRef))
            {
                throw new KeyNotFoundException("Invalid device reference");
            }

            var device = devRef.Device;

            if (!device.SupportedCommands.TryGetValue(commandName, out var command))
            {
                throw new ArgumentException($"Unsupported command: {commandName}");
            }

            // The command's own ValidateParameters runs before its handler, which then gets the
            // same list.
            command.ValidateParameters(commandParams);

            return command.Handler.Invoke(commandParams);
        }
    }
}
