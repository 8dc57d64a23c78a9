using System;


namespace CPSCore.CPS
{
    /// <summary>
    /// This class represents the person who changed the subject and when the change was effected.
    /// </summary>
    public class SubjectModifiedByAttribute
    {
        /// <summary>
        /// This class has no default constructor.  Required properties are set in the constructor.
        /// </summary>
        /// <param name="examiner">User ID of the examiner.</param>
        public SubjectModifiedByAttribute(string examiner)
        {
            // Examiner is stored as given, so null or empty IDs are accepted.
            Examiner = examiner;
            // When is captured from the local clock at construction, not UTC; use the two-argument
            // constructor to keep a stored or converted time.
            When = DateTime.Now;
        }

        /// <summary>
        /// This constructor includes the required parameters.  Use this constructor to set <see cref="When"/> to a specific date.
        /// </summary>
        /// <param name="examiner">ID of the person that modifed the subject.</param>
        /// <param name="when">Date/time of the change.</param>
        public SubjectModifiedByAttribute(string examiner, DateTime when)
        {
            Examiner = examiner;
            // When is taken as passed, with no conversion of its Kind.
            When = when;
        }
        /// <summary>
        /// User ID in Examiners for this subject.
        /// </summary>
        public string Examiner { get; set; }
        /// <summary>
        /// Date/time of the last change.
        /// </summary>
        public DateTime When { get; set; }
    }
}
