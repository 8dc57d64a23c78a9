using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO.Pipes;
using System.IO.Ports;
using System.Text;
using NLog;
using VASTRemote.Interfaces;

namespace VASTRemote.Providers
{
    /// <summary>
    /// Client for a local named pipe; reads run asynchronously into a chain of pooled 1024-byte
    /// buffers.
    /// </summary>
    public class NamedPipeConnector : ISerialPort, IPollableReadable
    {
        /// <summary>
        /// Carries the buffer and stream through each BeginRead callback.
        /// </summary>
        private class ReadState
        {
            public byte[] Buffer;
            public NamedPipeClientStream Stream;
        }
        
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();

        public NamedPipeConnector(string pipeName)
        {
            PortName = pipeName;
        }

        public string PortName { get; private set; }

        #region ISerialPort

        private NamedPipeClientStream _client;
        public bool IsOpen => _client != null && _client.IsConnected;

        /// <summary>
        /// outputOffset is the read position in the first buffer and inputOffset the write position
        /// in the last; both index the same array when only one buffer exists.
        /// </summary>
        private int outputOffset = 0;
        private int inputOffset = 0;
        
        private LinkedList<byte[]> readBuffers = new LinkedList<byte[]>();
        private readonly object _buffersLock = new object();

        /// <summary>
        /// Counts the rest of the first buffer, all middle buffers and the filled part of the last,
        /// e.g. 2 buffers, outputOffset 1000, inputOffset 50 gives 24 + 50 = 74.
        /// </summary>
        public int BytesToRead
        {
            get
            {
                int bytes = 0;
                lock (_buffersLock)
                if (IsOpen && readBuffers.Count > 0)
                {
                    LinkedListNode<byte[]> current = readBuffers.First;
                    if (current == readBuffers.Last)
                    {
                        bytes = inputOffset - outputOffset;
                        if (bytes > 0)
                            logger.Info("{0} bytes available (single buffer)", bytes);
                    }
                    else
                    {
                        bytes = current.Value.Length - outputOffset;
                        current = current.Next;
                        while (current != readBuffers.Last)
                        {
                            bytes += current.Value.Length;
                            current = current.Next;
                        }

                        bytes += inputOffset;
                        logger.Info("{0} bytes available ({1} buffers)", bytes, readBuffers.Count);
                    }
                }

                return bytes;
            }
        }

        public event SerialDataReceivedEventHandler DataReceived;
        public event SerialErrorReceivedEventHandler ErrorReceived;

        /// <summary>
        /// Does nothing once the pipe has disconnected, so _client is kept in that case.
        /// </summary>
        public void Close()
        {
            if (IsOpen)
            {
                _client.Flush();
                _client.Close();
                _client.Dispose();
                _client = null;
            }
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Buffers left from a previous session are dropped, then the first buffer is queued and
        /// offsets reset before connecting; Connect blocks until the server accepts.
        /// </summary>
        public void Open()
        {
            if (!IsOpen)
            {
                _client = new NamedPipeClientStream(".", PortName, PipeDirection.InOut, PipeOptions.Asynchronous);
                var readState = new ReadState {Buffer = ArrayPool<byte>.Shared.Rent(1024), Stream = _client};
                foreach (var oldBuffer in readBuffers)
                    ArrayPool<byte>.Shared.Return(oldBuffer);
                readBuffers.Clear();
                readBuffers.AddLast(readState.Buffer);
                outputOffset = 0;
                inputOffset = 0;

                _client.Connect();
                _client.ReadMode = PipeTransmissionMode.Byte;
                _client.BeginRead(readState.Buffer, 0, readState.Buffer.Length, DoRead, readState);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, touching the same buffer list and offsets as Read under
        /// the same lock.
        /// </summary>
        private void DoRead(IAsyncResult asyncResult)
        {
            if (asyncResult.AsyncState is ReadState readState)
            {
                var bytesRead = 0;
                try
                {
                    bytesRead = readState.Stream.EndRead(asyncResult);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Error completing read request from named pipe");
                }
                
                // Read all of the data the OS currently has and add it to our list of read buffers
                if (bytesRead > 0)
                {
                    int readOffset;
                    lock (_buffersLock)
                    {
                    inputOffset += bytesRead;
                    // Check for failure to read...
                    readState.Stream = _client;
                    if (readState.Stream != null)
                    {
                        // If our buffer is out of space, allocate a new one and queue it up after this one
                        if (inputOffset >= 1024)
                        {
                            readState.Buffer = ArrayPool<byte>.Shared.Rent(1024);
                            readBuffers.AddLast(readState.Buffer);
                            inputOffset = 0;
                        }
                    }
                    readOffset = inputOffset;
                    }
                    if (readState.Stream != null)
                    {
                        // Read whatever it is going to read (probably async response)
                        readState.Stream.BeginRead(readState.Buffer, readOffset, readState.Buffer.Length - readOffset, DoRead, readState);
                    }
                }
            }
        }
        
        /// <summary>
        /// Drains buffers from the front, returning each fully consumed buffer to the pool; may
        /// return fewer bytes than asked.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            var bytesRead = 0;
            var bytesNeeded = count;
            lock (_buffersLock)
            {
            var currentRead = readBuffers.First;
            while (currentRead != null && bytesNeeded > 0)
            {
                // Calculate how many bytes are available in this read buffer
                var availableInCurrentRead = (currentRead == readBuffers.Last ? inputOffset : currentRead.Value.Length) - outputOffset;
                if (availableInCurrentRead <= 0 && currentRead == readBuffers.Last)
                {
                    // Nothing more has arrived yet: return what was read instead of waiting here
                    break;
                }
                if (availableInCurrentRead >= bytesNeeded)
                {
                    // We are done - we have enough bytes in this buffer to complete the request
                    Array.Copy(currentRead.Value, outputOffset, buffer, offset, bytesNeeded);
                    outputOffset += bytesNeeded;
                    offset += bytesNeeded;
                    bytesRead += bytesNeeded;
                    bytesNeeded = 0;
                }
                else
                {
                    // We aren't done - our bytes needed is greater than the bytes available in the current buffer
                    // Copy all of the bytes from this buffer and move to the next
                    Array.Copy(currentRead.Value, outputOffset, buffer, offset, availableInCurrentRead);
                    outputOffset += availableInCurrentRead;
                    offset += availableInCurrentRead;
                    bytesRead += availableInCurrentRead;
                    bytesNeeded -= availableInCurrentRead;
                }
                
                // If there are no more bytes in this buffer, move to the next buffer (if one exists)
                if (outputOffset >= currentRead.Value.Length)
                {
                    readBuffers.RemoveFirst();
                    ArrayPool<byte>.Shared.Return(currentRead.Value);
                    currentRead = readBuffers.First;
                    outputOffset = 0;
                }
            }
            }

            logger.Info("{0} bytes requested: {1} bytes returned", count, bytesRead);
            return bytesRead;
        }

        public int ReadByte()
        {
            throw new NotSupportedException();
        }

        public void Write(string message)
        {
            var buff = Encoding.UTF8.GetBytes(message);
            Write(buff, 0, buff.Length);
        }

        /// <summary>
        /// Throws if called before Open, since _client is null then.
        /// </summary>
        public void Write(byte[] buffer, int offset, int count)
        {
            _client.Write(buffer, offset, count);
        }

        #endregion

        /// <summary>
        /// The only pipe name offered is fixed.
        /// </summary>
        public static List<string> EnumerateDevices()
        {
            return new List<string>() {"elite-simulator"};
        }
    }
}
