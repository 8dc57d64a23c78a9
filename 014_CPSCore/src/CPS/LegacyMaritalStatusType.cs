using System;

namespace CPSCore.CPS
{
    /// <summary>
    /// Marital status selection for subject.
    /// </summary>
    /// <remarks>
    /// <para>This type is used internally and for backwards compatability on reports only.</para>
    /// <para>Legacy constants are used as indexes into the cboMarital ComboBox object on subjectFormPart1.</para>
    /// </remarks>
    enum LegacyMaritalStatusType
    {
        /// <summary>
        /// Divorced
        /// </summary>
        Divorced = 1,
        /// <summary>
        /// Married
        /// </summary>
        Married = 2,
        /// <summary>
        /// Separated
        /// </summary>
        Separated = 3,
        /// <summary>
        /// Single
        /// </summary>
        Single = 4,
        /// <summary>
        /// Widowed
        /// </summary>
        Widowed = 5,
        /// <summary>
        /// Other
        /// </summary>
        Other = 6,
        /// <summary>
        /// Common-Law
        /// </summary>
        CommonLaw = 7,
        /// <summary>
        /// Civil union
        /// </summary>
        CivilUnion = 8
    }
}
