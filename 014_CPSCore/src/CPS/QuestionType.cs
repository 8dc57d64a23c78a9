using System;
using System.Collections.Generic;

namespace CPSCore.CPS
{
    /// <summary>
    /// A QuestionType denotes what type of question (i.e., "Other" or "Relevant" is being asked). 
    /// </summary>
    public class QuestionType : IEnumerable<QuestionType>
    {
        private readonly string m_value;
        private readonly string m_name;

        private static Dictionary<string, QuestionType> InitDictionary()
        {
            return new Dictionary<String, QuestionType>()
            {
                { Neutral.m_value, Neutral },
                { Control.m_value, Control },
                { Relevant.m_value, Relevant },
                { Other.m_value, Other },
                { SacrificeRelevant.m_value, SacrificeRelevant },
                { Symptomatic.m_value, Symptomatic },
                { StartOfChart.m_value, StartOfChart },
                { EndOfChart.m_value, EndOfChart },
                { Unknown.m_value, Unknown }
            };
        }

        public static readonly QuestionType Neutral = new QuestionType("N", "Neutral");
        public static readonly QuestionType Control = new QuestionType("C", "Control");
        public static readonly QuestionType Relevant = new QuestionType("R", "Relevant");
        public static readonly QuestionType Other = new QuestionType("O", "Other");
        public static readonly QuestionType SacrificeRelevant = new QuestionType("SR", "SacrificeRelevant");
        public static readonly QuestionType Symptomatic = new QuestionType("Sym", "Symptomatic");
        public static readonly QuestionType StartOfChart = new QuestionType("X", "StartOfChart");
        public static readonly QuestionType EndOfChart = new QuestionType("XX", "EndOfChart");
        /// <summary>
        /// This is special-case designed to prevent loading of bad data files; if at any point a question has a type that we don't recognize, that question is out of spec and can't be supported
        /// </summary>
        public static readonly QuestionType Unknown = new QuestionType("NA", "Unknown");

        /// <summary>
        /// Gets an IEnumerable of all the types, allowing one to iterate over all of them
        /// </summary>
        public static IEnumerable<QuestionType> Types = new List<QuestionType>() { Neutral, Control, Relevant, Other, SacrificeRelevant, Symptomatic, StartOfChart, EndOfChart, Unknown }.AsReadOnly();

        /// <summary>
        /// Constructs a new QuestionType
        /// </summary>
        /// <param name="value">The string constant value of the new QuestionType</param>
        /// <param name="name">The "long" name of the new QuestionType</param>
        private QuestionType(string value, string name)
        {
            // Rejecting nulls here lets equality, hashing and the case-insensitive lookups assume
            // both fields are set.
            if (value == null || name == null)
                throw new ArgumentNullException();
            m_value = value;
            m_name = name;
        }

        /// <summary>
        /// This must stay below the static readonly instances. Static fields initialise in textual
        /// order, so moving it above them would make InitDictionary read null instances and throw
        /// inside the type initializer.
        /// </summary>
        private static readonly Dictionary<string, QuestionType> m_staticQuestionTypes = InitDictionary();

        /// <summary>
        /// Gets a QuestionType constant that represents the value (in string form) that 
        /// is given, where value is one of the string constant values of a QuestionType
        /// </summary>
        /// <param name="value">A string representation of a QuestionType (specifically one of the string 
        /// constant values defined in the QuestionType class)</param>
        /// <returns>the QuestionType constant that represents the value, Unknown if the value is not
        /// recognized, or null, if value is null</returns>
        public static QuestionType FromString(string value)
        {
            if (value == null) return null;
            // This lookup is case-sensitive, unlike GetByValue. So "n" gives Unknown here but
            // Neutral there. Unrecognised codes give Unknown rather than null, so callers can
            // reject the file. Note that "NA" itself also resolves to Unknown.
            if (m_staticQuestionTypes.ContainsKey(value)) return m_staticQuestionTypes[value];
            return QuestionType.Unknown;
        }

