/*
 * Per-channel vertical transform that maps a signal value y to y * TotalGain + TotalOffset. Here
 * TotalGain = VerticalScaleFactor * UserGain and TotalOffset = (LaneOffset + UserOffset) *
 * VerticalScaleFactor. Each setter recomputes the totals that depend on it before raising
 * PropertyChanged for the changed input and every total it touched, so handlers read current
 * totals. A change within 0.001 of the current value is ignored and raises nothing.
 */
using System;
using System.Windows;
using System.ComponentModel;

namespace WpfChart
{
    public class SignalTransformations : ICloneable, INotifyPropertyChanged
    {
        public static readonly string UserGainPropertyName = "UserGain";
        public static readonly string UserOffsetPropertyName = "UserOffset";
        public static readonly string LaneOffsetPropertyName = "LaneOffset";
        public static readonly string VerticalScaleFactorPropertyName = "VerticalScaleFactor";
        public static readonly string TotalOffsetPropertyName = "TotalOffset";
        public static readonly string TotalGainPropertyName = "TotalGain";

        /// <summary>
        /// Shared argument objects, so every raise for a given property passes the same instance.
        /// </summary>
        public static PropertyChangedEventArgs VerticalScaleFactorPropertyChangedEventArgs = new PropertyChangedEventArgs(VerticalScaleFactorPropertyName);
        public static PropertyChangedEventArgs LaneOffsetPropertyChangedEventArgs = new PropertyChangedEventArgs(LaneOffsetPropertyName);
        public static PropertyChangedEventArgs UserGainPropertyChangedEventArgs = new PropertyChangedEventArgs(UserGainPropertyName);
        public static PropertyChangedEventArgs TotalGainPropertyChangedEventArgs = new PropertyChangedEventArgs(TotalGainPropertyName);
        public static PropertyChangedEventArgs UserOffsetPropertyChangedEventArgs = new PropertyChangedEventArgs(UserOffsetPropertyName);
        public static PropertyChangedEventArgs TotalOffsetPropertyChangedEventArgs = new PropertyChangedEventArgs(TotalOffsetPropertyName);

        /// <summary>
        /// Cached inputs and totals. The totals must be refreshed whenever an input they depend on
        /// changes.
        /// </summary>
        double _userOffset = 0.0;
        double _laneOffset = 0.0;
        double _totalOffset = 0.0;
        double _userGain = 1.0;
        double _verticalScaleFactor = 1.0;
        double _totalGain = 1.0;

        internal SignalTransformations(ChannelCanvas channel)
        {
            Channel = channel;
            // The fields already start at 1.0, so these assignments fall within the 0.001
            // tolerance and raise no events.
            UserGain = 1.0;
            VerticalScaleFactor = 1.0;
        }

        public ChannelCanvas Channel
        {
            get;
            private set;
        }

        /// <summary>
        /// Writes the fields directly, bypassing the tolerance check, and raises all four offset
        /// and gain events even if nothing changed. Lane offset and scale factor are kept.
        /// </summary>
        public void ResetUserGainAndOffset()
        {
            _userGain = 1.0;
            _userOffset = 0.0;

            _totalOffset = (_laneOffset + _userOffset) * _verticalScaleFactor;
            _totalGain = _verticalScaleFactor * _userGain;

            RaisePropertyChanged(UserOffsetPropertyChangedEventArgs);
            RaisePropertyChanged(UserGainPropertyChangedEventArgs);
            RaisePropertyChanged(TotalOffsetPropertyChangedEventArgs);
            RaisePropertyChanged(TotalGainPropertyChangedEventArgs);
        }

        public double UserGain
        {
            get => _userGain;

            set
            {
                // Zero or negative gains are ignored, which keeps TotalGain nonzero for
                // InverseTransform as long as the scale factor is nonzero.
                if (value > 0 && Math.Abs(_userGain - value) > 0.001)
                {
                    _userGain = value;
                    _totalGain = _verticalScaleFactor * _userGain;
                    RaisePropertyChanged(UserGainPropertyChangedEventArgs);
                    RaisePropertyChanged(TotalGainPropertyChangedEventArgs);
                }
            }
        }

