/*
 * Holds an owner string and two flags, exclusive and requiring data collection, all settable after
 * construction; the one-argument constructor sets both flags to false, and ToString renders the
 * three values as readable text.
 */
namespace CPSProUI.Services
{
    public class AcquisitionInfo
    {
        public AcquisitionInfo(string owner) : 
            this(owner, false, false)
        {
        }

        public AcquisitionInfo(string owner, bool exclusive, bool requiresCollection)
        {
            this.Owner = owner;
            this.IsExclusive = exclusive;
            this.RequiresCollection = requiresCollection;
        }

        #region Properties

        public string Owner { get; set; }
        public bool IsExclusive { get; set; }
        public bool RequiresCollection { get; set; }

        #endregion

        /// <summary>
        /// For example, owner "Recorder" with both flags true gives "Recorder: Exclusive, Data
        /// Collection", while the one-argument constructor gives "Recorder: Non-Exclusive".
        /// </summary>
        public override string ToString()
        {
            return Owner + ": " +
                (IsExclusive ? "Exclusive" : "Non-Exclusive") +
                (RequiresCollection ? ", Data Collection" : "");
        }
    }
}
