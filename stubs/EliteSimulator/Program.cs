// Stand-in for the CPS Elite polygraph instrument (main board and display), which is a USB device.
// It listens on the named pipe "elite-simulator" (013's NamedPipeConnector), answers the commands the
// program sends and, while recording, streams data frames of simple waveforms.
// Usage: EliteSimulator [--pipe NAME] [--refuse ID]...   (--refuse 0x82 answers that command id with a failure ACK)
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Prinonia.Core.Encoders;
using VASTRemote.Commands;
using VASTRemote.Communication;

namespace EliteSimulator
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var pipeName = "elite-simulator";
            var refused = new HashSet<int>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--pipe") pipeName = args[i + 1];
                else if (args[i] == "--refuse") refused.Add(Convert.ToInt32(args[i + 1], 16));
            }
            var instrument = new Instrument(refused);
            while (true)
            {
                var server = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                Console.WriteLine("Elite stand-in listening on pipe " + pipeName);
                server.WaitForConnection();
                Console.WriteLine("client connected");
                Task.Run(() => Serve(server, instrument));
            }
        }

        /// <summary>Reads one client's bytes, cuts them into frames and writes the replies back.</summary>
        private static void Serve(NamedPipeServerStream pipe, Instrument instrument)
        {
            var link = new Link(pipe);
            var main = new StringBuilder();
            var display = new StringBuilder();
            var buffer = new byte[4096];
            try
            {
                int n;
                while ((n = pipe.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < n; i++)
                    {
                        // Display frames come with every character shifted up by 32.
                        bool isDisplay = buffer[i] >= 80;
                        char c = (char)(isDisplay ? buffer[i] - 32 : buffer[i]);
                        var frame = isDisplay ? display : main;
                        if (c == '(' || c == '[') frame.Clear();
                        else if (c == ')' || c == ']') instrument.Handle(HexEncoder.GetBytes(frame.ToString()), isDisplay ? CommandTarget.Display : CommandTarget.Remote, link);
                        else frame.Append(c);
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
            }
            link.Closed = true;
            instrument.StopStreaming(link);
            Console.WriteLine("client disconnected");
            pipe.Dispose();
        }
    }

    /// <summary>One connected client: frames are written whole, one at a time.</summary>
    public sealed class Link
    {
        private readonly Stream _stream;
        public volatile bool Closed;
        public Link(Stream stream) { _stream = stream; }

        public void Send(int id, int guid, CommandTarget target, bool failed, byte[] parameters)
        {
            var text = Frame.Build(id, guid, target, failed, parameters);
            if (target == CommandTarget.Display)
            {
                var shifted = new StringBuilder(text);
                for (int i = 0; i < shifted.Length; i++) shifted[i] = (char)(shifted[i] + 32);
                text = shifted.ToString();
            }
            var bytes = Encoding.ASCII.GetBytes(text);
            lock (this)
            {
                if (Closed) return;
                try { _stream.Write(bytes, 0, bytes.Length); _stream.Flush(); }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException) { Closed = true; }
            }
        }
    }

    /// <summary>
    /// A frame from the instrument, serialized by 013's Command: id, guid, ACK byte, parameters and
    /// checksum between "(" ")" (main board) or "[" "]" (display).
    /// </summary>
    internal sealed class Frame : Command
    {
        private static readonly object CounterLock = new object();
        private readonly int _id;
        private readonly byte[] _body;

        private Frame(int id, CommandTarget target, byte[] body) : base(target)
        {
            _id = id;
            _body = body;
        }

        public override int GetIdentifier() => _id;

        protected override string SerializeParameters() => HexEncoder.GetString(_body);

        public static string Build(int id, int guid, CommandTarget target, bool failed, byte[] parameters)
        {
            var body = new byte[parameters.Length + 1];
            body[0] = (byte)(failed ? 1 : 0);
            Array.Copy(parameters, 0, body, 1, parameters.Length);
            lock (CounterLock)
            {
                // Command numbers each new command from Counter, so the frame takes the request's guid.
                Command.Counter = guid - 1;
                return new Frame(id, target, body).Serialize();
            }
        }
    }
}
