/*
 * Subscribes to an input source's tracer to keep the latest value, a running minimum and maximum,
 * the range, a decaying average and a display format suited to that range. The subscription stays
 * in place while the tracer is enabled or the provider is primary. IsTracing records whether the
 * delegate is attached, so it is never added twice. Readers and the tracer callback share state
 * through one lock.
 */
using Prinonia.Polygraph.Inputs;
using System;
using System.Windows;
using System.Windows.Controls;

namespace CPSProUI.Providers
{
    public class InputSourceTraceProvider
    {
        private InputSource.DataTracer _traceDelegate;

        private double _maxValue;
        private double _averageValue;
        private bool _isPrimary;
        private TextBlock _textBlock;
        private object _lock = new object();

        public InputSourceTraceProvider(InputSource source)
        {
            Source = source;

            ResetValues();

            IsEnabled = false;
            IsTracing = false;
            IsPrimary = false;
            
            // Created once and reused for every subscribe and unsubscribe.
            _traceDelegate = new InputSource.DataTracer(DataTracerDelegate);
        }

        public double Value { get; private set; }

        public double MinValue { get; private set; }

        public double MaxValue 
        {
            get
            {
                double maxValue = 0.0;
                lock (_lock)
                {
                    maxValue = _maxValue;
                }
                return maxValue; 
            }
            private set
            {
                _maxValue = value;
            }
        }

        public double Range { get; private set; }

        public string ValueFormatString { get; private set; }

        public double Average
        {
            get { return _averageValue; }
        }

        public InputSource Source { get; private set; }

        public void ResetValues()
        {
            lock (_lock)
            {
                // Infinite starting bounds make the first traced value become both the minimum and
                // the maximum.
                Value = double.NaN;
                MinValue = double.PositiveInfinity;
                MaxValue = double.NegativeInfinity;
                Range = 0.0;
                _averageValue = 0.0;

                ValueFormatString = "0.00000";
            }
        }

        public bool IsEnabled { get; private set; }

        public bool IsTracing { get; private set; }

        public bool IsPrimary
        {
            get
            {
                return _isPrimary;
            }
            set
            {
                // Clearing primary detaches only when the tracer is not also enabled, mirroring
                // DisableTracer, which keeps the subscription while primary.
                if (value != _isPrimary)
                {
                    _isPrimary = value;
                    if (IsPrimary)
                    {
                        if (!IsTracing)
                        {
                            Source.Tracer += _traceDelegate;
                            IsTracing = true;
                        }
                    }
                    else
                    {
                        if (!IsEnabled)
                        {
                            Source.Tracer -= _traceDelegate;
                            IsTracing = false;
                        }
                    }
                }
            }
        }

        public void EnableTracer()
        {
            if (!IsTracing)
            {
                Source.Tracer += _traceDelegate;
                IsTracing = true;
            }

            IsEnabled = true;
        }

        public void DisableTracer()
        {
            if (IsTracing && !IsPrimary)
            {
                Source.Tracer -= _traceDelegate;
                IsTracing = false;
            }

            IsEnabled = false;
        }

        public TextBlock TextBlock
        {
            get { return _textBlock; }
            set { _textBlock = value; }
        }

        private void DataTracerDelegate(InputSource s, double valueIn, double valueOut)
        {
            lock (_lock)
            {
                Value = valueOut;
                if (MinValue > valueOut)
                {
                    MinValue = valueOut;
                }

                if (MaxValue < valueOut)
                {
                    // The MaxValue getter takes _lock again, which works because a C# lock is
                    // re-entrant on the same thread.
                    MaxValue = valueOut;
                }

                double range = MaxValue - MinValue;

                if (range != Range)
                {
                    // Picks decimals from the range's order of magnitude: 250 gives dec 2 and
                    // "{0:0.0}", 5 gives dec 0 and two decimals, and 0.05 gives dec -2 and four
                    // decimals. Anything from dec -4 down gets six decimals.
                    int dec = (int)Math.Floor(Math.Log10(range));

                    if (dec > 1)
                    {
                        ValueFormatString = "{0:0.0}";
                    }
                    else if (dec > -4)
                    {
                        ValueFormatString = "{0:0." + new string('0', Math.Abs(dec - 1) + 1) + "}";
                    }
                    else
                    {
                        ValueFormatString = "{0:0.000000}";
                    }

                    Range = range;
                }

                // Each value is averaged with the previous result, so recent samples weigh most:
                // starting from 0, values 4 then 8 give 2 then 5.
                _averageValue = (_averageValue + valueOut) / 2;
            }
        }
    }
}
