/*
 * Records every sample in memory and, when given a stream or file path, also writes the samples in
 * batches as text lines with three decimals. AddDataPoint triggers a write once 10 unwritten
 * samples have built up; Flush writes whatever is pending, and Dispose flushes, closes the writer
 * and detaches from the source. GetAverage and GetStandardDeviation use the most recent samples
 * held in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Prinonia.Polygraph.Inputs
{
    public class SampleGrabber : InputSource, IDisposable
    {
        private List<double> _data;
        private double _lastData;

        private StreamWriter _streamWriter;
        private int _lastIndexToWrite;

        private static Stream OpenStream(string outputPath)
        {
            // A null path yields no stream, so only in-memory recording happens; FileMode.Create
            // overwrites an existing file.
            return outputPath != null
                ? File.Open(outputPath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite)
                : null;
        }

        public SampleGrabber(InputSource source, string outputPath)
            : this(source, OpenStream(outputPath))
        {
        }

        public SampleGrabber(InputSource source, Stream outputStream)
            : this(source, outputStream, 108000)
        {
            
        }

        public SampleGrabber(InputSource source, Stream outputStream, int maxDataPoints)
            : base(source)
        {
            // maxDataPoints only sets the list's initial capacity; further samples still grow the
            // list.
            _data = new List<double>(maxDataPoints);
            if (outputStream != null)
                _streamWriter = new StreamWriter(outputStream);
        }

        protected override double AddDataPoint(double originalData)
        {
            _data.Add(originalData);
            _lastData = originalData;
            Flush(10);

            return originalData;
        }

        public double GetAverage(int nSamples)
        {
            int sampleCount = _data.Count;

            // Averages the last min(count, nSamples) values; for example, data 1, 2, 3, 4 give 3.5
            // for nSamples 2 and 2.5 for nSamples 10. With no data or nSamples 0 it divides 0 by 0
            // and returns NaN.
            double sum = 0;
            for (int i = 0; i < Math.Min(sampleCount, nSamples); ++i)
            {
                sum += _data[sampleCount - i - 1];
            }

            return sum / Math.Min(sampleCount, nSamples);
        }

        public double GetStandardDeviation(int nSamples)
        {
            int sampleCount = _data.Count;

            double sum = 0;

            for (int i = 0; i < Math.Min(sampleCount, nSamples); ++i)
            {
                sum += _data[sampleCount - i - 1];
            }

            double avg = sum / Math.Min(sampleCount, nSamples);

            // The Math.Max in the return keeps a one-sample window from dividing by zero, so such
            // a window yields 0.
            double sqstdsum = 0;

            for (int i = 0; i < Math.Min(sampleCount, nSamples); ++i)
            {
                sqstdsum += (_data[sampleCount - i - 1] - avg) * (_data[sampleCount - i - 1] - avg);
            }

            // Divides by the number of samples used minus one.
            return Math.Sqrt(sqstdsum / Math.Max(1, Math.Min(sampleCount, nSamples) - 1));
        }

        protected override void OnReset()
        {
            _data.Clear();
            // Lines already written stay in the output, and samples after the reset are written
            // after them.
            _lastIndexToWrite = 0;
        }

        public void Serialize(Stream stream, char delimiter)
        {
            // Disposing this writer also closes the caller's stream; every value, including the
            // last one, is followed by the delimiter.
            using (var outs = new StreamWriter(stream))
            {
                foreach (double d in _data)
                {
                    outs.Write(d.ToString("0.000"));
                    outs.Write(delimiter);
                }
            }
        }

        public void Flush()
        {
            Flush(1);
        }

        public void Flush(int threshold)
        {
            // Tracks how far the stream has been written; OnReset clears the data and resets
            // this index.
            var newElements = _data.Count - _lastIndexToWrite;

            // A threshold of 1 from Flush() writes any pending samples, while 10 from AddDataPoint
            // batches them.
            if (_streamWriter != null && newElements >= threshold)
            {
                for (int i = 0; i < newElements; ++i)
                {
                    _streamWriter.Write(_data[_lastIndexToWrite + i].ToString("0.000"));
                    _streamWriter.Write("\n");
                }
                _lastIndexToWrite += newElements;
                _streamWriter.Flush();
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            if (_streamWriter != null)
            {
                Flush();
                _streamWriter.Dispose();
                _streamWriter = null;
            }

            // Detaching removes this node from its source, so no further samples arrive after the
            // writer is closed.
            if (PreviousSource != null)
                DetachFromSource(true);
        }
    }
}
