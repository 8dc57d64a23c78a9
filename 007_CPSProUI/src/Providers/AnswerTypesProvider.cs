/*
 * Fills the provider's type list with one entry per answer type, pairing each type's name with a
 * localization key built from that name after it passes through CamelCaseToUnderscoreConverter.
 */
using System;
using System.Text;

namespace CPSProUI.Providers
{
    using CPSCore.CPS;
    using Prinonia.Converters;

    public sealed class AnswerTypesProvider : TypeProvider
    {
        /// <summary>
        /// Manually fill the list of types
        /// </summary>
        public override void FillTypes()
        {
            var converter = new CamelCaseToUnderscoreConverter();
            foreach (var qt in CPSCore.CPS.Answer.Types)
            {
                var name = converter.Convert(qt.Name, typeof(string), null, null).ToString();
                this._types.Add(new TypeProviderItem(this, qt.Name, string.Format("cpsproi18n_questioneditor__{0}", name)));
            }
        }
    }
}
