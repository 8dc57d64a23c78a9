#define _EXEC_NEXT

using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Prinonia.Core;
using VASTRemote.Commands;
using VASTRemote.Interfaces;
using VASTRemote.Providers;

namespace VASTRemote.Communication
{
    public class SerialPortListener : VASTRemote.Interfaces.IRemote, VASTRemote.Interfaces.ITemperatureAwareCalibrationSource
    {
        private readonly object m_syncRoot = new object();
        private readonly Queue<IExecutableCommand> m_remoteCommandsQueue = new Queue<IExecutableCommand>();
        private readonly ITimerFactory m_timerFactory;
        private readonly ISerialPort m_serPort;
        private readonly CancellationTokenSource m_disconnectToken = new CancellationTokenSource();
        private SynchronizationContext m_synchronizationContext;
        private VASTRemote.Interfaces.ITimer m_isConnectedTimer;
        private readonly CommandParser m_commandParser;
        private readonly CommandParser m_displayCommandParser;
        private DateTimeOffset m_lastGetStatusSentTime;
        private DateTimeOffset m_lastMessageReceivedTime;
        private readonly Dictionary<string, IExecutionScope> m_executionScopes = new Dictionary<string, IExecutionScope>();
        private readonly IRefClock m_refClock;
        private readonly ISharedCircularBuffer m_sharedPortBuffer;
        private PollingReader m_pollingReader;

        #region events

        public event EventHandler<ModeChangedEventArgs> ModeChanged;
        public event EventHandler Disconnected;
        public event EventHandler<InstrumentStatusEventArgs> StatusUpdated;

        #endregion

        private int _bptemperatureRaw;
        private decimal _bptemperature;
        private decimal _artemperatureRaw;
        private decimal _artemperature;
        private decimal _trtemperatureRaw;
        private decimal _trtemperature;
        private decimal _ambienttemperature;
        private static readonly NLog.ILogger logger = LogManager.GetCurrentClassLogger();
        private static readonly NLog.ILogger wireLogger = LogManager.GetLogger(string.Concat("WIRE-", logger.Name)); 
        private long processDataCalls;

        private static readonly IMetrics metrics = MetricsManager.GetCurrentClassMetrics();
        
        public static readonly StopwatchRefClock DefaultClock = new StopwatchRefClock("SP-TIMER"); 



        public SerialPortListener(ISerialPortFactory serialPortFactory, string portName, ITimerFactory timerFactory, IRefClock refClock, ISharedCircularBuffer sharedBuffer)
        {
            m_refClock = refClock ?? throw new ArgumentNullException(nameof(refClock));
            m_timerFactory = timerFactory ?? throw new ArgumentNullException(nameof(timerFactory));
            m_serPort = serialPortFactory.GetSerialPortConnector(portName);
            m_commandParser = new CommandParser(m_refClock, metrics, "main");
            m_displayCommandParser = new CommandParser(m_refClock, metrics, "display");
            m_sharedPortBuffer = sharedBuffer;
            InitMetrics();
        }

        public SerialPortListener(ISerialPortFactory serialPortFactory, string portName, ITimerFactory timerFactory)
            : this(serialPortFactory, portName, timerFactory, DefaultClock, new SharedCircularBuffer((int)Math.Pow(2, 26), DefaultClock))
        {

        }


        private void InitMetrics()
        {
            metrics.AddTime("ProcessTime", 0);
            metrics.AddTime("LockTime", 0);
            metrics.AddCount("ChecksumErrors", 0);
            metrics.AddCount("TimeoutErrors", 0);
        }

        public string DumpBuffer(int byteCount)
        {
            return m_sharedPortBuffer.Dump(byteCount);
        }

        #region Connect

        public bool IsConnected
        {
            get
            {
                lock (m_syncRoot)
                {
                    return m_serPort.IsOpen;
                }
            }
        }

        #region Scope management

        public void RegisterScope(IExecutionScope scope, bool inheritSyncContext)
        {
            lock (m_syncRoot)
            {
                UnregisterScope(scope.Name);
                if (inheritSyncContext)
                {
                    scope.SyncContext = m_synchronizationContext;
                }
                m_executionScopes.Add(scope.Name, scope);
            }
            scope.HandleScopeAttached(this);
        }

