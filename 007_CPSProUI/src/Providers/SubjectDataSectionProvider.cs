using System.Collections.Generic;
using CPSCore.CPS;
using Prinonia.Converters;
using CPSProUI.i18n;
using System.Linq;

namespace CPSProUI.Providers
{
    /// <summary>
    /// Class that is sourced in the items source for the Subject Information - Note Section Sections
    /// </summary>
    public class SubjectDataSectionProvider
    {
        public SubjectDataSectionProvider(SubjectDataSection datasection)
        {
            TitleID = datasection.Name;
            DataSection = datasection;
        }

        /// <summary>
        /// Gets or sets the title ID.
        /// </summary>
        /// <value>
        /// The title ID.
        /// </value>
        public string TitleID
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the translated title.
        /// </summary>
        /// <value>
        /// The translated title.
        /// </value>
        public string TranslatedTitle
        {
            get
            {
                if (TitleID != null && TitleID != "")
                {
                    // A non-empty ID is translated, falling back to the section label when no
                    // translation is found.
                    return GetTranslatedSubjectInfoSectionName(TitleID, DataSection.Label);
                }
                return TitleID;
            }
        }

        /// <summary>
        /// Gets or sets the data section.
        /// </summary>
        /// <value>
        /// The data section.
        /// </value>
        public SubjectDataSection DataSection
        {
            get;
            set;
        }


        /// <summary>
        ///  outputs the item keys and values into an easily bindable collection list with index [0] being the key and index [1] being the value.
        /// </summary>
        /// <returns></returns>
        public List<string[]> GetDataItemKeyValuePairs()
        {
            List<string[]> pairs = new List<string[]>();

            // A section with no items yields an empty list, never null.
            if (DataSection != null && DataSection.Items != null && DataSection.ItemsCount > 0)
            {
                foreach (var item in DataSection.Items)
                {
                    if (item.TextItems != null && item.TextItemsCount > 0)
                    {
                        // The key is the creation date in the current culture's short format; only
                        // the first text item of each entry is used.
                        string key = item.Created.ToShortDateString();
                        string value = item.TextItems.First().Value;
                        pairs.Add(new string[] { key, value});
                    }
                }
            }
            return pairs;
        }

        private string GetTranslatedSubjectInfoSectionName(string name, string alternate)
        {
            if (name == null && name == "")
            {
                return name;
            }

            var translatedName = name;
            translatedName = translatedName.ToLower().Replace(" ", "");
            translatedName = I18n.tr("cpsproi18n_subjectinfosection__" + translatedName);

            if (translatedName != null && translatedName != "")
            {
                return translatedName;
            }
            else if (alternate != null && alternate != "")
            {
                return alternate;
            }

            return name;
        }
    }
}