        /// <summary>
        /// Compares this QuestionType to a string, returning true if the value of this QuestionType 
        /// is equal to the string that is given. This function treats a null QuestionType and a null string 
        /// as not equal.
        /// </summary>
        /// <param name="a">A QuestionType</param>
        /// <param name="b">A string</param>
        /// <returns>True, if this QuestionType represents the same value as the
        /// string, or false otherwise</returns>
        public static bool operator ==(QuestionType a, string b)
        {
            // The cast forces a reference comparison, so this overload is not called again for the
            // null check. A null QuestionType never equals any string, including null.
            if (((object)a) == null) { return false; }
            return a.m_value == b;
        }

        /// <summary>
        /// Compares this QuestionType to a string, returning false if the value of this QuestionType 
        /// is equal to the string that is given. This function treats a null QuestionType and a null string 
        /// as not equal.
        /// </summary>
        /// <param name="a">A QuestionType</param>
        /// <param name="b">A string</param>
        /// <returns>False, if this QuestionType represents the same value as the
        /// string, or true otherwise</returns>
        public static bool operator !=(QuestionType a, string b)
        {
            // This mirrors operator ==, so a null QuestionType is unequal to every string,
            // including null.
            if (((object)a) == null) { return true; }
            return a.m_value != b;
        }

        /// <summary>
        /// Compares this QuestionType to any other class, returning true if the other
        /// class is the same as this QuestionType instance, or the class is also a QuestionType
        /// and the QuestionTypes have the same value.
        /// </summary>
        /// <param name="obj">The object in question.</param>
        /// <returns>true, if this QuestionType is the same as the given object, or false otherwise</returns>
        public override bool Equals(object obj)
        {
            // Both sides are typed object here, so this is a reference comparison only.
            if (obj == this) { return true; }
            if (!(obj is QuestionType)) { return false; }
            // Equality uses the short code alone. This is sound because the constructor is private
            // and each code belongs to exactly one instance.
            return ((QuestionType)obj).m_value == m_value;
        }

        /// <summary>
        /// Gets a hash code for the QuestionType
        /// </summary>
        /// <returns>The hash code for the QuestionType</returns>
        public override int GetHashCode()
        {
            // The name is mixed in as well as the value. This still agrees with Equals, because
            // equal values always come from the same instance and so carry the same name.
            return (m_name + m_value).GetHashCode();
        }

        /// <summary>
        /// Gets the "long" name of a QuestionType
        /// </summary>
        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// Gets the value (a short code) of a QuestionType
        /// </summary>
        public string Value
        {
            get { return m_value; }
        }
        
        /// <summary>
        /// Gets a QuestionType instance by full name
        /// </summary>
        /// <param name="name">an instance with this name.</param>
        /// <returns>the QuestionType constant that has name equal to the provided name,
        /// or null</returns>
        public static QuestionType GetByName(string name)
        {
            foreach (QuestionType qt in m_staticQuestionTypes.Values)
            {
                // The comparison ignores case and uses the current culture. A null name compares
                // unequal to every entry, so the method returns null rather than throwing.
                if (String.Compare(name, qt.m_name, true) == 0) return qt;
            }
            return null;
        }

        /// <summary>
        /// Gets a QuestionType instance by its key (value) name.
        /// </summary>
        /// <param name="value">an instance with this value.</param>
        /// <returns>the QuestionType constant that has value equal to the provided value,
        /// or null</returns>
        public static QuestionType GetByValue(string value)
        {
            foreach (QuestionType qt in m_staticQuestionTypes.Values)
            {
                // This is case-insensitive, so "sym", "SYM" and "Sym" all give Symptomatic. An
                // unknown or null value returns null, not Unknown.
                if (String.Compare(value, qt.m_value, true) == 0) return qt;
            }
            return null;
        }

        /// <summary>
        /// Gets the string representation of this QuestionType - its long name.
        /// </summary>
        /// <returns>The long name of the instance</returns>
        public override String ToString()
        {
            return Name;
        }

        /// <summary>
        /// Every instance enumerates the same full set, regardless of which instance is used. The
        /// order comes from the dictionary and is not promised to match the Types list.
        /// </summary>
        public IEnumerator<QuestionType> GetEnumerator()
        {
            return m_staticQuestionTypes.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_staticQuestionTypes.Values.GetEnumerator();
        }
    }
}
