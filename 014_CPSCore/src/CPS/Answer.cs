/*
 * Models a closed set of four question answers, each with a numeric Value and a display Name.
 * Types lists them in Value order, which lets FromInt index straight into it. Answers compare to
 * other Answers and to strings by name, ignoring case, and to ints by value. Equals and
 * GetHashCode both go by Value. Enumerating any instance yields the whole set.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace CPSCore.CPS
{
    public class Answer : IEnumerable<Answer>
    {
        public static readonly Answer Yes = new Answer(1, "Yes");
        public static readonly Answer No = new Answer(0, "No");
        public static readonly Answer None = new Answer(2, "None"); // used when subject refused an answer
        public static readonly Answer Silent = new Answer(3, "Silent"); // used when subject remained silent

        /// <summary>
        /// A position in this list equals that Answer's Value, which FromInt depends on. For
        /// example, FromInt(2) returns Types[2], which is None. Reordering the list would map ints
        /// to the wrong answers.
        /// </summary>
        public static IList<Answer> Types = new Answer[] { No, Yes, None, Silent }; // in addition to yes/no, for tracking question completion
                                                                                    // have also added a "None" option to allow the subject to
                                                                                    // respond with their question as the subject refused to answer

        private int m_value;
        private string m_name;
        /// <summary>
        /// The constructor is private, so outside this class the four static instances are the only
        /// Answers.
        /// </summary>
        private Answer(int value, string name)
        {
            m_value = value;
            m_name = name;
        }

        /// <summary>
        /// Two nulls are equal, and exactly one null is unequal. The casts to object keep the null
        /// checks from calling this operator again. Non-null operands match when their names are
        /// equal ignoring case, and a must be exactly of type Answer.
        /// </summary>
        public static bool operator ==(Answer a, Answer b)
        {
            if ((object)b == null)
            {
                return ((object)a == null);
            }
            if (((object)a == null) || ((a.GetType() != typeof(Answer))))
            {
                return false;
            }
            return (String.Compare(a.m_name, b.m_name, true) == 0);
        }
        public static bool operator !=(Answer a, Answer b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Looks the name up ignoring case, so "yes" and "YES" both return Yes. A name not in
        /// Types, including null, throws ArgumentOutOfRangeException.
        /// </summary>
        public static Answer FromString(string value)
        {
            foreach (Answer a in Answer.Types)
            {
                if (String.Compare(value, a.Name, true) == 0)
                {
                    return a;
                }
            }
            throw new ArgumentOutOfRangeException(String.Format("{0} is not a valid ChartAnswer", value));
        }
        public static bool operator ==(string a, Answer b)
        {
            if (((object)b == null) || (b.GetType() != typeof(Answer)))
            {
                return false;
            }

            return (String.Compare(a, b.m_name, true) == 0);
        }
        public static bool operator ==(Answer a, string b)
        {
            if (((object)a == null) || (a.GetType() != typeof(Answer)))
            {
                return false;
            }
            return (String.Compare(a.m_name, b, true) == 0);

        }
        public static bool operator !=(Answer a, string b)
        {
            return !(a == b);
        }
        public static bool operator !=(string a, Answer b)
        {
            return !(a == b);
        }

        /// <summary>
        /// There is no range check, so values outside 0 to 3 make the list indexer throw.
        /// </summary>
        public static Answer FromInt(int value)
        {
            return Answer.Types[value];
        }
        public static bool operator ==(int a, Answer b)
        {
            if (((object)b == null) || (b.GetType() != typeof(Answer)))
            {
                return false;
            }

            return (a == b.m_value);
        }
        /// <summary>
        /// With a null Answer, both this operator and == return false.
        /// </summary>
        public static bool operator !=(int a, Answer b)
        {
            if (((object)b == null) || (b.GetType() != typeof(Answer)))
            {
                return false;
            }

            return !(a == b.m_value);
        }
        public static bool operator ==(Answer a, int b)
        {
            if (((object)a == null) || (a.GetType() != typeof(Answer)))
            {
                return false;
            }

            return (a.m_value == b);
        }
        public static bool operator !=(Answer a, int b)
        {
            if (((object)a == null) || (a.GetType() != typeof(Answer)))
            {
                return false;
            }

            return !(a.m_value == b);
        }

        /// <summary>
        /// Compares by Value rather than by name, which matches GetHashCode returning Value.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(obj, this))
                return true;
            // Check for null values and compare run-time types.
            if (obj == null)
                return false;
            if (!(obj is Answer))
                return false;

            return ((Answer)obj).m_value == m_value;

        }
        public override int GetHashCode()
        {
            return m_value;
        }
        public String Name
        {
            get { return m_name; }
        }
        public int Value
        {
            get { return m_value; }
        }

        public override String ToString()
        {
            return Name;
        }

        /// <summary>
        /// Only 1 maps to Yes; every other value maps to No. For example, FromLegacyInt(2) gives
        /// No, whereas FromInt(2) gives None.
        /// </summary>
        public static Answer FromLegacyInt(int value)
        {
            if (value == 1)
            {
                return Yes;
            }
            else
            {
                return No;
            }
        }
        #region ~=~=~=~=~=~=~=~=~=~=~=~ IEnumerable ~=~=~=~=~=~=~=~=~=~=~=~=~=~=~=~=~=~=~=~

        /// <summary>
        /// Enumerates Types rather than the instance, so iterating Answer.Yes visits No, Yes, None
        /// and Silent.
        /// </summary>
        public IEnumerator<Answer> GetEnumerator()
        {
            return Types.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Types.GetEnumerator();
        }
        #endregion //  ~=~=~=~=~=~=~=~=~=~=~=~ IEnumerable ~=~=~=~=~=~=~=~=~=~=~=~=~=~=~=~
    }
}
