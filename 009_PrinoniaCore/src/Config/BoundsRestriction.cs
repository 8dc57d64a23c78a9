/*
 * Holds an inclusive range between two values of one comparable type, and tests whether a value
 * falls inside it; the value may also be given as a string.
 */
using System;
using System.Reflection;

namespace Prinonia.Core.Config
{
    public class BoundsRestriction
    {
        private readonly Type _boundsType;
        private readonly MethodInfo _parseMethodInfo;

        /// <summary>
        /// Min and max must have the exact same runtime type. The type's public static
        /// Parse(string) is looked up once here and is null when the type has none.
        /// </summary>
        public BoundsRestriction(IComparable min, IComparable max)
        {
            if (min.GetType() != max.GetType()) throw new ArgumentException("min and max must be the same type");
            Min = min;
            Max = max;
            _boundsType = min.GetType();
            _parseMethodInfo = _boundsType.GetMethod("Parse", new Type[] { typeof(string) });
        }

        public IComparable Min { get; }

        public IComparable Max { get; }

        public override bool Equals(object obj)
        {
            var other = obj as BoundsRestriction;
            if (other == null) return false;
            return other._boundsType == _boundsType &&
                other.Max.CompareTo(Max) == 0 &&
                other.Min.CompareTo(Min) == 0;
        }

        public override int GetHashCode()
        {
            return (Min.GetHashCode() >> 31) ^ Max.GetHashCode();
        }

        public override string ToString()
        {
            return "[" + Min?.ToString() + "," + Max?.ToString() + "]";
        }

        /// <summary>
        /// A string is first converted through the cached Parse method. With int bounds 1 and 10,
        /// the input "7" becomes 7 and passes; both ends are inclusive, so 10 passes and 11 fails.
        /// </summary>
        public bool IsInBounds(IComparable value)
        {
            if (value is string && _parseMethodInfo != null)
            {
                value = (IComparable)_parseMethodInfo.Invoke(null, new object[] { value });
            }
            return value.CompareTo(Max) <= 0 && value.CompareTo(Min) >= 0;
        }
    }
}
