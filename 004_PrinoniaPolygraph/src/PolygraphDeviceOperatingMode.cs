using System;
using System.Collections.Generic;

namespace Prinonia.Polygraph
{
    /// <summary>
    /// Enumerated type for mode of operation for a polygraph instrument
    /// </summary>
    public class PolygraphDeviceOperatingMode
    {
        /// <summary>
        /// Stores known values of this enumerated type
        /// </summary>
        private static readonly Dictionary<int, PolygraphDeviceOperatingMode> _modes = new Dictionary<int, PolygraphDeviceOperatingMode>();

        /// <summary>
        /// Unknown mode
        /// </summary>
        public static PolygraphDeviceOperatingMode Unknown = new PolygraphDeviceOperatingMode(-1, "Unknown");
        /// <summary>
        /// Idle mode
        /// </summary>
        public static PolygraphDeviceOperatingMode Idle = new PolygraphDeviceOperatingMode(0, "Idle");
        /// <summary>
        /// Collection mode
        /// </summary>
        public static PolygraphDeviceOperatingMode Collecting = new PolygraphDeviceOperatingMode(1, "Collecting");
        /// <summary>
        /// Streaming mode
        /// </summary>
        public static PolygraphDeviceOperatingMode Streaming = new PolygraphDeviceOperatingMode(2, "Streaming");
        /// <summary>
        /// Bootload mode
        /// </summary>
        public static PolygraphDeviceOperatingMode Boot = new PolygraphDeviceOperatingMode(0x80, "Bootloader");                
        /// <summary>
        /// Boot fail
        /// </summary>
        public static PolygraphDeviceOperatingMode BootFail = new PolygraphDeviceOperatingMode(0x81, "BootFail");

        /// <summary>
        /// Registers the modes.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="name">The name.</param>
        /// <exception cref="System.ArgumentException">Mode " + value.ToString() + " already registered</exception>
        private PolygraphDeviceOperatingMode(int value, string name)
        {
            // Each instance registers itself by value, so two static fields with the same value
            // make type initialization fail. The dictionary is declared above the static fields
            // because static initializers run in textual order and it must exist before the first
            // field is built.
            if (_modes.ContainsKey(value))
            {
                throw new ArgumentException("Mode " + value + " already registered");
            }

            _modes.Add(value, this);
            // Mode is the key in the registry, so it is never changed after construction.
            this.Mode = value;
            this.Name = name;
        }

        /// <summary>
        /// token value of this mode
        /// </summary>
        public int Mode { get; private set; }

        /// <summary>
        /// name assigned to this mode
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // The hash is the mode number, which stays consistent with Equals comparing only Mode.
            return this.Mode;
        }

        /// <summary>
        /// Determine if the specified <paramref name="obj" /> is equal to this <see cref="PolygraphDeviceOperatingMode" />.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Equality also accepts any IConvertible that converts to the same int. For example,
            // Collecting.Equals(1) is true, as is Collecting.Equals(1L).
            return (obj is PolygraphDeviceOperatingMode && ((PolygraphDeviceOperatingMode)obj).Mode == this.Mode) ||
                (obj is IConvertible && Convert.ToInt32(obj) == this.Mode);
        }

        /// <summary>
        /// Converts an instance of this type to an integer.
        /// </summary>
        /// <param name="m">The instance of this type to be converted.</param>
        /// <returns></returns>
        public static implicit operator int(PolygraphDeviceOperatingMode m)
        {
            // m must not be null, because m.Mode is read directly.
            return m.Mode;
        }

        /// <summary>
        /// Determines whether both instances of <see cref="PolygraphDeviceOperatingMode" /> are equal.
        /// </summary>
        /// <param name="left">The left instance.</param>
        /// <param name="right">The right instance.</param>
        /// <returns></returns>
        public static bool operator ==(PolygraphDeviceOperatingMode left, PolygraphDeviceOperatingMode right)
        {
            // Two nulls are equal, and a null is never equal to an instance.
            if(left is null)
            {
                return right is null;
            }
            return left.Equals(right);
        }

        /// <summary>
        /// Determines whether both instances of <see cref="PolygraphDeviceOperatingMode" /> are not equal.
        /// </summary>
        /// <param name="left">The left instance.</param>
        /// <param name="right">The right instance.</param>
        /// <returns></returns>
        public static bool operator !=(PolygraphDeviceOperatingMode left, PolygraphDeviceOperatingMode right)
        {
            if (left is null)
            {
                // This mirrors the null handling in operator ==: it returns true when exactly one
                // side is null.
                return right is object;
            }
            return !left.Equals(right);
        }

        /// <summary>
        /// Determines whether both instances of <see cref="PolygraphDeviceOperatingMode" /> are equal.
        /// </summary>
        /// <param name="left">The left instance.</param>
        /// <param name="right">The right integer.</param>
        /// <returns></returns>
        public static bool operator ==(PolygraphDeviceOperatingMode left, int right)
        {
            if(left is null)
            {
                // A null mode is never equal to any int, even -1.
                return false;
            }
            return left.Equals(right);
        }

        /// <summary>
        /// Determines whether both instances of <see cref="PolygraphDeviceOperatingMode" /> are not equal.
        /// </summary>
        /// <param name="left">The left instance.</param>
        /// <param name="right">The right integer.</param>
        /// <returns></returns>
        public static bool operator !=(PolygraphDeviceOperatingMode left, int right)
        {
            if (left is null)
            {
                // A null mode is unequal to every int, keeping != the negation of ==.
                return true;
            }
            return !left.Equals(right);
        }

        /// <summary>
        /// Converts an integer to an instance of <see cref="PolygraphDeviceOperatingMode" />.
        /// </summary>
        /// <param name="m">The integer value to be converted.</param>
        /// <returns></returns>
        public static explicit operator PolygraphDeviceOperatingMode(int m)
        {
            // Known values return the shared registered instance, so a cast of 1 yields the same
            // object as Collecting.
            if (_modes.ContainsKey(m))
            {
                return _modes[m];
            }

            // An unknown value is registered as a new instance with an empty name, so later casts
            // of the same value return that instance. Because the registry is a plain Dictionary
            // without a lock, this path is not synchronized.
            return new PolygraphDeviceOperatingMode(m, "");
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this <see cref="PolygraphDeviceOperatingMode" />.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The mode is formatted as hex with at least two digits. Boot gives "Bootloader(80)",
            // Unknown gives "Unknown(FFFFFFFF)" because -1 is shown in full, and an unnamed 0x42
            // gives "(42)".
            return this.Name + "(" + this.Mode.ToString("X2") + ")";
        }
    }
}