        public void UnregisterScope(string name)
        {
            lock (m_syncRoot)
            {
                if (m_executionScopes.ContainsKey(name))
                {
                    var scope = m_executionScopes[name];
                    m_executionScopes.Remove(name);
                    scope.HandleScopeDetached(this);
                }
            }
        }
        #endregion
        public int Mode { get; private set; }

        public InstrumentFactoryParams FactoryParams { get; private set; }

        public decimal GetBPTemperature(bool raw)
        {
            return raw ? _bptemperatureRaw : _bptemperature;
        }

        public decimal GetARTemperature(bool raw)
        {
            return raw ? _artemperatureRaw : _artemperature;
        }

        public decimal GetTRTemperature(bool raw)
        {
            return raw ? _trtemperatureRaw : _trtemperature;
        }

        public decimal GetAmbientTemperature()
        {
            return _ambienttemperature;
        }

        public string GetSerialNumber()
        {
            var port = m_serPort;
            if(port?.PortName != null)
            {
                var extractor = new System.Text.RegularExpressions.Regex(@"\w*\.[0-9]+\.(.*)");
                var match = extractor.Match(port.PortName);
                if (match.Success)
                {
                    return match.Groups[1].Value;
                }
                return port.PortName;
            }
            return null;
        }

        async void EnablePortPolling()
        {
            m_pollingReader = new PollingReader(m_serPort, m_sharedPortBuffer, m_refClock, () =>
            {
                Disconnect(false);
            });
            var c = new SharedBufferConsumer(m_sharedPortBuffer, m_refClock, ProcessData, m_disconnectToken.Token);
            await c.StartAsync();
            m_pollingReader.StartAsync().Wait();
        }

        private void DisablePortPolling(bool waitForShutdown)
        {
            m_pollingReader.Shutdown(waitForShutdown);
        }

        public async Task Connect()
        {
            if (m_synchronizationContext == null)
            {
                logger.Debug("SerialPortListener.Connect(): setting sync context = {0}", SynchronizationContext.Current);
                m_synchronizationContext = SynchronizationContext.Current;
            }
            if (m_synchronizationContext == null)
            {
                logger.Warn("SerialPortListener.Connect(): creating new background sync context b/c no context was captured..");
                SingleThreadSynchronizationContext.Run("SP-BKG", m_disconnectToken.Token);
                m_synchronizationContext = SynchronizationContext.Current;
            }


            logger.Debug("Serial port listener connecting");
            m_isConnectedTimer?.Dispose();
            m_lastMessageReceivedTime = m_timerFactory.GetTimeUtc();
            m_isConnectedTimer = m_timerFactory.CreateTimer(2000, 500, m_isConnectedTimer_Elapsed);
            try
            {
                if (!m_serPort.IsOpen)
                {
                    logger.Info("Opening port..");
                    m_serPort.Open();

                    logger.Info("Port open.. enabling polling on this port");
                    EnablePortPolling();
                }
                m_isConnectedTimer.Start();

                logger.Info("Getting status..");


                // gracefully ignore failures
                await GetFactoryParams();

                await GetStatusAndRaiseEvent();
            }
            catch (Exception ex) when (ex is System.UnauthorizedAccessException || ex is System.Net.Sockets.SocketException)
            {
                logger.Warn(ex, "Unable to open port..");
                Disconnect();
                return;
            }
        }

        #endregion

        #region Disconnect

        public void Disconnect()
        {
            Disconnect(true);
        }

        private void Disconnect(bool waitForShutdown)
        {
            logger.Info("Serial port listener disconnecting ({0})", waitForShutdown? "wait for shutdown": "no waiting for shutdown");
            try
            {
                if (!m_disconnectToken.IsCancellationRequested)
                {
                    try
                    {
                        m_disconnectToken.Cancel();
                    }
                    catch (OperationCanceledException)
                    {
                        logger.Warn("Disconnect cancellation exception was intercepted");

                    }
                }
                
                DisablePortPolling(waitForShutdown);

                foreach (var scopeName in m_executionScopes.Values.Select(s=>s.Name).ToArray())
                {
                    try
                    {
                        UnregisterScope(scopeName);
                    }
                    catch(Exception ex)
                    {
                        logger.Warn("En unexpected error ocurred unregistering {0} scope", scopeName, ex);
                    }
                }
                m_isConnectedTimer.Dispose();
                m_serPort.Close();
                m_serPort.Dispose();
            }
            catch (NullReferenceException ex)
            {
                logger.Error(ex);
                //m_serPort is sometimes null when this exception occur
            }
            finally
            {
                m_executionScopes.Clear();
                RaiseEvent(Disconnected);
            }
        }

