/*
 * Models the four edit kinds as fixed shared instances, each with a number and a name, and lets
 * them convert to and from Int32 and UInt32 and compare against those numbers. The private
 * constructor limits instances to the four static fields, and equality and hashing go by the
 * number alone.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace CPSCore.CPS
{
    /// <summary>
    /// An enumeration of the types of edits that can be applied to CPS data
    /// </summary>
    public class EditType : IEnumerable<EditType>
    {
        public static EditType Ignore = new EditType(1, "Ignore");
        public static EditType Move = new EditType(2, "Move");
        public static EditType Interpolate = new EditType(3, "Interpolate");
        public static EditType Clip = new EditType(4, "Clip");
        /// <summary>
        /// Static initializers run in textual order, so this array is built after the four fields
        /// above and holds each one at index value - 1.
        /// </summary>
        private static EditType[] m_staticEditTypes = new EditType[] { Ignore, Move, Interpolate, Clip };

        private int m_value;
        private string m_name;


        private EditType(int value, string name)
        {
            m_value = value;
            m_name = name;
        }

        public static bool operator ==(EditType a, EditType b)
        {
            return a.m_value == b.m_value;
        }

        public static bool operator !=(EditType a, EditType b)
        {
            return !(a == b);
        }

        public static implicit operator Int32(EditType type)
        {
            return type.m_value;
        }

        public static implicit operator EditType(Int32 value)
        {
            // Maps 1 to Ignore through 4 to Clip; any other number falls outside the array and
            // throws IndexOutOfRangeException.
            return m_staticEditTypes[value - 1];
        }

        public static bool operator ==(Int32 a, EditType b)
        {
            return a == b.m_value;
        }

        public static bool operator !=(Int32 a, EditType b)
        {
            return !(a == b.m_value);
        }

        public static bool operator ==(EditType a, Int32 b)
        {
            return a.m_value == b;
        }

        public static bool operator !=(EditType a, Int32 b)
        {
            return a.m_value != b;
        }

        public static implicit operator UInt32(EditType type)
        {
            return (UInt32)type.m_value;
        }

        public static implicit operator EditType(UInt32 value)
        {
            // The UInt32 form casts first, so 0 becomes index -1 and also throws.
            return m_staticEditTypes[(Int32)value - 1];
        }

        public static bool operator ==(UInt32 a, EditType b)
        {
            return a == b.m_value;
        }

        public static bool operator !=(UInt32 a, EditType b)
        {
            return !(a == b.m_value);
        }

        public static bool operator ==(EditType a, UInt32 b)
        {
            return a.m_value == b;
        }

        public static bool operator !=(EditType a, UInt32 b)
        {
            return a.m_value != b;
        }

        public override bool Equals(object obj)
        {
            // Both operands are typed object here, so this is a reference comparison, not the
            // overloaded operator.
            if (obj == this)
                return true;

            if (obj == null)
                return false;

            if (!(obj is EditType))
                return false;

            return ((EditType)obj).m_value == this.m_value;
        }

        public override int GetHashCode()
        {
            // Returning the number keeps the hash consistent with Equals, which also compares only
            // the number.
            return this.m_value;
        }

        public string Name
        {
            get { return m_name; }
        }

        public int Value
        {
            get { return m_value; }
        }

        public override String ToString()
        {
            return this.Name;
        }

        #region IEnumerable<EditType> Members

        /// <summary>
        /// Any instance enumerates all four types in declaration order; foreach over
        /// EditType.Ignore yields Ignore, Move, Interpolate and Clip.
        /// </summary>
        public IEnumerator<EditType> GetEnumerator()
        {
            return ((IEnumerable<EditType>)m_staticEditTypes).GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_staticEditTypes.GetEnumerator();
        }

        #endregion
    }
}
