/*
 * Fills a type provider's list from the "sexType" enumeration of the supplied information types,
 * one item per enumeration key. The key becomes the item value, and the converted key under the
 * biography editor's sex prefix becomes the i18n id.
 */
using System;
using Prinonia.Converters;
using Prinonia.Core.Config;

namespace CPSProUI.Providers
{
    /// <summary>
    /// Provides <see cref="SexTypesProvider"/>.
    /// </summary>
    public sealed class SexTypesProvider : TypeProvider
    {
        #region private backing fields

        private readonly InformationTypes _infoTypes;

        #endregion //private backing fields

        #region constructors and destructors

        /// <summary>
        /// C'tor for the <see cref="SexTypesProvider"/> class.
        /// </summary>
        public SexTypesProvider(InformationTypes infoTypes)
            : base()
        {
            // Rejects null here, so FillTypes can rely on _infoTypes being set.
            if (infoTypes == null)
            {
                throw new ArgumentNullException("infoTypes");
            }
            _infoTypes = infoTypes;
        }

        #endregion constructors and destructors

        /// <summary>
        /// Fills the types.
        /// </summary> 
        public override void FillTypes()
        {
            var converter = new CamelCaseToUnderscoreConverter();

            // Appends on every call; the list is not cleared first.
            foreach (var enumValues in _infoTypes.GetType("sexType").Enum)
            {
                var name = converter.Convert(enumValues.Key, typeof(string), null, null);
                _types.Add(new TypeProviderItem(this, enumValues.Key, string.Format("cpsproi18n_bioeditor__sex_{0}", name)));
            }
        }
    }
}
