/*
 * Field attribute that Marshal reads to decide how a value is laid out, giving the unmanaged type
 * kind and, for InPlaceLPStr, its own character set.
 */
using System;
using System.Runtime.InteropServices;

namespace Prinonia.Core.IO
{
    /// <summary>
    /// Indicates how to marshal the data between managed and unmanaged code.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false)]
    public sealed class MarshalAsAttribute : Attribute
    {
        /// <summary>
        /// For InPlaceLPStr fields this must be Ansi or Unicode, or Marshal throws.
        /// </summary>
        public CharSet CharSet;
        private UnmanagedType m_UnmanagedType;
        public MarshalAsAttribute(short unmanagedType)
        {
            m_UnmanagedType = (UnmanagedType)unmanagedType;
        }

        public MarshalAsAttribute(UnmanagedType unmanagedType)
        {
            m_UnmanagedType = unmanagedType;
        }

        public UnmanagedType Value
        {
            get
            {
                return m_UnmanagedType;
            }
        }
    }
}
