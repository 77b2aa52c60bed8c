// Stand-in for the Crowd Control service: listens on 127.0.0.1:58430 for the script, sends each
// typed line 'code [quantity] [duration_ms]' as an effect request with the next id, and prints
// every message the script sends back. It is not the service: no viewers, no shop, no queue.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace CrowdControl
{
    public static class Program
    {
        private static readonly Dictionary<int, string> statusNames = new Dictionary<int, string>
        {
            [0] = "SUCCESS",
            [1] = "FAILURE",
            [3] = "RETRY",
            [5] = "TIMED",
            [6] = "PAUSED",
            [7] = "RESUMED",
            [8] = "COMPLETED",
            [0x80] = "AVAILABLE",
            [0x81] = "UNAVAILABLE"
        };

        private static Socket script = null;

        public static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 58430);
            listener.Start();
            Console.WriteLine("Listening on 127.0.0.1:58430. Type: code [quantity] [duration_ms]");

            new Thread(() =>
            {
                while (true)
                {
                    Socket socket = listener.AcceptSocket();
                    script = socket;
                    Console.WriteLine("Script connected");
                    new Thread(() => Read(socket)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();

            int id = 0;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;

                Socket socket = script;
                if (socket == null)
                {
                    Console.WriteLine("No script connected");
                    continue;
                }

                var request = new
                {
                    id = ++id,
                    code = words[0],
                    viewer = "viewer",
                    type = 1,
                    quantity = words.Length > 1 ? int.Parse(words[1]) : 0,
                    duration = words.Length > 2 ? int.Parse(words[2]) : 0
                };
                byte[] json = JsonSerializer.SerializeToUtf8Bytes(request);
                socket.Send(json);
                socket.Send(new byte[] { 0 });
                Console.WriteLine("Sent #" + id + " " + words[0]);
            }
        }

        private static void Read(Socket socket)
        {
            List<byte> pending = new List<byte>();
            byte[] buffer = new byte[4096];
            int count;
            try
            {
                while ((count = socket.Receive(buffer)) > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        if (buffer[i] != 0)
                        {
                            pending.Add(buffer[i]);
                            continue;
                        }
                        Console.WriteLine(Describe(Encoding.UTF8.GetString(pending.ToArray())));
                        pending.Clear();
                    }
                }
            }
            catch (SocketException)
            {
            }

            if (script == socket)
                script = null;
            socket.Close();
            Console.WriteLine("Script disconnected");
        }

        /// <summary>
        /// One line for a message: an availability names its code, an answer its time left.
        /// </summary>
        private static string Describe(string json)
        {
            JsonElement message = JsonDocument.Parse(json).RootElement;
            int status = message.GetProperty("status").GetInt32();
            string name = statusNames.TryGetValue(status, out string known) ? known : status.ToString();
            string text = message.GetProperty("message").GetString();

            if (message.TryGetProperty("code", out JsonElement code))
                return code.GetString() + " " + name;

            return "#" + message.GetProperty("id").GetInt32() + " " + name + " \"" + text + "\" timeRemaining " + message.GetProperty("timeRemaining").GetInt32();
        }
    }
}
