using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Prinonia.Polygraph.UserInterface
{
    /// <summary>
    /// Represents the key for an element on the user interface.
    /// </summary>
    /// <typeparam name="TEnum">Specifies the concrete template type.</typeparam>
    public class UserInterfaceElementKeyEnum<TEnum> : UserInterfaceElementKey
        where TEnum : UserInterfaceElementKeyEnum<TEnum>
    {
        /// <summary>
        /// The keys are collected by reflection the first time one is looked up. ToDictionary
        /// throws if two keys share a Name.
        /// </summary>
        private static readonly Lazy<Dictionary<string, TEnum>> _fromName = new Lazy<Dictionary<string, TEnum>>(
            () =>
                GetAllOptions().ToDictionary(item => item.Name));

        /// <summary>
        /// Throws on the first lookup if two names differ only in case.
        /// </summary>
        private static readonly Lazy<Dictionary<string, TEnum>> _fromNameIgnoreCase = new Lazy
            <Dictionary<string, TEnum>>(
                                        () => GetAllOptions().ToDictionary(
                                                                           item => item.Name,
                                                                           StringComparer.OrdinalIgnoreCase));

        /// <summary>
        /// When ids are duplicated, the key whose name comes first alphabetically is kept, because
        /// GetAllOptions sorts by Name. Later keys with the same id can never be reached by value.
        /// </summary>
        private static readonly Lazy<Dictionary<int, TEnum>> _fromValue = new Lazy<Dictionary<int, TEnum>>(
            () =>
            {
                var dictionary = new Dictionary<int, TEnum>();
                foreach (var item in GetAllOptions())
                {
                    if (!dictionary.ContainsKey(item.Id))
                    {
                        dictionary.Add(item.Id, item);
                    }
                }

                return dictionary;
            });

        /// <summary>
        /// Gets a collection containing all possible keys.
        /// </summary>
        public static IReadOnlyCollection<TEnum> List => _fromName.Value.Values.ToList().AsReadOnly();

        /// <summary>
        /// Gets a collection containing all possible keys.
        /// </summary>
        private static IEnumerable<TEnum> GetAllOptions()
        {
            var type = typeof(TEnum);
            // Takes the public static fields of TEnum, including inherited ones, whose type can be
            // assigned to TEnum. Keys declared as properties are not found.
            return type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy)
                .Where(p => type.IsAssignableFrom(p.FieldType))
                .Select(pi => (TEnum) pi.GetValue(null))
                .ToList()
                .OrderBy(t => t.Name);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserInterfaceElementKeyEnum{TEnum}"/> class using the specified template identifier and name.
        /// </summary>
        /// <param name="id">Specifies the unique template identifier.</param>
        /// <param name="name">Specifies the name of the key.</param>
        protected UserInterfaceElementKeyEnum(int id, string name)
            : base(id, name)
        {
        }

        /// <summary>
        /// Gets an instance of the <see cref="TEnum"/> that is associated with the specified value.
        /// </summary>
        /// <param name="value">Specifies the value to use as a key.</param>
        /// <returns>An instance of the <see cref="TEnum"/> that is associated with the specified value.</returns>
        /// <exception cref="KeyNotFoundException">Thrown when no entry is found for the specified value.</exception>
        public static TEnum FromValue(int value)
        {
            if (!_fromValue.Value.TryGetValue(value, out TEnum item))
            {
                throw new KeyNotFoundException("No entry found for " + value);
            }

            return item;
        }

        /// <summary>
        /// Gets an instance of the <see cref="TEnum"/> that is associated with the specified name.
        /// </summary>
        /// <param name="name">Specifies the name of the key.</param>
        /// <param name="ignoreCase">Indicates whether the input string can be case sensitive.</param>
        /// <returns>An instance of the <see cref="TEnum"/> that is associated with the specified name.</returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="name"/> is null or <see cref="string.Empty"/>.</exception>
        /// <exception cref="KeyNotFoundException">Thrown when no entry is found for the specified name.</exception>
        public static TEnum FromName(string name, bool ignoreCase = false)
        {
            // ArgumentNullException is thrown for an empty string as well as for null.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            return ignoreCase
                ? FromName(_fromNameIgnoreCase.Value, name)
                : FromName(_fromName.Value, name);
        }

        private static TEnum FromName(Dictionary<string, TEnum> dictionary, string name)
        {
            if (!dictionary.TryGetValue(name, out var item))
            {
                throw new KeyNotFoundException("No entry found for " + name);
            }

            return item;
        }

        /// <summary>
        /// Converts an instance of a user interface element key to an integer.
        /// </summary>
        /// <param name="inst">Specifies the instance of the user interface element.</param>
        /// <returns>An integer that represents the instance.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator int(UserInterfaceElementKeyEnum<TEnum> inst)
        {
            // A null instance throws here.
            return inst.Id;
        }

        /// <summary>
        /// Converts an integer to an instance of a user interface element.
        /// </summary>
        /// <param name="value">Specifies the value to convert.</param>
        /// <returns>An instance of the specified element.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static explicit operator UserInterfaceElementKeyEnum<TEnum>(int value)
        {
            return (UserInterfaceElementKeyEnum<TEnum>) FromValue(value);
        }
    }
}
