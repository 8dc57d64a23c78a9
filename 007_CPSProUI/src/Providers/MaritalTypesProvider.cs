/*
 * Fills a type provider's item list from the values of the "maritalstatusType" enumeration in the
 * supplied information types. Each item pairs the raw key with an i18n id built from a converted
 * form of that key. The base TypeProvider then uses those items for look-ups and binding
 * conversion.
 */
using Prinonia.Converters;
using Prinonia.Core.Config;

namespace CPSProUI.Providers
{
    /// <summary>
    /// Provides access to <see cref="MaritalTypesProvider"/>.
    /// </summary>
    public sealed class MaritalTypesProvider : TypeProvider
    {
        #region private backing fields

        private readonly InformationTypes _infoTypes;

        #endregion // private backing fields

        #region constructors and destructors

        /// <summary>
        /// C'tor for the <see cref="MaritalTypesProvider"/> class.
        /// </summary>
        public MaritalTypesProvider(InformationTypes infoTypes)
            : base()
        {
            _infoTypes = infoTypes;
        }

        #endregion constructors and destructors

        /// <summary>
        /// Fills the types.
        /// </summary>
        public override void FillTypes()
        {
            var converter = new CamelCaseToUnderscoreConverter();

            // Each call appends to the list, so a second call would add every entry again.
            foreach (var enumValues in _infoTypes.GetType("maritalstatusType").Enum)
            {
                var name = converter.Convert(enumValues.Key, typeof(string), null, null);
                _types.Add(new TypeProviderItem(this, enumValues.Key, string.Format("cpsproi18n_bioeditor__marital_{0}", name)));
            }
        }
    }
}
