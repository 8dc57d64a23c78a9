/*
 * Represents a tagged range of data as an integer onset/offset pair with a ChannelEditType and an
 * enabled flag. Each property setter stores a new value only when it differs from the current one,
 * and then raises PropertyChanged with that property's name, so bound views refresh only on real
 * changes.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace WpfChart {
	/// <summary>
	/// Begin/end pair is a tagged range of data.
	/// </summary>
	public class ChannelEdit : INotifyPropertyChanged {
		private int mOnset;
		private int mOffset;
		private ChannelEditType mType;
		private bool mIsEnabled;


		/// <summary>
		/// Assigns the fields directly, so constructing an edit raises no PropertyChanged events.
		/// </summary>
		public ChannelEdit(int onset, int offset, ChannelEditType type, bool isEnabled) {
			mOnset = onset;
			mOffset = offset;
			mType = type;
			mIsEnabled = isEnabled;
		}


		public int Onset {
			get { return mOnset; }
			set {
				if (mOnset != value) {
					mOnset = value;
					// The event is null when no handler is attached, so it is only raised when
					// someone is listening.
					if (PropertyChanged != null)
						PropertyChanged(this, new PropertyChangedEventArgs("Onset"));
				}
			}
		}
		public int Offset {
			get { return mOffset; }
			set {
				if (mOffset != value) {
					mOffset = value;
					if (PropertyChanged != null)
						PropertyChanged(this, new PropertyChangedEventArgs("Offset"));
				}
			}
		}

		public ChannelEditType Type {
			get { return mType; }
			set {
				if (mType != value) {
					mType = value;
					if (PropertyChanged != null)
						PropertyChanged(this, new PropertyChangedEventArgs("Type"));
				}
			}
		}

		public bool IsEnabled {
			get { return mIsEnabled; }
			set {
				if (mIsEnabled != value) {
					mIsEnabled = value;
					if (PropertyChanged != null)
						PropertyChanged(this, new PropertyChangedEventArgs("IsEnabled"));
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
