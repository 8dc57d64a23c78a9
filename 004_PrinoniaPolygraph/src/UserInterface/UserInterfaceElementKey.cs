using System;
using System.Runtime.CompilerServices;

namespace Prinonia.Polygraph.UserInterface
{
    /// <summary>
    /// Represents the key for an element on the user interface.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{" + nameof(DebuggerDisplay) + ",nq}")]
    public abstract class UserInterfaceElementKey : IComparable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserInterfaceElementKey"/> class using the specified template identifier and name.
        /// </summary>
        /// <param name="id">Specifies the unique template identifier.</param>
        /// <param name="name">Specifies the name of the key.</param>
        public UserInterfaceElementKey(int id, string name)
        {
            Id = id;
            Name = name;
        }

        /// <summary>
        /// Returns the unique identifier for the key.
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// Returns the name of the key.
        /// </summary>
        public string Name { get; }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// The debugger shows this string together with the id in hex. Example: id 10 is shown as
        /// 0x0A.
        /// </summary>
        private string DebuggerDisplay => string.Format("{0} (TextElement 0x{1:X2}", Name, Id);

        /// <inheritdoc />
        public static bool operator ==(UserInterfaceElementKey left, UserInterfaceElementKey right)
        {
            //first might be null
            if (ReferenceEquals(left, null))
                return ReferenceEquals(right, null);

            return left.Equals(right);
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(UserInterfaceElementKey left, UserInterfaceElementKey right)
        {
            return !(left == right);
        }

        /// <inheritdoc/>
        public static bool operator ==(UserInterfaceElementKey left, int right)
        {
            // Compares the Id of the key with the int. A null key is never equal to any int.
            return left is object && left.Id == right;
        }

        /// <inheritdoc />
        public static bool operator !=(UserInterfaceElementKey left, int right)
        {
            return !(left == right);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (!(obj is UserInterfaceElementKey other))
                return false;

            // Keys of different concrete types are never equal even when their Id is the same.
            // GetHashCode uses only Id, which is consistent with this.
            var sameType = GetType().Equals(obj.GetType());
            var sameId = Id.Equals(other.Id);

            return sameType && sameId;
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int CompareTo(object other)
        {
            // Throws if other is not a key. A null other throws as well.
            return Id.CompareTo(((UserInterfaceElementKey) other).Id);
        }
    }
}
