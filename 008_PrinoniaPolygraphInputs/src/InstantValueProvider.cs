/*
 * Passes each sample through unchanged and keeps the most recent one for Value, optionally
 * printing it to the console.
 */
using System;
using System.Threading;

namespace Prinonia.Polygraph.Inputs
{
    public class InstantValueProvider : InputSource, IValueProvider
    {
        private double m_instantValue;
        
        public InstantValueProvider(InputSource source) : base(source)
        { }

        public virtual double Value
        {
            get
            {
                return m_instantValue;
            }
        }

        public bool EnableDebugOutput
        {
            get;
            set;
        }

        protected override double AddDataPoint(double originalData)
        {
            // Interlocked.Exchange writes the 64-bit double atomically, so a reader on another
            // thread cannot see a half-written value.
            Interlocked.Exchange(ref m_instantValue, originalData);
            
            if (EnableDebugOutput)
                Console.WriteLine("IVP: d = {0:0.00}", originalData);

            return originalData;
        }

        protected override void OnReset()
        {
        }
    }
}
