using System;
using System.IO.Pipes;
using System.Text;

namespace CPSProUI.Commands
{
    public class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(string message)
        {
            this.Message = message;
        }

        public string Message { get; private set; }
    }

    /// <summary>
    /// Receives text messages from one child process over an inbound, message-mode named pipe.
    /// Callbacks run on thread-pool threads.
    /// </summary>
    public class ProcessExecutor
    {
        private NamedPipeServerStream pipeServer;
        public event EventHandler<MessageReceivedEventArgs> OnMesssageReceived;
        public event EventHandler<EventArgs> OnClientDisconnected;
        /// <summary>
        /// 8 KB read buffer; longer messages arrive as several reads and are joined until
        /// IsMessageComplete.
        /// </summary>
        private byte[] _internalReadBuffer = new byte[0x2000];
        private StringBuilder _messageBuilder = new StringBuilder();
        private StringBuilder _allMessageLogBuilder = new StringBuilder();

        public ProcessExecutor(string pipeName)
        {
            StartPipeServer(pipeName);
        }

        void StartPipeServer(string pipeName)
        {
            // -1 allows the maximum number of server instances, but this object only ever waits
            // for one connection.
            pipeServer = new NamedPipeServerStream(pipeName, PipeDirection.In, -1, PipeTransmissionMode.Message, PipeOptions.Asynchronous);
            pipeServer.BeginWaitForConnection(OnNamedPipeConnection, pipeServer);
        }

        private void OnNamedPipeConnection(IAsyncResult result)
        {
            var server = result.AsyncState as NamedPipeServerStream;
            try
            {
                // A failed or cancelled wait (for example, Close before any client connects)
                // closes the executor, and no read starts.
                server.EndWaitForConnection(result);
            }
            catch
            {
                this.Close();
                server = null;
            }

            if (server != null)
            {
                lock (server)
                {
                    _messageBuilder.Clear(); //reset the internal message string

                    server.BeginRead(_internalReadBuffer, 0, _internalReadBuffer.Length, OnPipeReadComplete, server);
                }
            }
        }

        private void OnPipeReadComplete(IAsyncResult result)
        {
            var server = result.AsyncState as NamedPipeServerStream;
            string messageReceived = null;

            int numRead;
            // Calling EndRead throws if Close disposed the stream while a read was pending.
            try
            {
                numRead = server.EndRead(result);
            }
            catch
            {
                numRead = 0;
            }

            // Normal disconnection reports itself as 0 bytes read, but an error can also present this way
            if (numRead > 0)
            {
                lock (server)
                {
                    _messageBuilder.Append(Encoding.UTF8.GetString(_internalReadBuffer, 0, numRead));
                    if (server.IsMessageComplete)
                    {
                        //all following messages are terminated with a line feed (\n) which we don't want to pass through
                        messageReceived = _messageBuilder.ToString(0, _messageBuilder.Length - 1); 
                        _messageBuilder.Clear(); //reset the internal message string
                    }

                }
            }
            else //0 bytes read, server disconnected
            {
                // Zero bytes, whether a normal disconnect or an error, raises ClientDisconnected
                // and then closes the pipe.
                this.OnClientDisconnected?.Invoke(this, EventArgs.Empty);
                this.Close();                
            }            

            // buffer messages and raise event only after a complete message was read (excluding the line-feed)
            if (messageReceived != null)
            {
                // keep track of all messages received
                _allMessageLogBuilder.AppendLine(messageReceived);
                
                this.OnMesssageReceived?.Invoke(this, new MessageReceivedEventArgs(messageReceived));
            }

            if (numRead > 0)
            {
                // The next read is queued after the received message is handed to listeners.
                try
                {
                    server.BeginRead(_internalReadBuffer, 0, _internalReadBuffer.Length, OnPipeReadComplete, server);
                }
                catch (ObjectDisposedException) { }
            }
        }

        /// <summary>
        /// Safe to call more than once; close errors are swallowed and the field is cleared.
        /// </summary>
        public void Close()
        {
            if (this.pipeServer != null)
            {
                try
                {
                    this.pipeServer.Close();
                    this.pipeServer.Dispose();
                }
                catch { }
            }

            this.pipeServer = null;
        }

        public string GetAllMessageLog()
        {
            return _allMessageLogBuilder.ToString();
        }
    }

    /// <summary>
    /// Encapsulation of the execute/undo logic for a command object.
    /// </summary>
    class UndoRedoCommand
    {
        /// <summary>
        /// Execution method definition
        /// </summary>
        /// <param name="param">Parameter for Action</param>
        public delegate void ExecuteDelegate(object param);

        /// <summary>
        /// Undo method definition
        /// </summary>
        /// <param name="param">Parameter for Action</param>
        public delegate void UndoDelegate(object param);

        /// <summary>
        /// Redo method definition
        /// </summary>
        /// <param name="param">Parameter for Action</param>
        public delegate void RedoDelegate(object param);

        private ExecuteDelegate _exec;
        private UndoDelegate _undo;
        private RedoDelegate _redo;
        private object _param;

        /// <param name="param">Parameter for Action</param>
        /// <param name="execute">Execution Action</param>
        /// <param name="undo">Undo Action</param>
        public UndoRedoCommand(object param, ExecuteDelegate execute, UndoDelegate undo, RedoDelegate redo)
        {
            _param = param;
            _exec = execute;
            _undo = undo;
            _redo = redo;
        }

        /// <summary>
        /// Execute our command using the given data points.
        /// </summary>
        public void Execute()
        {
            if (this._exec != null)
                this._exec(_param);
        }

        /// <summary>
        /// Undo the command using the recorded data.
        /// </summary>
        public void Undo()
        {
            if (this._undo != null)
                this._undo(_param);
        }

        /// <summary>
        /// Redo<see cref="UndoRedoCommand"/>
        /// </summary>
        public void Redo()
        {
            if(this._redo != null)
                this._redo(_param);
        }

        /// <summary>
        /// Can Execute Status
        /// </summary>
        public bool CanExecute
        {
            get { return this._exec != null; }
        }

        /// <summary>
        /// Can Undo Status
        /// </summary>
        public bool CanUndo
        {
            get { return this._undo != null; }
        }

        public bool CanRedo
        {
            get { return this._redo != null; }
        }
    }

    /// <summary>
    /// Stores up to a maximum amount of UndoRedoCommands to allow users to go back through a history of changes
    /// </summary>
    class UndoRedoCommandStack
    {
        private class CappedStack<T>
        {
            private T[] _buffer;
            private int _start;
            private int _count;

            public CappedStack(int cap)
            {
                if (cap <= 0)
                    throw new ArgumentOutOfRangeException("cap must be >= 0");
                // Caps size at 100; the first check rejects zero or less even though its message
                // says ">= 0".
                if (cap > 100) //short circute just incase this cap to infinite...
                    throw new ArgumentOutOfRangeException("cap > 100?! Really?! ...be reasonable.");
                this._buffer = new T[cap];
                this._start = 0;
                this._count = 0;
            }

            public void Push(T item)
            {
                // Ring buffer: the slot after the newest item. When full, the oldest item is
                // overwritten and start moves on. Example: cap 3, pushes A to D gives start 1 and
                // count 3, holding B, C, D.
                this._buffer[(this._start + this._count) % this._buffer.Length] = item;
                this._count++;
                if (this._count > this._buffer.Length)
                {
                    this._start += this._count - this._buffer.Length;
                    this._count = this._buffer.Length;
                }
            }

            /// <summary>
            /// Pop on an empty stack throws; callers check Count first.
            /// </summary>
            public T Pop()
            {
                if (this._count <= 0)
                    throw new Exception("stack is empty");

                this._count--;
                return this._buffer[(this._start + this._count) % this._buffer.Length];
            }

            /// <summary>
            /// Peek does no empty check; with count 0 the index becomes start-1, which is -1 on a
            /// fresh stack and throws.
            /// </summary>
            public T Peek()
            {
                return this._buffer[(this._start + (this._count - 1)) % this._buffer.Length];
            }

            public int Count
            {
                get { return this._count; }
            }

            public void Clear()
            {
                this._start = 0;
                this._count = 0;
                for(int i = 0; i < this._buffer.Length; i ++)
                {
                    this._buffer[i] = default(T);
                }

            }
        }

        private CappedStack<UndoRedoCommand> _undoStack;
        private CappedStack<UndoRedoCommand> _redoStack;
        private int MAX = 50;

        /// <summary>
        /// Event Handler.
        /// </summary>
        public event EventHandler UndoRedoChanged;

        public UndoRedoCommandStack()
        {
            this._undoStack = new CappedStack<UndoRedoCommand>(MAX);
            this._redoStack = new CappedStack<UndoRedoCommand>(MAX);
        }

        public UndoRedoCommandStack(int limit)
        {
            this._undoStack = new CappedStack<UndoRedoCommand>(limit);
            this._redoStack = new CappedStack<UndoRedoCommand>(limit);
        }

        /// <summary>
        /// Only commands that can be both executed and undone go on the undo stack. Any execute
        /// clears the redo history.
        /// </summary>
        public void Execute(UndoRedoCommand command)
        {
            bool changed = false;
            
            //check if the command has an undo method, in which case we want to 
            //track this action to be undone. Still execute the command even if we 
            //can't undo it.
            //Either which way, if the redo stack has anything in it, we need to clear it because 
            //we are going down a different path and trying to redo anything now would be inconsistent.
            if (command.CanExecute && command.CanUndo)
            {
                this._undoStack.Push(command);
                changed = true;
            }

            if (command.CanExecute)
                command.Execute();

            int redoStackCount = this._redoStack.Count;
            this._redoStack.Clear();
            changed = changed || (this._redoStack.Count != redoStackCount) ;
            
            if(changed)
                RaiseUndoRedoChanged();
        }

        public void Undo()
        {
            if (this._undoStack.Count > 0)
            {
                var undoCommand = this._undoStack.Pop();
                undoCommand.Undo();
                // Undone commands move to redo; pushing past the cap silently drops the oldest
                // entry.
                this._redoStack.Push(undoCommand);
                RaiseUndoRedoChanged();
            }
        }

        public void Redo()
        {
            if (this._redoStack.Count > 0)
            {
                var redoCommand = this._redoStack.Pop();
                if (redoCommand.CanRedo)
                    redoCommand.Redo();
                else
                    redoCommand.Execute();
                this._undoStack.Push(redoCommand);
                RaiseUndoRedoChanged();
            }
        }


        public bool CanUndo
        {
            get { return this._undoStack.Count > 0; }
        }


        public bool CanRedo
        {
            get { return this._redoStack.Count > 0; }
        }

        private void RaiseUndoRedoChanged()
        {
            UndoRedoChanged?.Invoke(this, EventArgs.Empty);
        }


    }
}