        #endregion


        private async Task GetStatusAndRaiseEvent()
        {
            var retriesLeft = 3;
            do
            {
                try
                {
                    m_lastGetStatusSentTime = m_timerFactory.GetTimeUtc();
                    var statusArgs = await GetStatusCommand.Execute(this);
                    retriesLeft = 0;
                    // update local variables
                    _bptemperature = statusArgs.BPTemperature;
                    _artemperature = statusArgs.ARTemperature;
                    _trtemperature = statusArgs.TRTemperature;

                    _bptemperatureRaw = statusArgs.BPTemperatureRaw;
                    _artemperatureRaw = statusArgs.ARTemperatureRaw;
                    _trtemperatureRaw = statusArgs.TRTemperatureRaw;

                    _ambienttemperature = statusArgs.AmbientTemp;

                    // raise event
                    RaiseEvent(StatusUpdated, statusArgs);
                }
                catch (TimeoutException)
                {
                    if (retriesLeft > 0)
                    {
                        logger.Error("Timedout waiting for the response to the GetStatus command; retrying");
                    }
                    else
                    {
                        logger.Error("Timedout waiting for the response to the GetStatus command; TOO MANY RETRIES; ABORTING");
                    }

                    // no need to raise timeout exception because the command is being re-processed by the command logic
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Error getting status");
                }
                if (retriesLeft > 0)
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(500));
                }
                --retriesLeft;
            } while (retriesLeft > 0);
        }

        private async Task GetFactoryParams()
        {
            var retriesLeft = 3;
            do
            {
                try
                {
                    var result = await VASTRemote.Commands.GetFactoryParamsCommand.Execute(this);

                    logger.Info(" ------ received factory coefficients -------------- ");
                    logger.Info(" -BP-- ");
                    logger.Info(" SENS  (C1): {0}", result.BPCoefficients.PressureSensitivity_C1);
                    logger.Info(" OFF   (C2): {0}", result.BPCoefficients.PressureOffset_C2);
                    logger.Info(" TCS   (C3): {0}", result.BPCoefficients.TempSensitivityCoefficient_C3);
                    logger.Info(" TCO   (C4): {0}", result.BPCoefficients.TempOffsetCoefficient_C4);
                    logger.Info(" TREF  (C5): {0}", result.BPCoefficients.ReferenceTemp_C5);
                    logger.Info(" TSENS (C6): {0}", result.BPCoefficients.TemperatureSensitivity_C6);
                    logger.Info(" -AR-- ");
                    logger.Info(" SENS  (C1): {0}", result.ARCoefficients.PressureSensitivity_C1);
                    logger.Info(" OFF   (C2): {0}", result.ARCoefficients.PressureOffset_C2);
                    logger.Info(" TCS   (C3): {0}", result.ARCoefficients.TempSensitivityCoefficient_C3);
                    logger.Info(" TCO   (C4): {0}", result.ARCoefficients.TempOffsetCoefficient_C4);
                    logger.Info(" TREF  (C5): {0}", result.ARCoefficients.ReferenceTemp_C5);
                    logger.Info(" TSENS (C6): {0}", result.ARCoefficients.TemperatureSensitivity_C6);
                    logger.Info(" -TR-- ");
                    logger.Info(" SENS  (C1): {0}", result.TRCoefficients.PressureSensitivity_C1);
                    logger.Info(" OFF   (C2): {0}", result.TRCoefficients.PressureOffset_C2);
                    logger.Info(" TCS   (C3): {0}", result.TRCoefficients.TempSensitivityCoefficient_C3);
                    logger.Info(" TCO   (C4): {0}", result.TRCoefficients.TempOffsetCoefficient_C4);
                    logger.Info(" TREF  (C5): {0}", result.TRCoefficients.ReferenceTemp_C5);
                    logger.Info(" TSENS (C6): {0}", result.TRCoefficients.TemperatureSensitivity_C6);
                    logger.Info(" ------= end of factory coefficients -------------- ");
                    retriesLeft = 0;
                    FactoryParams = result;
                }
                catch (TimeoutException)
                {
                    if (retriesLeft > 0)
                    {
                        logger.Error("Timedout waiting for the response to the GetFactoryParams command; retrying");
                    }
                    else
                    {
                        logger.Error("Timedout waiting for the response to the GetFactoryParams command; TOO MANY RETRIES; ABORTING");
                    }

                    // no need to raise timeout exception because the command is being re-processed by the command logic
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Error getting instrument factory parameters");
                }
                if (retriesLeft > 0)
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(250));
                }
                --retriesLeft;
            } while (retriesLeft > 0);
        }

        

        #region Send Command

        public bool SendCommand(Command command, string marker)
        {
            var cmd = $"{command.Serialize()}";
            if (marker == "AUTO-ACK" || marker.StartsWith("HEARTBEAT"))
            {
                wireLogger.Debug("({0}) Sending {1} ({2:X2}) to {3}", marker, command.GetType(), command.GetIdentifier(), command.Target);
            }
            else
            {
                wireLogger.Info("({0}) Sending {1} ({2:X2}) to {3}", marker, command.GetType(), command.GetIdentifier(), command.Target);
            }

            if (command.Target == CommandTarget.Display)
            {
                var cmdDisplay = new System.Text.StringBuilder(cmd);
                for (int i = 0; i < cmdDisplay.Length; ++i)
                {
                    cmdDisplay[i] = (char)(cmdDisplay[i] + 32);
                }
                wireLogger.Info("({0}) {1} sent: {3} ({2})", marker, command.GetType(), cmd, cmdDisplay.ToString());
                cmd = cmdDisplay.ToString();
            }
            else
            {
                wireLogger.Info("({0}) {1} sent: {2}", marker, command.GetType(), cmd);
            }
            try
            {
                if (m_serPort.IsOpen)
                {
                    var maxPart = 128;
					for (var index = 0; index < cmd.Length; index += maxPart)
					{
						var part = cmd.Substring(index, Math.Min(maxPart, cmd.Length - index));
						m_serPort.Write(part);
						Thread.Sleep(5);
					}
                    return true;
                }
                else
                {
                    logger.Warn("Attempt to send command {0} ({1:X2}) ignored because: port was not open.", command.GetType(), command.GetIdentifier());
                    return false;
                }
            }
            catch (Exception ex)
            {
                logger.Warn("Unable to send command {0} ({1:X2}) because: {2}", command.GetType(), command.GetIdentifier(), ex.Message);
                return false;
            }
        }

        #region Command processing

        public void ExecuteCommand(IExecutableCommand command)
        {
            var execNow = false;
            lock (m_syncRoot)
            {
                if ("HEARTBEAT" != command.Marker || m_remoteCommandsQueue.Count>0)
                {
                    logger.Info("Queuing {0} command for execution [{1} commands in queue]", command, m_remoteCommandsQueue.Count);
                }
                m_remoteCommandsQueue.Enqueue(command);
                execNow = m_remoteCommandsQueue.Count == 1;
            }
            if(execNow)
            {
                ExecuteCommandNow(command, command.Marker ?? "EXEC-NOW");
            }
            
        }

        private void ExecuteCommandNow(IExecutableCommand executableCommand, string marker)
        {
#if _EXEC_NEXT
            // put this in a while loop so that IGNORE type returns does not break the queue.. 
            var running = true;
            do
            {
                running = false;
#endif
                var cmd = executableCommand.Command;
                { executableCommand.TimeSubmitted = m_timerFactory.GetTimeUtc(); }
                if (!IsConnected || !SendCommand(cmd, marker))
                {
                    NotifyError(executableCommand, new CommandAbortedException("The command was aborted because the target is not connected."));
                }
                else
                {
                    if (CommandSpecAttribute.Of(cmd).Behavior == Behavior.RequestOnly)
                    {
                        lock (m_syncRoot)
                        {
                            if (m_remoteCommandsQueue.Count > 0 && m_remoteCommandsQueue.Peek() == executableCommand)
                            {
                                m_remoteCommandsQueue.Dequeue();
                                NotifyResult(executableCommand, cmd);
                                logger.Debug("Dequeue next command: {0} commands left in queue.", m_remoteCommandsQueue.Count);
#if _EXEC_NEXT
                                if (m_remoteCommandsQueue.Count > 0)
                                {
                                    executableCommand = m_remoteCommandsQueue.Peek();

                                    marker = "EXEC-AUTO-DEQUE";
                                    running = true;
                                }
#endif
                            }
                            else
                            {
                                NotifyResult(executableCommand, cmd);
                            }
                        }

                    }
                }
#if _EXEC_NEXT
            } while (running);
#endif
        }


        #endregion

        void m_isConnectedTimer_Elapsed(object sender, ITimerElapsedEventArgs e)
        {
            lock (m_syncRoot)
            {
                if ((m_timerFactory.GetTimeUtc() - m_lastMessageReceivedTime).TotalSeconds > 20)
                {
                    while (m_remoteCommandsQueue.Count > 0)
                    {
                        var pendingCommand = m_remoteCommandsQueue.Dequeue();
                        NotifyError(pendingCommand, new CommandAbortedException("Command was aborted because the target was disconnected"));
                    }
                    Disconnect();
                }
                else
                {
                    if ((m_timerFactory.GetTimeUtc() - m_lastGetStatusSentTime).TotalSeconds >= 2)
                    {
                        GetByteSequenceCommand debugCommand = new GetByteSequenceCommand(CommandTarget.Remote, 512, false, 0xAB, 0);

                        GetStatusCommand statusCommand = new GetStatusCommand();
                        if (m_remoteCommandsQueue.Count == 0 || m_remoteCommandsQueue.Last().Command.GetType() != statusCommand.GetType())
                        {
                            GetStatusCommand.Execute(this, "HEARTBEAT")
                                .ContinueWith(t1 =>
                                {
                                    try
                                    {
                                        var statusArgs = t1.Result;
                                        m_lastGetStatusSentTime = m_timerFactory.GetTimeUtc();

                                        // update the local state
                                        _bptemperatureRaw = statusArgs.BPTemperatureRaw;
                                        _artemperatureRaw = statusArgs.ARTemperatureRaw;
                                        _trtemperatureRaw = statusArgs.TRTemperatureRaw;

                                        _bptemperature = statusArgs.BPTemperature;
                                        _artemperature = statusArgs.ARTemperature;
                                        _trtemperature = statusArgs.TRTemperature;

                                        _ambienttemperature = statusArgs.AmbientTemp;

                                        RaiseEvent(StatusUpdated, statusArgs);
                                    }
                                    catch (Exception ex)
                                    {
                                        logger.Warn(ex, "GetStatus task failed: {0} (will retry again next second)", ex.Message);
                                    }
                                });
                        }
                    }
                    #region Execute pending command
                    if (m_remoteCommandsQueue.Count > 0)
                    {
                        var pendingCommand = m_remoteCommandsQueue.Peek();
                        if (CheckExpiration(pendingCommand))
                        {
                            m_remoteCommandsQueue.Dequeue();
                            if (m_remoteCommandsQueue.Count > 0)
                            {
                                var newPendingCommand = m_remoteCommandsQueue.Peek();
                                ExecuteCommandNow(newPendingCommand,
                                    newPendingCommand.Marker != null ? (newPendingCommand.Marker + ".DEQUE") : "EXEC-AUTO-DEQUE");
                            }
                        }
                    }
                    #endregion
                }
            }
        }


