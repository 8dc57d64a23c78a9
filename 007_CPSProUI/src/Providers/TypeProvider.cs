using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Data;

namespace CPSProUI.Providers
{
    /// <summary>
    /// Implements custom type provider base-class.
    /// </summary>
    public abstract class TypeProvider : ITypeProvider, IEnumerable, IValueConverter
    {
        #region private backing fields

        protected readonly List<ITypeProviderItem> _types;

        #endregion // private backing fields

        #region constructors and destructors

        /// <summary>
        /// C'tor for the <see cref="TypeProvider"/> class.
        /// </summary>
        protected TypeProvider()
            : base()
        {
            _types = new List<ITypeProviderItem>();
        }

        #endregion //constructors and destructors

        /// <summary>
        /// Gets the user presentable translation of the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public string GetI18n(string value)
        {
            foreach (var item in _types)
            {
                if (string.Compare(value, item.Value, true) == 0)
                {
                    return item.ToString();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Implements method of <see cref="ITypeProvider"/> interface.
        /// </summary>
        public ITypeProviderItem FromI18n(string value)
        {
            // Throws on a null value. Matching ignores case and compares against the translated
            // text, so it depends on the current language.
            value = value.Trim();
            foreach (var item in _types)
            {
                if (string.Compare(item.ToString(), value, true) == 0)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetEnumerator()
        {
            return _types.GetEnumerator();
        }

        /// <summary>
        /// IValueConverter implementation
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string)
            {
                var key = value as string;
                foreach (var item in _types)
                {
                    // Matching is exact and case-sensitive, unlike GetI18n; no match returns null,
                    // which the binding treats as no selection.
                    if (item.Value.Equals(key))
                    {
                        return item;
                    }
                }
            }

            return null; // null is used for missing items
        }

        /// <summary>
        /// IValueConverter implementation
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ITypeProviderItem)
            {
                var item = value as ITypeProviderItem;
                foreach (var i in _types)
                {
                    // This uses TypeProviderItem.Equals, which compares hash codes.
                    if (i.Equals(item))
                    {
                        return i.Value;
                    }
                }

                // An item that is not in this provider converts back to an empty string.
                return string.Empty;
            }

            // A null value (no selection) converts back to an empty string.
            if (value == null)
            {
                return string.Empty;
            }

            // Any other value that is not an item throws.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Fills the types.
        /// </summary>
        public abstract void FillTypes();
    }
}
