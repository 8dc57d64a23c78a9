/*
 * Presents a subject-information aggregator as an address with five string fields: Street, City,
 * State, Zip and Country. The aggregator is either one the caller already holds or a new root
 * built from the given information types. Each property reads or writes the Value of the
 * aggregator's item under a fixed key. The aggregator is the only store, so changes made to it
 * elsewhere show up here.
 */
using System.Collections.Generic;
using CPSCore.CPS;
using Prinonia.Core.Config;

namespace CPSProUI.Providers
{
    /// <summary>
    /// Class to provide an instance of a SubjectInformationAggregator as an Address object.
    /// </summary>
    public class AddressProvider
    {
        /// <summary>
        /// Shared by every property; set once in either constructor and never replaced.
        /// </summary>
        private readonly SubjectInformationAggregator m_infoAggregator;

        public AddressProvider(SubjectInformationAggregator subjectinfoitem)
        {
            m_infoAggregator = subjectinfoitem;
        }

        public AddressProvider(InformationTypes infoTypes)
        {
            // Builds a root aggregator through SubjectInformationItem.CreateRoot instead of taking
            // one from the caller.
            m_infoAggregator = SubjectInformationItem.CreateRoot(infoTypes, "Address", "List", string.Empty, false);
        }

        #region address properties

        /// <summary>
        /// Street
        /// </summary>
        public string Street
        {
            // The key string must match the one the setter uses. A look-up is made on every
            // access, with no caching.
            get { return m_infoAggregator.GetInformationItemCreate("Street").Value; }
            set { m_infoAggregator.GetInformationItemCreate("Street").Value = value; }
        }

        /// <summary>
        /// City
        /// </summary>
        public string City
        {
            get { return m_infoAggregator.GetInformationItemCreate("City").Value; }
            set { m_infoAggregator.GetInformationItemCreate("City").Value = value; }
        }

        /// <summary>
        /// State
        /// </summary>
        public string State
        {
            get { return m_infoAggregator.GetInformationItemCreate("State").Value; }
            set { m_infoAggregator.GetInformationItemCreate("State").Value = value; }
        }

        /// <summary>
        /// Zip code
        /// </summary>
        public string Zip
        {
            get { return m_infoAggregator.GetInformationItemCreate("Zip").Value; }
            set { m_infoAggregator.GetInformationItemCreate("Zip").Value = value; }
        }

        /// <summary>
        /// Country
        /// </summary>
        public string Country
        {
            get { return m_infoAggregator.GetInformationItemCreate("Country").Value; }
            set { m_infoAggregator.GetInformationItemCreate("Country").Value = value; }
        }

        #endregion

    }
}
