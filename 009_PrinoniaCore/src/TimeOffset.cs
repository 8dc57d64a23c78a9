using System;

namespace Prinonia.Core
{
	/// <summary>
	/// Specifies an offset from a relative point.
	/// </summary>
	public struct TimeOffset
		:
		IEquatable<TimeOffset>
	{
		/// <summary>
		/// Offset that can be used to represent an unspecified TimeOffset.
		/// </summary>
		public static readonly TimeOffset Unspecified = new TimeOffset(TimeSpan.Zero, TimeOffsetKind.Unspecified) { IsUnspecified = true };

		/// <summary>
		/// Offset that can be used to reference the beginning of the data.
		/// </summary>
		public static readonly TimeOffset Beginning = new TimeOffset(TimeSpan.Zero, TimeOffsetKind.Beginning) { IsBeginning = true };

		/// <summary>
		/// Offset that can be used to reference the end of the data.
		/// </summary>
		public static readonly TimeOffset End = new TimeOffset(TimeSpan.Zero, TimeOffsetKind.End) { IsEnd = true };

		/// <summary>
		/// Gets a value indicating whether this instance is any unspecified TimeOffset. 
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is an unspecified TimeOffset, otherwise <c>false</c>.
		/// </value>
		public bool IsUnspecified { get; private set; }

		/// <summary>
		/// Gets a value indicating whether this instance refers to the beginning of the data.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance refers to the beginning of the data, otherwise <c>false</c>.
		/// </value>
		public bool IsBeginning { get; private set; }

		/// <summary>
		/// Gets a value indicating whether this instance refers to the end of the data.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance refers to the end of the data, otherwise <c>false</c>.
		/// </value>
		public bool IsEnd { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="TimeOffset"/> class.
		/// </summary>
		/// <param name="offset">The offset.</param>
		/// <param name="relativeTo">The relative point the offset is from.</param>
		public TimeOffset(TimeSpan offset, TimeOffsetKind relativeTo)
			: this()
		{
			// The constructor always clears the three marker flags, so only the static
			// Unspecified, Beginning and End fields carry them; FromBeggining(TimeSpan.Zero)
			// builds an ordinary offset rather than Beginning.
			this.Offset = offset;
			this.RelativeTo = relativeTo;
			this.IsUnspecified = false;
			this.IsBeginning = false;
			this.IsEnd = false;
		}

		/// <summary>
		/// Gets the offset.
		/// </summary>
		/// <value>
		/// The offset.
		/// </value>
		public TimeSpan Offset { get; private set; }

		/// <summary>
		/// Gets the relative point the offset is from.
		/// </summary>
		/// <value>
		/// The relative point.
		/// </value>
		public TimeOffsetKind RelativeTo { get; private set; }

		/// <summary>
		/// Create a new TimeOffset relative to the beginning of the data.
		/// </summary>
		/// <param name="offset">The offset from the beginning.</param>
		/// <returns>The new TimeOffset.</returns>
		public static TimeOffset FromBeggining(TimeSpan offset)
		{
			// The offset is stored as given; nothing here rejects a negative TimeSpan.
			return new TimeOffset(offset, TimeOffsetKind.Beginning);
		}

		/// <summary>
		/// Create a new TimeOffset relative to the beginning of the data.
		/// </summary>
		/// <param name="offset">The offset from the beginning in ms.</param>
		/// <returns>The new TimeOffset.</returns>
		public static TimeOffset MillisecondsFromBeginning(double milliseconds)
		{
			return new TimeOffset(TimeSpan.FromMilliseconds(milliseconds), TimeOffsetKind.Beginning);
		}

		/// <summary>
		/// Create a new TimeOffset relative to the beginning of the data.
		/// </summary>
		/// <param name="offset">The offset from the beginning in s.</param>
		/// <returns>The new TimeOffset.</returns>
		public static TimeOffset SecondsFromBeginning(double seconds)
		{
			return new TimeOffset(TimeSpan.FromSeconds(seconds), TimeOffsetKind.Beginning);
		}

		/// <summary>
		/// Create a new TimeOffset relative to the beginning of the data.
		/// </summary>
		/// <param name="offset">The offset from the beginning in minutes.</param>
		/// <returns>The new TimeOffset.</returns>
		public static TimeOffset MinutesFromBeginning(double minutes)
		{
			return new TimeOffset(TimeSpan.FromMinutes(minutes), TimeOffsetKind.Beginning);
		}

		/// <summary>
		/// Create a new TimeOffset relative to the beginning of the data.
		/// </summary>
		/// <param name="offset">The offset from the beginning in hours.</param>
		/// <returns>The new TimeOffset.</returns>
		public static TimeOffset HoursFromBeginning(double hours)
		{
			return new TimeOffset(TimeSpan.FromHours(hours), TimeOffsetKind.Beginning);
		}

		/// <summary>
		/// Create a new TimeOffset relative to the end of the data.
		/// </summary>
		/// <param name="offset">The offset from the end.</param>
		/// <returns>The new TimeOffset.</returns>
		public static TimeOffset FromEnd(TimeSpan offset)
		{
			return new TimeOffset(offset, TimeOffsetKind.End);
		}

		/// <summary>
		/// Create a new TimeOffset relative to the end of the data.
		/// </summary>
		/// <param name="offset">The offset from the end in ms.</param>
		/// <returns>The new TimeOffset.</returns>
		public static TimeOffset MillisecondsFromEnd(double milliseconds)
		{
			return new TimeOffset(TimeSpan.FromMilliseconds(milliseconds), TimeOffsetKind.End);
		}

		/// <summary>
		/// Create a new TimeOffset relative to the end of the data.
		/// </summary>
		/// <param name="offset">The offset from the end in s.</param>
		/// <returns>The new TimeOffset.</returns>
		public static TimeOffset SecondsFromEnd(double seconds)
		{
			return new TimeOffset(TimeSpan.FromSeconds(seconds), TimeOffsetKind.End);
		}

		/// <summary>
		/// Create a new TimeOffset relative to the end of the data.
		/// </summary>
		/// <param name="offset">The offset from the end in minutes.</param>
		/// <returns>The new TimeOffset.</returns>
		public static TimeOffset MinutesFromEnd(double minutes)
		{
			return new TimeOffset(TimeSpan.FromMinutes(minutes), TimeOffsetKind.End);
		}

		/// <summary>
		/// Create a new TimeOffset relative to the end of the data.
		/// </summary>
		/// <param name="offset">The offset from the end in hours.</param>
		/// <returns>The new TimeOffset.</returns>
		public static TimeOffset HoursFromEnd(double hours)
		{
			return new TimeOffset(TimeSpan.FromHours(hours), TimeOffsetKind.End);
		}

		/// <summary>
		/// Determines whether the specified object is equal to this instance.
		/// </summary>
		/// <param name="obj">The object to compare to this instance.</param>
		/// <returns>
		///   <c>true</c> if the specified object is equal to this instance, otherwise <c>false</c>.
		/// </returns>
		public override bool Equals(object obj)
		{
			// Boxed values of any other type, and null, compare unequal.
			if (!(obj is TimeOffset))
				return false;
			return Equals(this, (TimeOffset)obj);
		}

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>
		/// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
		/// </returns>
		public override int GetHashCode()
		{
			// Each marker gets a fixed hash so all copies of a marker agree, whatever Offset they
			// hold.
			if (IsUnspecified)
				return 0;
			if (IsBeginning)
				return int.MinValue;
			if (IsEnd)
				return int.MaxValue;
			// Two offsets that Equals treats as equal hash alike only when neither is a marker,
			// because Equals then compares Offset and RelativeTo exactly.
			return (this.Offset.GetHashCode() ^ this.RelativeTo.GetHashCode());
		}

		/// <summary>
		/// Indicates whether the current object is equal to another object of the same type.
		/// </summary>
		/// <param name="other">An object to compare with this object.</param>
		/// <returns>
		/// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
		/// </returns>
		public bool Equals(TimeOffset other)
		{
			return Equals(this, other);
		}

		/// <summary>
		/// Indicates whether the specified offsets are equal.
		/// </summary>
		/// <param name="t1">The first offset.</param>
		/// <param name="t2">The second offset.</param>
		/// <returns></returns>
		public static bool Equals(TimeOffset t1, TimeOffset t2)
		{
			// The Unspecified marker equals only another Unspecified marker and nothing else.
			if (t1.IsUnspecified && t2.IsUnspecified)
				return true;
			if (t1.IsUnspecified)
				return false;
			if (t2.IsUnspecified)
				return false;

			// Two Beginning markers, or two End markers, are equal by the flag alone.
			if ((t1.IsBeginning && t2.IsBeginning) || (t1.IsEnd && t2.IsEnd))
				return true;
			// An offset built with TimeOffsetKind.Unspecified but without the marker flag never
			// equals anything, itself included.
			if (t1.RelativeTo == TimeOffsetKind.Unspecified || t2.RelativeTo == TimeOffsetKind.Unspecified)
				return false;
			// Beginning and FromBeggining(TimeSpan.Zero) compare equal here, since both hold zero
			// from the beginning, yet they hash differently.
			return t1.Offset == t2.Offset && t1.RelativeTo == t2.RelativeTo;
		}

		/// <summary>
		/// Indicates whether the specified offsets are not equal.
		/// </summary>
		/// <param name="t1">The first offset.</param>
		/// <param name="t2">The second offset.</param>
		/// <returns></returns>
		public static bool NotEquals(TimeOffset t1, TimeOffset t2)
		{
			// NotEquals mirrors Equals step by step rather than negating it, so every branch here
			// must be kept in step with Equals.
			if (t1.IsUnspecified && t2.IsUnspecified)
				return false;
			if (t1.IsUnspecified)
				return true;
			if (t2.IsUnspecified)
				return true;

			if ((t1.IsBeginning && t2.IsBeginning) || (t1.IsEnd && t2.IsEnd))
				return false;
			// For a non-marker offset of kind Unspecified this returns false while Equals also
			// returns false, so == and != can both be false for the same pair.
			if (t1.RelativeTo == TimeOffsetKind.Unspecified || t2.RelativeTo == TimeOffsetKind.Unspecified)
				return false;
			return t1.Offset != t2.Offset || t1.RelativeTo != t2.RelativeTo;
		}

		/// <summary>
		/// Implements the operator ==.
		/// </summary>
		/// <param name="t1">The t1.</param>
		/// <param name="t2">The t2.</param>
		/// <returns>The result of the operator.</returns>
		public static bool operator ==(TimeOffset t1, TimeOffset t2)
		{
			return Equals(t1, t2);
		}

		/// <summary>
		/// Implements the operator !=.
		/// </summary>
		/// <param name="t1">The t1.</param>
		/// <param name="t2">The t2.</param>
		/// <returns>The result of the operator.</returns>
		public static bool operator !=(TimeOffset t1, TimeOffset t2)
		{
			return NotEquals(t1, t2);
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			if (IsUnspecified)
				return "UNSPECIFIED";
			if (IsBeginning)
				return "BEGINNING";
			if (IsEnd)
				return "END";
			// For example, 90 seconds from the beginning prints as "[00:01:30 from Beginning]".
			return String.Format("[{0} from {1}]", Offset, RelativeTo);
		}
	}
}