        public double UserOffset
        {
            get => _userOffset;

            set
            {
                if (Math.Abs(_userOffset - value) > 0.001)
                {
                    _userOffset = value;
                    _totalOffset = (_laneOffset + _userOffset) * _verticalScaleFactor;
                    RaisePropertyChanged(UserOffsetPropertyChangedEventArgs);
                    RaisePropertyChanged(TotalOffsetPropertyChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Solves for the UserOffset that yields the requested total. With scale 2 and lane offset
        /// 10, a total of 30 gives 30 / 2 - 10 = 5. The UserOffset setter then recomputes
        /// TotalOffset and raises its events.
        /// </summary>
        internal void SetTotalOffset(double newTotalOffset)
        {
            UserOffset = (newTotalOffset / _verticalScaleFactor) - _laneOffset;
        }

        public double LaneOffset
        {
            get => _laneOffset;

            set
            {
                if (Math.Abs(_laneOffset - value) > 0.001)
                {
                    _laneOffset = value;
                    _totalOffset = (_laneOffset + _userOffset) * _verticalScaleFactor;
                    RaisePropertyChanged(LaneOffsetPropertyChangedEventArgs);
                    RaisePropertyChanged(TotalOffsetPropertyChangedEventArgs);
                }
            }
        }

        public double VerticalScaleFactor
        {
            get => _verticalScaleFactor;

            set
            {
                // A scale change rescales both totals, so it raises three events.
                if (Math.Abs(_verticalScaleFactor - value) > 0.001)
                {
                    _verticalScaleFactor = value;
                    _totalGain = _verticalScaleFactor * _userGain;
                    _totalOffset = (_laneOffset + _userOffset) * _verticalScaleFactor;
                    RaisePropertyChanged(VerticalScaleFactorPropertyChangedEventArgs);
                    RaisePropertyChanged(TotalGainPropertyChangedEventArgs);
                    RaisePropertyChanged(TotalOffsetPropertyChangedEventArgs);
                }
            }
        }

        public double TotalOffset => _totalOffset;

        public double TotalGain => _totalGain;

        /// <summary>
        /// X passes through unchanged; only Y is scaled and shifted.
        /// </summary>
        public Point Transform(Point p)
        {
            return new Point(p.X, p.Y * TotalGain + TotalOffset);
        }

        /// <summary>
        /// Scale 2, user gain 1.5, lane 10 and user offset 5 give TotalGain 3 and TotalOffset 30,
        /// so 4 maps to 42.
        /// </summary>
        public double Transform(double value)
        {
            return (value * TotalGain) + TotalOffset;
        }

        public Point InverseTransform(Point p)
        {
            return new Point(p.X, (p.Y - TotalOffset) / TotalGain);
        }

        /// <summary>
        /// Undoes Transform: with the totals above, (42 - 30) / 3 = 4.
        /// </summary>
        public double InverseTransform(double value)
        {
            return (value - TotalOffset) / TotalGain;
        }

        /// <summary>
        /// The copy shares the same Channel but starts with no PropertyChanged subscribers. Its
        /// constructor runs first, then the initializer overwrites every field.
        /// </summary>
        public object Clone()
        {
            return
                new SignalTransformations(Channel)
                {
                    _userGain = _userGain,
                    _userOffset = _userOffset,
                    _laneOffset = _laneOffset,
                    _totalOffset = _totalOffset,
                    _totalGain = _totalGain,
                    _verticalScaleFactor = _verticalScaleFactor
                };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Handlers run synchronously on the caller's thread, in subscription order.
        /// </summary>
        void RaisePropertyChanged(PropertyChangedEventArgs args)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, args);
        }
    }
}
