using System;
using System.Linq;
using System.Timers;

using NLog;

namespace Prinonia.Polygraph
{
    /// <summary>
    /// A command that only carries its outgoing code; Read, Write and Dispose do nothing.
    /// </summary>
    class EliteCommand : IPolygraphCommand, IDisposable
    {
        /// <summary>
        /// Only OutCode is assigned, so InputCode keeps its default value.
        /// </summary>
        public EliteCommand( CommandCode outCode )
        {
            this.OutCode = outCode;
        }

        /// <summary>
        /// Command Code (from CPS1) that a command object will travel by
        /// </summary>
        public CommandCode InputCode { get; private set; }

        /// <summary>
        /// Command Code (to send to CPS1) that a command object will travel by
        /// </summary>
        public CommandCode OutCode { get; private set; }
        
        /// <summary>
        /// The callback is never called.
        /// </summary>
        public void Read( ICommandReadCallback callback )
        {
        }

        public void Write()
        {
        }

        public void Dispose()
        {
        }
    }
}