#region Process received data

        void ProcessData(byte[] buffer, int dataReady, ISharedCircularBuffer sharedBuffer)
        {
            logger.Debug("Serial port listener DataReceived.");
            try
            {
                var t1 = m_refClock.ElapsedTime.Ticks;
                lock (m_syncRoot)
                {
                    processDataCalls++;
                    var t2 = m_refClock.ElapsedTime.Ticks;
                    metrics.AddTime("LockTime", m_refClock.ElapsedTime.Ticks - t1);
                    if(buffer.Length > 4096)
                    {
                        logger.Info("read {0} bytes from the serial port", buffer.Length);
                    }
                    for(var j = 0; j< dataReady; ++j)
                    {
                        var parseResult = false;
                        CommandParser theParser;
                        if (buffer[j] < 80)
                        {
                            theParser = m_commandParser;
                            parseResult = theParser.Parse((char)buffer[j]);
                        }
                        else
                        {
                            // display messages are shifted by 32 on every byte..
                            theParser = m_displayCommandParser;
                            parseResult = theParser.Parse((char)(buffer[j] - 32));
                        }
                        if(parseResult == true && theParser.IsDone)
                        {
                            try
                            {
                                var receivedCommand = theParser.Deserialize();
                                receivedCommand.TimeReceived = m_timerFactory.GetTimeUtc();
                                var spec = CommandSpecAttribute.Of(receivedCommand);
                                m_lastMessageReceivedTime = m_timerFactory.GetTimeUtc();

                                if (spec.Behavior == Behavior.Event)
                                {
                                    // display messages are treated as events
                                    if (m_executionScopes.ContainsKey(spec.Scope))
                                    {
                                        m_executionScopes[spec.Scope].HandleEventCommand(receivedCommand, this);
                                    }
                                    else
                                    {
                                        logger.Warn("Ignored command {0} with Event behavior and scope {1} because no matching scope was registered", receivedCommand, spec.Scope);
                                    }
                                }
                                else if (spec.Behavior == Behavior.RequestResponse)
                                {
                                    var pendingCommand = m_remoteCommandsQueue.Count > 0 ? m_remoteCommandsQueue.Peek() : null;
                                    if (pendingCommand != null &&
                                        pendingCommand.Command.Target == receivedCommand.Target &&
                                        pendingCommand.Command.Guid == receivedCommand.Guid)
                                    {
                                        var doDequeueAndEvaluateMore = true;
                                        if (pendingCommand.AcceptableResults.Contains(receivedCommand.GetIdentifier()))
                                        {
                                            if (receivedCommand.IsFailed)
                                            {
                                                logger.Info("Received response to {0} (guid = {1} vs {2})", pendingCommand.Command, receivedCommand.Guid, pendingCommand.Command.Guid);
                                                NotifyError(pendingCommand, new CommandFailedException("Instrument rejected the command.", pendingCommand.Command, receivedCommand.FailureCode));
                                            }
                                            else
                                            {
                                                if ("HEARTBEAT" != pendingCommand.Marker)
                                                {
                                                    logger.Info("Received response to {0} (guid = {1} vs {2})", pendingCommand.Command, receivedCommand.Guid, pendingCommand.Command.Guid);
                                                }
                                                NotifyResult(pendingCommand, receivedCommand);
                                            }
                                        }
                                        else
                                        {
                                            logger.Debug("Received unexpected command: {0}", receivedCommand);
                                            metrics.AddCount("TimeoutErrors", 1);
                                            NotifyError(pendingCommand, new TimeoutException("Command was executed but the target sent an unexpected response"));
                                        }

                                        if (doDequeueAndEvaluateMore)
                                        {
                                            m_remoteCommandsQueue.Dequeue();
                                            logger.Debug("Dequeue next command: {0} commands left in queue.", m_remoteCommandsQueue.Count);
#if _EXEC_NEXT
                                            if (m_remoteCommandsQueue.Count > 0)
                                            {
                                                var newPendingCommand = m_remoteCommandsQueue.Peek();
                                                ExecuteCommandNow(newPendingCommand, "EXEC-AUTO-DEQUE");
                                            }
#endif
                                        }
                                    }
                                    else if (pendingCommand != null && pendingCommand.Command.Guid != receivedCommand.Guid)
                                    {
                                        logger.Error("Received {0:X2} message with unexpected GUID from instrument (expecting: {1:X6} but received: {2:X6})",
                                            receivedCommand.GetIdentifier(), pendingCommand.Command.Guid, receivedCommand.Guid);

                                    }
                                    else if (pendingCommand == null && (receivedCommand.GetIdentifier() & 0x40) == 0x00)
                                    {
                                        // 0x40 indicates a response but caught unrequested..
                                        logger.Warn("Received unexpected command from the instrument: {}", receivedCommand);
                                    }
                                }
                                else
                                {
                                    logger.Warn("Ignored command {0} with {1} behavior", receivedCommand, spec.Behavior);
                                }
                            }
                            catch (System.InvalidOperationException ex)
                            {
                                if (ex.Message.Contains("invalid checksum"))
                                {
                                    metrics.AddCount("ChecksumErrors", 1);
                                }
                                logger.Error(ex, "Invalid operation: {0} ({1} bytes in raw buffer: '{2}')", ex.Message, dataReady,
                                    Encoding.ASCII.GetString(buffer, 0, dataReady));
                            }
                        }
                    }
                    metrics.AddTime("ProcessTime", m_refClock.ElapsedTime.Ticks - t2);
                    if (processDataCalls % 400 == 0)
                    {
                        logger.Info("Serial Port Metrics: {0} calls; lock time: {1:0.000}; proc time: {2:0.000}; SOP counter: main {3}, display {4}",
                            processDataCalls, TimeSpan.FromTicks((long)metrics.GetMetric<double>("LockTime").GetMean()).TotalMilliseconds,
                            TimeSpan.FromTicks((long)metrics.GetMetric<double>("ProcessTime").GetMean()).TotalMilliseconds,
                            metrics.GetMetric<long>("SOPCount#main").GetValue(), metrics.GetMetric<long>("SOPCount#display").GetValue()
                            );
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unexpected error occurred processing DataReceived event.");
            }
        }


        #endregion

        readonly ConcurrentDictionary<Guid, DateTimeOffset> __pendingEvents = new ConcurrentDictionary<Guid, DateTimeOffset>();

        void RaiseEvent<TEventArgs>(EventHandler<TEventArgs> eventHandler, TEventArgs args) where TEventArgs : EventArgs
        {
            if (eventHandler != null)
            {
                var eventId = Guid.NewGuid();
                __pendingEvents.TryAdd(eventId, DateTimeOffset.Now);
                SendOrPostCallback actionDelegate = delegate (object guid)
                {
                    __pendingEvents.TryRemove((Guid)guid, out var postedAt);
                    if ((DateTimeOffset.Now - postedAt).TotalMilliseconds > 1000)
                    {
                        logger.Warn("Processed event {0}, {1} seconds late ({2} events still pending)", guid, (DateTimeOffset.Now - postedAt).TotalSeconds, __pendingEvents.Count);
                    }
                    eventHandler(this, args);
                };
                if (m_synchronizationContext != null)
                {
                    logger.Debug("Posting {0} event to sync context", args.GetType());
                    m_synchronizationContext.Post(actionDelegate, eventId);
                }
                else
                {
                    logger.Debug("Posting {0} event to task runner", args.GetType());
                    Task.Run(()=>actionDelegate(eventId));
                }
            }
        }

        void RaiseEvent(EventHandler eventHandler)
        {
            if (eventHandler != null)
            {
                RaiseEvent(new EventHandler<EventArgs>(eventHandler), EventArgs.Empty);
            }
        }

#region Notify

        void NotifyResult(IExecutableCommand command, Command result)
        {
            if (command.ResultCallback != null)
            {
                ThreadPool.QueueUserWorkItem(a =>
                {
                    try
                    {
                        command.ResultCallback(result);
                    }
                    catch (Exception ex)
                    {
                        logger.Error("Command handler for " + command + " failed: " + ex.Message);
                        command.ExceptionCallback?.Invoke(ex);
                    }
                });
            }
        }

        bool CheckExpiration(IExecutableCommand pendingCommand)
        {
            var commandTimeout = m_timerFactory.GetTimeUtc() - pendingCommand.TimeSubmitted;
            if (commandTimeout > pendingCommand.Command.ExecutionTimeAllowed)
            {
                if (pendingCommand.Retry > 0)
                {
                    pendingCommand.Retry--;
                    pendingCommand.TimeSubmitted = DateTimeOffset.Now;
                    logger.Info(String.Format("Command Timed out With {0} retries left, Retrying now....", pendingCommand.Retry));
                    SendCommand(pendingCommand.Command, (pendingCommand.Marker ?? "EXEC") + ".RETRY");
                    return false;
                }
                else
                {
                    metrics.AddCount("TimeoutErrors", 1);
                    NotifyError(pendingCommand, new TimeoutException($"Command was executed but target did not send a response after {commandTimeout.TotalSeconds:0.0} seconds (allowed {pendingCommand.Command.ExecutionTimeAllowed.TotalSeconds:0.0} seconds)"));
                    return true;
                }
            }
            else
            {
                return false;
            }
        }




        void NotifyError(IExecutableCommand command, Exception exception)
        {
            if (command.ExceptionCallback != null)
            {
                ThreadPool.QueueUserWorkItem(a =>
                {
                    command.ExceptionCallback(exception);
                });
            }
        }
#endregion
#endregion
    }
}
