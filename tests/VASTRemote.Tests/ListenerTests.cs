/*
 * Integration tests that drive the listener, the communication and the watchdog against
 * PipeInstrument, an in-process named-pipe server standing in for the instrument. Each listener
 * test makes its own pipe name from the process id, connects through the Connect helper, and
 * disconnects the listener and disposes the instrument in a finally block. PipeInstrument decodes
 * each request frame it reads and writes a success reply built with ProtocolTests.Frame. The tests
 * then check what the instrument recorded, what the commands returned and how retries and timeouts
 * behave when the replies stop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using VASTRemote.Commands;
using VASTRemote.Communication;
using VASTRemote.Interfaces;
using VASTRemote.Providers;
using Xunit;

namespace VASTRemote.Tests
{
    /// <summary>
    /// The instrument's end of the named pipe: records every frame it reads and, while Answer is
    /// set, echoes each as a successful reply (status with 20 zero bytes, time with a fixed date).
    /// </summary>
    internal sealed class PipeInstrument : IDisposable
    {
        /// <summary>
        /// Single-instance server (max one connection), so a second PipeInstrument on the same name
        /// cannot be created while this one lives.
        /// </summary>
        private readonly NamedPipeServerStream _server;
        /// <summary>
        /// Bodies of every completed frame, without the brackets or any framing check; tests count
        /// and match them by their leading id and guid hex.
        /// </summary>
        public readonly ConcurrentQueue<string> Received = new ConcurrentQueue<string>();
        /// <summary>
        /// Volatile because tests flip it from their own thread while Serve runs on the thread
        /// pool.
        /// </summary>
        public volatile bool Answer = true;

        public PipeInstrument(string name)
        {
            _server = new NamedPipeServerStream(name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            // Serving starts immediately and is not awaited, so the pipe exists before any client
            // tries to connect.
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            // Handles exactly one client; once it disconnects the read loop ends and Serve
            // returns.
            await _server.WaitForConnectionAsync();
            var frame = new StringBuilder();
            var buffer = new byte[256];
            int n;
            while ((n = await _server.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                foreach (var c in Encoding.ASCII.GetString(buffer, 0, n))
                {
                    // An opening parenthesis restarts the frame, so bytes before it are dropped.
                    if (c == '(') frame.Clear();
                    else if (c == ')')
                    {
                        var body = frame.ToString();
                        Received.Enqueue(body);
                        if (Answer)
                        {
                            // The first two hex digits are the command id and the next six the
                            // guid, so Substring(0, 8) copies both into the reply.
                            var id = body.Substring(0, 2);
                            // Status requests (03) get 40 zero hex digits, time requests (0A) get
                            // the fixed time the tests assert, and every other id gets a reply
                            // with no parameters.
                            var pars = id == "03" ? new string('0', 40) : id == "0A" ? "4530150903131226" : "";
                            // The "00" after id and guid is the success status that the decoding
                            // tests also place there.
                            var reply = Encoding.ASCII.GetBytes(ProtocolTests.Frame(body.Substring(0, 8) + "00" + pars));
                            await _server.WriteAsync(reply, 0, reply.Length);
                            // collecting: stream three data frames (seq 0..2, 709 bytes each)
                            for (var seq = 0; id == "01" && body.Substring(8, 2) == "01" && seq < 3; seq++)
                            {
                                // 709 bytes is the data-frame size the protocol tests decode into
                                // 18 samples; only byte 2, the sequence number, is set.
                                var data = new byte[709];
                                data[2] = (byte)seq;
                                // Data frames use id 41 and reuse the collect request's guid, so
                                // the listener can route them to that command's data callback.
                                var dataFrame = Encoding.ASCII.GetBytes(ProtocolTests.Frame("41" + body.Substring(2, 6) + "00" + Prinonia.Core.Encoders.HexEncoder.GetString(data)));
                                await _server.WriteAsync(dataFrame, 0, dataFrame.Length);
                            }
                        }
                    }
                    else frame.Append(c);
                }
            }
        }

        /// <summary>
        /// Disposing the server ends the read loop, and with it the pipe the listener is connected
        /// to.
        /// </summary>
        public void Dispose() => _server.Dispose();
    }

    public class ListenerTests
    {
        [Fact]
        public void The_watchdog_detects_the_simulator_pipe()
        {
            // Uses the real NamedPipeProvider, so the test depends on a pipe named elite-simulator
            // being present while it runs.
            var watchdog = new RemoteCommunicationWatchdog(new NamedPipeProvider(), new TimerProvider());
            var detected = new TaskCompletionSource<string>();
            // TrySetResult keeps the first detected name if the event is raised again.
            watchdog.RemoteDetected += (s, e) => detected.TrySetResult(e.PortName);
            watchdog.Run();
            try
            {
                Assert.True(detected.Task.Wait(TimeSpan.FromSeconds(5)));
                Assert.Equal("elite-simulator", detected.Task.Result);
                Assert.True(SpinWait.SpinUntil(() => watchdog.IsReady, TimeSpan.FromSeconds(5))); // set once the scan has handed its ports on
                Assert.Equal(new[] { "elite-simulator" }, watchdog.GetSerialPorts());
            }
            finally
            {
                // Stopping in finally keeps the watchdog's timer from outliving a failed
                // assertion.
                watchdog.Stop();
            }
        }

        /// <summary>Lists one pipe as the only port.</summary>
        private sealed class OnePipe : ISerialPortFactory
        {
            /// <summary>
            /// Wraps a single pipe name in the port factory interface, so the communication's scan
            /// finds only the test's instrument.
            /// </summary>
            private readonly string _name;
            public OnePipe(string name) => _name = name;
            public IEnumerable<string> EnumeratePorts() => new[] { _name };
            public ISerialPort GetSerialPortConnector(string portName) => new NamedPipeConnector(portName);
        }

        [Fact]
        public async Task The_communication_connects_a_listener_on_the_detected_port_as_its_remote()
        {
            // The process id keeps concurrent test runs from sharing a pipe name.
            var pipe = $"elite-simulator-detected-{Environment.ProcessId}";
            var instrument = new PipeInstrument(pipe);
            var communication = new VASTRemoteCommunication(new OnePipe(pipe), new TimerProvider());

            // Twenty seconds gives the scan time to find the port and to finish the connection
            // handshake.
            Assert.True(SpinWait.SpinUntil(() => communication.IsConnected, TimeSpan.FromSeconds(20)));

            // PipeInstrument answers id 0A with its fixed time, which must decode to the date
            // asserted next.
            var time = await GetTimeCommand.Execute(communication.Remote).WaitAsync(TimeSpan.FromSeconds(10));

            Assert.Equal(new DateTimeOffset(2026, 12, 13, 9, 15, 30, 450, TimeSpan.Zero), time);

            // a lost connection (made on the watchdog's thread, without a context) reaches the communication, which drops its remote
            ((SerialPortListener)communication.Remote).Disconnect();
            // Remote is cleared asynchronously, so the test polls for it instead of checking it
            // once.
            Assert.True(SpinWait.SpinUntil(() => communication.Remote == null, TimeSpan.FromSeconds(5)));
            instrument.Dispose();
        }

        [Fact]
        public async Task A_reopened_pipe_reads_only_the_new_session()
        {
            var pipe = $"elite-simulator-reopen-{Environment.ProcessId}";
            // One connector is reused across both sessions to show that closing and reopening
            // leaves nothing from the previous session.
            var port = new NamedPipeConnector(pipe);
            var buffer = new byte[16];
            foreach (var text in new[] { "abc", "xyz" })
            {
                // using var disposes each server at the end of its iteration, which a
                // single-instance pipe needs before the next iteration creates one.
                using var server = new NamedPipeServerStream(pipe, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                // Waiting for the connection starts before Open, so the server is already
                // listening when the client connects.
                var accepted = server.WaitForConnectionAsync();
                port.Open();
                await accepted;
                await server.WriteAsync(Encoding.ASCII.GetBytes(text));
                // Polls until all three bytes have arrived; the second pass reads only xyz, which
                // fails if abc were still buffered.
                Assert.True(SpinWait.SpinUntil(() => port.BytesToRead >= 3, TimeSpan.FromSeconds(5)));
                Assert.Equal(text, Encoding.ASCII.GetString(buffer, 0, port.Read(buffer, 0, buffer.Length)));
                port.Close();
            }
        }

        /// <summary>
        /// The instrument is created first so that the pipe exists before the listener tries to
        /// connect.
        /// </summary>
        private static async Task<(SerialPortListener, PipeInstrument)> Connect(string test)
        {
            var pipe = $"elite-simulator-{test}-{Environment.ProcessId}";
            var instrument = new PipeInstrument(pipe);
            var listener = new SerialPortListener(new NamedPipeProvider(), pipe, new TimerProvider());
            // Connect completes after the handshake, so the frames sent while connecting are
            // already recorded when it returns.
            await listener.Connect().WaitAsync(TimeSpan.FromSeconds(20));
            Assert.True(listener.IsConnected);
            return (listener, instrument);
        }

        [Fact]
        public async Task A_command_reaches_the_instrument_and_its_reply_completes_it()
        {
            var (listener, instrument) = await Connect("reply");
            try
            {
                // connecting asked for the factory parameters and the status
                Assert.Contains(instrument.Received, f => f.StartsWith("06"));
                Assert.Contains(instrument.Received, f => f.StartsWith("03"));

                // Ten seconds bounds the wait, so a missing reply fails the test instead of
                // hanging it.
                var time = await GetTimeCommand.Execute(listener).WaitAsync(TimeSpan.FromSeconds(10));

                Assert.Contains(instrument.Received, f => f.StartsWith("0A"));
                Assert.Equal(new DateTimeOffset(2026, 12, 13, 9, 15, 30, 450, TimeSpan.Zero), time);
            }
            finally
            {
                listener.Disconnect();
                instrument.Dispose();
            }
        }

        [Fact]
        public async Task Data_frames_of_a_recording_reach_the_data_ready_callback()
        {
            var (listener, instrument) = await Connect("collect");
            try
            {
                var frames = new ConcurrentQueue<DataReadyEventArgs>();
                // Collect = true serializes as parameter 01, the one case in which PipeInstrument
                // follows its reply with three data frames.
                await SetOperatingModeCommand.Execute(listener, true, (s, e) => frames.Enqueue(e)).WaitAsync(TimeSpan.FromSeconds(10));

                SpinWait.SpinUntil(() => frames.Count == 3, TimeSpan.FromSeconds(10));
                // Sorting makes the check independent of the order in which the frames reached the
                // callback.
                Assert.Equal(new[] { 0, 1, 2 }, frames.Select(f => f.Seq).OrderBy(x => x));
                // Each 709-byte data frame decodes into 18 samples.
                Assert.All(frames, f => Assert.Equal(18, f.Samples.Length));
            }
            finally
            {
                listener.Disconnect();
                instrument.Dispose();
            }
        }

        [Fact]
        public async Task A_command_without_reply_is_retried_then_times_out()
        {
            var (listener, instrument) = await Connect("silent");
            try
            {
                // Replies are switched off only after connecting, so the handshake still
                // completed.
                instrument.Answer = false;
                var command = new GetStatusCommand();
                var failed = new TaskCompletionSource<Exception>();
                // WithRetry(1) allows one resend, so the instrument should see the status request
                // twice before the timeout is reported.
                listener.ExecuteCommand(ExecutableCommand.BuilderFrom(command).WithRetry(1)
                    .WithResultsCallback(r => failed.TrySetResult(null))
                    .WithExceptionCallback(e => failed.TrySetResult(e)).Build());

                var error = await failed.Task.WaitAsync(TimeSpan.FromSeconds(15));

                Assert.IsType<TimeoutException>(error);
                Assert.Contains("did not send a response", error.Message);
                // The guid is formatted as six hex digits to match only this command's frames and
                // not the status request sent while connecting.
                Assert.Equal(2, instrument.Received.Count(f => f.StartsWith($"03{command.Guid:X6}")));
            }
            finally
            {
                listener.Disconnect();
                instrument.Dispose();
            }
        }
    }
}
