/*
 * Describes a scored time window on a chart channel, with an optional baseline window and an error
 * code. Times given in milliseconds are turned into sample indices in the constructor. Attaching a
 * ChannelCanvas subscribes to its PropertyChanged so that Min and Max are recomputed from that
 * channel whenever its Count changes. Every property setter raises PropertyChanged. Subclasses
 * differ only in IsTriangle and in which constructor arguments they pass on.
 */
using System;
using System.Linq;
using System.ComponentModel;

namespace WpfChart
{
    public abstract class ScoreWindowVisualBase : INotifyPropertyChanged
    {
        #region Members
        private ChannelCanvas _channel;
        private double _freq;
        private int _startTime;
        private int _startIndex;
        private int _endTime;
        private int _endIndex;
        private int _baseLineStartTime;
        private int _baseLineStartIndex;
        private int _baseLineEndTime;
        private int _baseLineEndIndex;
        private double _score;

        private double _min;
        private double _max;

        private bool _isSelected;

        public ScoreWindowVisualBase(int starttime, int endtime, double freq, double score, int baselineStartTime, int baselineEndTime, int errorCode)
        {
            _freq = freq;
            ErrorCode = errorCode;


            // Baseline times are stored before HasBaseline is read below, because HasBaseline is
            // computed from them.
            BaseLineStartTime = baselineStartTime;
            BaseLineEndTime = baselineEndTime;
            StartTime = starttime;
            EndTime = endtime;

            //Initialize indices from the time measures
            StartIndex = (int)(StartTime * 60.0 / 1000.0);
            // Times are milliseconds and indices assume 60 samples per second, truncated toward
            // zero: an EndTime of 2510 gives 150.6, stored as 150; StartIndex above follows the
            // same rule.
            EndIndex = (int)(EndTime * 60.0 / 1000.0);

            if(HasBaseline)
            {
                BaseLineStartIndex = (int)(BaseLineStartTime * 60.0 / 1000.0);
                BaseLineEndIndex = (int)(BaseLineEndTime * 60.0 / 1000.0);
            }
            else
            {
                // -1 marks a missing baseline, matching the -1 baseline times that make
                // HasBaseline false.
                BaseLineStartIndex = -1;
                BaseLineEndIndex = -1;
            }

            Score = score;
        }

        /// <summary>
        /// Defaults to no baseline (-1, -1) and ErrorCode 0, meaning no error.
        /// </summary>
        public ScoreWindowVisualBase(int starttime, int endtime, double freq, double score)
            : this(starttime, endtime, freq, score, -1, -1, 0)
        { }

        public abstract bool IsTriangle { get; }

        /// <summary>
        /// Zero if no error
        /// </summary>
        public int ErrorCode { get; private set; }

        public int StartTime { get { return _startTime; } private set { _startTime = value; SafeRaiseEvent("StartTime"); } }

        public int StartIndex { get { return _startIndex; } private set { _startIndex = value; SafeRaiseEvent("StartIndex"); }}

        public int EndTime { get { return _endTime; } private set { _endTime = value; SafeRaiseEvent("EndTime"); } }

        public int EndIndex { get { return _endIndex; } private set { _endIndex = value; SafeRaiseEvent("EndIndex"); } }

        public int BaseLineStartTime { get { return _baseLineStartTime; } private set { _baseLineStartTime = value; SafeRaiseEvent("BaseLineStartTime"); } }

        public int BaseLineStartIndex { get { return _baseLineStartIndex; } private set { _baseLineStartIndex = value; SafeRaiseEvent("BaseLineStartIndex"); } }

        public int BaseLineEndTime { get { return _baseLineEndTime; } private set { _baseLineEndTime = value; SafeRaiseEvent("BaseLineEndTime"); } }

        public int BaseLineEndIndex { get { return _baseLineEndIndex; } private set { _baseLineEndIndex = value; SafeRaiseEvent("BaseLineEndIndex"); } }


