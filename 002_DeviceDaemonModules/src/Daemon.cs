using System;
using System.Collections.Generic;
using System.Text.Json;
using DaemonDevice.Modules;

namespace DeviceDaemon.Modules
{
    public partial class Daemon
    {
        private delegate Dictionary<string, object> CommandHandler(List<object> parameters);

        public void Run()
        {
            Console.WriteLine("Starting Device Daemon...");

            while (true)
            {
                try
                {
                    // Read message from stdin
                    string messageJson = Console.ReadLine();
                    // ReadLine returns null at end of input, which stops the loop; an empty line
                    // still goes to the deserializer.
                    if (messageJson == null)
                        break;
                    // Malformed JSON throws here and is answered through the catch below.
                    var message = JsonSerializer.Deserialize<Message>(messageJson);

                    // Process the command
                    var responseData = ProcessCommand(message);

                    // Build and send response
                    var response = new Response
                    {
                        Id = message.Id,
                        Type = $"{message.Type}_RESPONSE",
                        Status = "success",
                        Data = responseData
                    };

                    // Each reply is one line so the reader can pair it with the request by id.
                    Console.WriteLine(JsonSerializer.Serialize(response));
                }
                catch (Exception ex)
                {
                    // Id and Type stay null, so an error reply cannot be matched to its request by
                    // id.
                    var response = new Response
                    {
                        Error = ex.Message,
                        Status = "error"
                    };
                    Console.WriteLine(JsonSerializer.Serialize(response));
                }
            }
        }
    }
}
