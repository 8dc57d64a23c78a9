/*
 * A disposable device command with input and output CommandCode values, read through a callback
 * and sent with Write.
 */
using System;

namespace Prinonia.Polygraph
{
    public interface IPolygraphCommand : IDisposable
    {
        CommandCode InputCode { get; }

        CommandCode OutCode { get; }

        void Read(ICommandReadCallback callback);

        void Write();
    }
}
