/*
 * Pairs a string label with a value of T and raises PropertyChanged only when either one actually
 * changes. Equals and GetHashCode both use the label together with the value, so two instances
 * count as equal exactly when both parts match.
 */
using System;
using System.ComponentModel;

namespace Prinonia.Polygraph.Analysis
{
    /// <summary>
    /// 
    /// A labeled value, where at least the <typeparamref name="T"/>
    /// must implement <see cref="IEquatable{T}"/>
    /// 
    /// </summary>
    public class LabeledValue<T> : INotifyPropertyChanged
        where T : IEquatable<T>
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public LabeledValue(string label)
        {
            _label = label;
        }

        /// <summary>
        /// Copying the handler to a local first means that a subscriber removed on another thread
        /// between the null check and the call cannot cause a null invocation.
        /// </summary>
        private void OnPropertyChanged(PropertyChangedEventArgs propertyChangedEventArgs)
        {
            var eventHandler = PropertyChanged;
            if (eventHandler != null) eventHandler(this, propertyChangedEventArgs);
        }

        public static readonly string LabelPropertyName = "Label";
        /// <summary>
        /// One cached event-args object is shared by every instance that has the same T, because
        /// the field is static.
        /// </summary>
        private static readonly PropertyChangedEventArgs LabelPropertyChangedEventArgs =
            new PropertyChangedEventArgs(LabelPropertyName);

        private string _label;
        public string Label
        {
            get
            {
                return _label;
            }
            set
            {
                // Ordinal comparison means setting the same text again raises nothing.
                // String.Compare treats two nulls as equal and a null as smaller than any string.
                if (String.Compare(_label, value, StringComparison.Ordinal) != 0)
                {
                    _label = value;
                    OnPropertyChanged(LabelPropertyChangedEventArgs);
                }
            }
        }

        public static readonly string ValuePropertyName = "Value";
        private static readonly PropertyChangedEventArgs ValuePropertyChangedEventArgs =
            new PropertyChangedEventArgs(ValuePropertyName);

        private T _value;

        public T Value {
            get
            {
                return _value;
            }
            set
            {
                if (!AreValuesEqual(_value, value))
                {
                    _value = value;

                    OnPropertyChanged(ValuePropertyChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Two nulls are equal, and a null first argument against a non-null one is not. Otherwise
        /// the result comes from T's IEquatable Equals on the first argument. For value types the
        /// null checks never match.
        /// </summary>
        public static bool AreValuesEqual(T valueA, T valueB)
        {
            if (valueA == null && valueB == null) return true;
            if (valueA == null) return false;
            return valueA.Equals(valueB);
        }

        public override bool Equals(Object obj)
        {
            // The reference check is a shortcut. The as-cast gives null for other types, including
            // LabeledValue with a different T, so those compare as unequal.
            if (this == obj) return true;

            var other = obj as LabeledValue<T>;
            if (other == null) return false;

            return string.Equals(Label, other.Label) &&
                AreValuesEqual(Value, other.Value);
        }

        public override int GetHashCode()
        {
            // XORs the label hash and the value hash, using 0 for a null part. This stays
            // consistent with Equals as long as T's hash code agrees with its Equals.
            return (Label != null ? Label.GetHashCode() : 0) ^ (_value == null ? 0 : _value.GetHashCode());
        }
        public override string ToString()
        {
            return $"{Label}: {Value}";
        }
    }
}
