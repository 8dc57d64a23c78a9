using System;
using CPSProUI.i18n;

namespace CPSProUI.Providers
{
    /// <summary>
    /// Implements the <see cref="ITypeProviderItem"/> interface.
    /// </summary>
    public class TypeProviderItem : ITypeProviderItem
    {
        #region private backing fields

        private string _i18nId;
        private string _value;
        private ITypeProvider _provider;

        #endregion // private backing fields

        #region constructors and destructors

        /// <summary>
        /// C'tor for the <see cref="TypeProviderItem"/> class.
        /// </summary>
        public TypeProviderItem(ITypeProvider provider, string value, string i18nId)
        {
            _provider = provider;
            _value = value;
            _i18nId = i18nId;
        }

        #endregion //constructors and destructors

        /// <summary>
        /// Implements interface property.
        /// </summary>
        public ITypeProvider Provider { get { return _provider; } }

        /// <summary>
        /// Implements interface property.
        /// </summary>
        public string Value { get { return _value; } }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Translated on each call, so the text follows the current language.
            return I18n.tr(_i18nId);
        }

        public override bool Equals(object obj)
        {
            bool equal = false;

            // we allow only equality against Value or object
            if (obj is string)
            {
                // A string compares against Value ignoring case, not against the display text.
                equal = (string.Compare(this.Value, (obj as string), true) == 0);
            }
            else
            {
                // Objects compare by hash code, so two items with the same value and translation
                // ID are equal even if they come from different providers. A null argument throws
                // here.
                equal = (obj.GetHashCode() == this.GetHashCode());
            }

            return equal;
        }

        public override int GetHashCode()
        {
            int hashCode = 17;
            unchecked
            {
                hashCode *= 23; // a prime number
                // Throws if value or the translation ID is null.
                hashCode += _value.GetHashCode();
                hashCode *= 23;
                hashCode += _i18nId.GetHashCode();
            }
            return hashCode;
        }
    }
}