        public bool HasBaseline
        {
            get
            {
                // False if either baseline time is -1, so a window with only one baseline bound
                // counts as having none.
                return _baseLineStartTime != -1 && _baseLineEndTime != -1;
            }
        }

        public double Score { get { return _score; } set { _score = value; SafeRaiseEvent("Score"); } }

        public void RecalculateMinMax()
        {
            if(_channel == null)
            {
                // With no channel the range is widened to the full double range; with a channel
                // that has no data, Min and Max keep their previous values.
                Min = double.MinValue;
                Max = double.MaxValue;
            }
            else if(_channel.Count > 0)
            {
                // Takes metrics over the window's own sample range, StartIndex to EndIndex.
                ChannelMetrics metrics = Channel.GetLocalMetrics(StartIndex, EndIndex, 0);
                // Orders the pair so that Min never exceeds Max; if the metrics arrive reversed,
                // e.g. Min 5 and Max 2, they are stored as 2 and 5.
                if(metrics.Min < metrics.Max)
                {
                    Min = metrics.Min;
                    Max = metrics.Max;
                }
                else
                {
                    Min = metrics.Max;
                    Max = metrics.Min;
                }
            }
        }

        public double Min { get { return _min; } set { _min = value; SafeRaiseEvent("Min"); } }
        public double Max { get { return _max; } set { _max = value; SafeRaiseEvent("Max"); } }

        public ChannelCanvas Channel
        {
            get
            {
                return _channel;
            }
            set
            {
                // Unhooking the old channel first keeps at most one subscription alive, even when
                // the same channel is assigned again.
                if(_channel != null)
                {
                    _channel.PropertyChanged -= channel_PropertyChanged;
                }

                _channel = value;

                if(_channel != null)
                {
                    _channel.PropertyChanged += channel_PropertyChanged;
                }

                //Update the values
                RecalculateMinMax();
            }
        }

        private void channel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change in the channel's Count triggers a recomputation; other channel
            // property changes are ignored.
            if (e.PropertyName == "Count")
            {
                RecalculateMinMax();
            }
        }

        public bool IsSelected { get { return _isSelected; } 
            // Only code inside this assembly can change selection, while anyone can bind to it.
            internal set 
            { 
                _isSelected = value; 
                SafeRaiseEvent("IsSelected"); 
            } }

        private void SafeRaiseEvent(string propertyName)
        {
            try
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            catch (System.NullReferenceException nre_exc)
            {
                // As with the annotation helper, only a NullReferenceException thrown directly
                // here is swallowed; one from a handler is rethrown.
                if (nre_exc.TargetSite != System.Reflection.MethodBase.GetCurrentMethod())
                    throw;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }

    public class RectangleScoreWindowVisual : ScoreWindowVisualBase
    {
        /// <summary>
        /// The only subclass that can carry a baseline; ErrorCode is always 0.
        /// </summary>
        public RectangleScoreWindowVisual(int starttime, int endtime, double freq, double score, int baselineStartTime, int baselineEndtime)
            :base(starttime, endtime, freq, score, baselineStartTime, baselineEndtime, 0)
        { }

        public RectangleScoreWindowVisual(int starttime, int endtime, double freq, double score)
            : base(starttime, endtime, freq, score)
        { }

        public override bool IsTriangle
        {
            get { return false; }
        }
    }

    public class TriangleScoreWindowVisual : ScoreWindowVisualBase
    {
        public TriangleScoreWindowVisual(int starttime, int endtime, double freq, double score)
            : base(starttime, endtime, freq, score)
        { }

        public override bool IsTriangle
        {
            get { return true; }
        }
    }

    public class ErrorScoreWindowVisual : ScoreWindowVisualBase
    {
        /// <summary>
        /// Never has a baseline; the error code is kept so a caller can tell a failed window from a
        /// scored one.
        /// </summary>
        public ErrorScoreWindowVisual(int starttime, int endtime, double freq, double score, int errorCode)
            : base(starttime, endtime, freq, score, -1, -1, errorCode)
        { }

        public override bool IsTriangle
        {
            get { return true; }
        }
    }
}
