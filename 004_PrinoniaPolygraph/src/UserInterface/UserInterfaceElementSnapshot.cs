using System;

namespace Prinonia.Polygraph.UserInterface
{
    /// <summary>
    /// Represents a snapshot of a user interface element at a point in time.
    /// </summary>
    /// <typeparam name="TElementKeyType">Specifies the type of the key used to identify the element.</typeparam>
    /// <typeparam name="TValueType">Specifies the underlying value type of the element.</typeparam>
    public class UserInterfaceElementSnapshot<TElementKeyType, TValueType>
    {
        /// <summary>
        /// Built once in the constructor from the key and value text. Equality and hashing both
        /// rely on it, so later changes inside Value do not change either.
        /// </summary>
        private readonly string _asString;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserInterfaceElementSnapshot{TElementKeyType,TValueType}"/> class, using the specified key and value.
        /// </summary>
        /// <param name="key">The key that uniquely identifies the element.</param>
        /// <param name="value">The value of the element during this snapshot.</param>
        public UserInterfaceElementSnapshot(TElementKeyType key, TValueType value)
        {
            Key = key;
            Value = value;
            _asString = Key + "=>" + Value;
        }

        /// <summary>
        /// Gets the key that uniquely identifies the element.
        /// </summary>
        public TElementKeyType Key { get; }

        /// <summary>
        /// Gets the value of the element during this snapshot.
        /// </summary>
        public TValueType Value { get; }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // Compared with regard to case, matching the case-sensitive hash.
            return obj is UserInterfaceElementSnapshot<TElementKeyType, TValueType> other
                   && string.Equals(_asString, other._asString, StringComparison.Ordinal);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return _asString.GetHashCode();
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return _asString;
        }
    }
}
