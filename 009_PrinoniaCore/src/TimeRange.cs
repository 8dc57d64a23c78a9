using System;

namespace Prinonia.Core
{
	/// <summary>
	/// Specifies a time range, indicating a start offset, end offset and
	/// frequency.
	/// </summary>
	public struct TimeRange : IEquatable<TimeRange>
	{
		/// <summary>
		/// Gets a range that can be used to represent an unspecified TimeRange.
		/// </summary>
		public static readonly TimeRange Unspecified = new TimeRange(TimeOffset.Unspecified, TimeOffset.Unspecified);

		/// <summary>
		/// Gets a range that can be used to represent the whole set of data.
		/// </summary>
		public static readonly TimeRange Whole = new TimeRange(TimeOffset.Beginning, TimeOffset.End);

		/// <summary>
		/// Initializes a new instance of the <see cref="TimeRange" /> class.
		/// </summary>
		/// <param name="start">The start of the time range.</param>
		/// <param name="end">The end of the time range.</param>
		/// <param name="frequency">The frequency.</param>
		public TimeRange(TimeOffset start, TimeOffset end, double frequency)
			: this()
		{
			// Start is not checked to come before End, nor is the frequency checked for sign.
			this.Start = start;
			this.End = end;
			this.Frequency = frequency;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TimeRange"/> class.
		/// </summary>
		/// <param name="start">The start of the time range.</param>
		/// <param name="end">The end of the time range.</param>
		public TimeRange(TimeOffset start, TimeOffset end)
			: this(start, end, double.NaN)
		{
		}

		/// <summary>
		/// Gets the start of the time range.
		/// </summary>
		/// <value>
		/// The start of the time range.
		/// </value>
		public TimeOffset Start { get; private set; }

		/// <summary>
		/// Gets the end of the time range.
		/// </summary>
		/// <value>
		/// The end of the time range.
		/// </value>
		public TimeOffset End { get; private set; }

		/// <summary>
		/// Gets the frequency.
		/// </summary>
		/// <value>
		/// The frequency.
		/// </value>
		public double Frequency { get; private set; }

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>
		/// A 32-bit signed integer that is the hash code for this instance.
		/// </returns>
		public override int GetHashCode()
		{
			// The multiplications are outside the unchecked block, so in a checked build a large
			// hash can overflow and throw.
			return ((((unchecked(17 * 23) + this.Frequency.GetHashCode()) * 23) + this.Start.GetHashCode()) * 23) + this.End.GetHashCode();
		}

		/// <summary>
		/// Implements the operator ==.
		/// </summary>
		/// <param name="t1">The t1.</param>
		/// <param name="t2">The t2.</param>
		/// <returns>The result of the operator.</returns>
		public static bool operator ==(TimeRange t1, TimeRange t2)
		{
			return Equals(t1, t2);
		}

		/// <summary>
		/// Implements the operator !=.
		/// </summary>
		/// <param name="t1">The t1.</param>
		/// <param name="t2">The t2.</param>
		/// <returns>The result of the operator.</returns>
		public static bool operator !=(TimeRange t1, TimeRange t2)
		{
			return !Equals(t1, t2);
		}

		/// <summary>
		/// Indicates whether the specified objects are equal or not.
		/// </summary>
		/// <param name="t1">The first value to compare.</param>
		/// <param name="t2">The second value to compare.</param>
		/// <returns>true if the values are equal; otherwise false.</returns>
		public static bool Equals(TimeRange t1, TimeRange t2)
		{
			// Frequencies are compared with NaN matching NaN, because NaN == NaN alone is false
			// and would make a range unequal to itself.
			return t1.Start == t2.Start && t1.End == t2.End && ((double.IsNaN(t1.Frequency) && double.IsNaN(t2.Frequency)) || t1.Frequency == t2.Frequency);
		}

		/// <summary>
		/// Indicates whether the current object is equal to another object of the same type.
		/// </summary>
		/// <param name="other">An object to compare with this object.</param>
		/// <returns>
		/// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
		/// </returns>
		public bool Equals(TimeRange other)
		{
			return Equals(this, other);
		}

		/// <summary>
		/// Indicates whether this instance and a specified <see cref="Object"/> represent the same 
		/// type and value.
		/// </summary>
		/// <param name="obj">The object to compare to this instance.</param>
		/// <returns>
		///   <c>true</c> if obj is <see cref="TimeRange"/> and its value is the same as this
		///   instance; otherwise, <c>false</c>.
		/// </returns>
		public override bool Equals(object obj)
		{
			if (!(obj is TimeRange))
				return false;
			return TimeRange.Equals(this, (TimeRange)obj);
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			// Only a range with both ends Unspecified prints as "(UNSPECIFIED)"; a
			// half-unspecified range prints both ends.
			if (this.Start == TimeOffset.Unspecified && this.End == TimeOffset.Unspecified)
				return "(UNSPECIFIED)";
			else if (double.IsNaN(this.Frequency))
				return string.Format("({0} -> {1})", Start, End);
			else
				return string.Format("({0} -> {1} @{2:0.00} Hz)", Start, End, Frequency);
		}
	}
}
