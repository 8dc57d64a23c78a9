/*
 * Lists every question type except Unknown, which is matched without regard to case. Each item's
 * value is the type name, and its i18n id is that name converted and given the question-editor
 * prefix.
 */
using System;
using Prinonia.Converters;
using CPSProUI.i18n;
using CPSCore.CPS;

namespace CPSProUI.Providers
{
    public sealed class QuestionTypesProvider : TypeProvider
    {
        public override void FillTypes()
        {
            var converter = new CamelCaseToUnderscoreConverter();
            
            foreach (var type in QuestionType.Types)
            {
                if (String.Compare(type.Name, "Unknown", true) == 0)
                {
                    continue;
                }

                var name = converter.Convert(type.Name, typeof(string), null, null) as string;
                _types.Add(new TypeProviderItem(this, type.Name, string.Format("cpsproi18n_questioneditor__{0}", name)));
            }
        }
    }
}
