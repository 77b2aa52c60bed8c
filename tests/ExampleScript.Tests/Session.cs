using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using RDR2;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ExampleScript.Tests
{
    /// <summary>
    /// One game as the stand-in host runs it: a new world, the script DLL loaded and constructed
    /// by the host, and this test in the service's place on 127.0.0.1:58430.
    /// </summary>
    public sealed class Session : IDisposable
    {
        public const int Success = 0, Failure = 1, Retry = 3, Timed = 5, Paused = 6, Resumed = 7, Completed = 8;
        public const int Available = 0x80, Unavailable = 0x81;

        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 58430);
        private readonly StringWriter output = new StringWriter();
        private readonly TextWriter console = Console.Out;
        private readonly List<byte> pending = new List<byte>();
        private readonly Queue<JsonElement> answers = new Queue<JsonElement>();
        private readonly Queue<JsonElement> statuses = new Queue<JsonElement>();
        private int nextId = 0;

        public Session()
        {
            Console.SetOut(output);
            // SO_REUSEADDR alone, so that a port left in TIME_WAIT by the last test can be bound
            // again while a second listener on it still can't.
            listener.Server.SetRawSocketOption(1, 2, BitConverter.GetBytes(1));
            listener.Start();
            ScriptHost.Reset();
            ScriptHost.Load(typeof(Main).Assembly.Location);
            Service = Accept();
        }

        public Socket Service { get; private set; }
        public Ped Player => Game.Player.Character;

        /// <summary>
        /// What the host has printed since the last call.
        /// </summary>
        public string Shown()
        {
            string text = output.ToString();
            output.GetStringBuilder().Clear();
            return text;
        }

        public Socket Accept()
        {
            var accepted = listener.AcceptSocketAsync();
            Assert.True(accepted.Wait(10000), "the script did not connect");
            Service = accepted.Result;
            Service.NoDelay = true;
            return Service;
        }

        public int Send(string code, int quantity = 0, int duration = 0)
        {
            int id = ++nextId;
            byte[] json = JsonSerializer.SerializeToUtf8Bytes(new { id, code, viewer = "test", type = 1, quantity, duration });
            Service.Send(json.Append((byte)0).ToArray());
            return id;
        }

        /// <summary>
        /// Sends the request and returns the status of its answer.
        /// </summary>
        public int Request(string code, int quantity = 0, int duration = 0)
        {
            int id = Send(code, quantity, duration);
            JsonElement answer = Next();
            Assert.Equal(id, answer.GetProperty("id").GetInt32());
            return answer.GetProperty("status").GetInt32();
        }

        /// <summary>
        /// Ticks the host until the script's next answer to a request, or report on a timed
        /// effect, has arrived whole.
        /// </summary>
        public JsonElement Next()
        {
            return Take(answers);
        }

        /// <summary>
        /// Ticks the host until the script's next availability message has arrived whole.
        /// </summary>
        public JsonElement NextStatus()
        {
            return Take(statuses);
        }

        private JsonElement Take(Queue<JsonElement> queue)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (queue.Count == 0)
            {
                Assert.True(clock.ElapsedMilliseconds < 10000, "no message from the script");
                if (Service.Available > 0)
                    Receive();
                else
                    Tick();
            }
            return queue.Dequeue();
        }

        private void Receive()
        {
            byte[] buffer = new byte[4096];
            pending.AddRange(buffer.Take(Service.Receive(buffer)));

            int end;
            while ((end = pending.IndexOf(0)) >= 0)
            {
                JsonElement message = JsonDocument.Parse(pending.Take(end).ToArray()).RootElement.Clone();
                pending.RemoveRange(0, end + 1);
                (message.GetProperty("type").GetInt32() == 1 ? statuses : answers).Enqueue(message);
            }
        }

        public void Tick(int count = 1)
        {
            for (int i = 0; i < count; i++)
            {
                ScriptHost.Tick();
                System.Threading.Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Ticks the host until it has printed the line; returns all it printed meanwhile.
        /// </summary>
        public string TickUntil(string line)
        {
            Stopwatch clock = Stopwatch.StartNew();
            string shown = Shown();
            while (!shown.Contains(line))
            {
                Assert.True(clock.ElapsedMilliseconds < 10000, "not shown: " + line);
                Tick();
                shown += Shown();
            }
            return shown;
        }

        public void Act(string action)
        {
            Assert.True(ScriptHost.Act(action));
        }

        public static int Count(string text, string line)
        {
            return Regex.Matches(text, Regex.Escape(line)).Count;
        }

        public void Dispose()
        {
            ScriptHost.Abort();
            Service.Close();
            listener.Stop();
            Console.SetOut(console);
        }
    }
}
