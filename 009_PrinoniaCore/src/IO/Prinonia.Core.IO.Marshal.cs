/*
 * Writes managed objects into unmanaged memory by reflection, one field at a time, and computes
 * the matching byte size. The public StructureToPtr writes primitives and strings directly. For
 * other types it orders the instance fields by Marshal.OffsetOf and passes each field value, with
 * its FieldInfo, to the private overload. That overload writes the value and returns the bytes it
 * used, so the next field is placed right after it. The private overload picks a branch by field:
 * primitive, array, the namespace's own MarshalAs, the framework MarshalAs, enum, nested object,
 * or null. The SizeOf pair follows the same branches to count bytes without writing, so a caller
 * can allocate SizeOf(structure) bytes before calling StructureToPtr.
 */
using System;
using System.Reflection;
using System.Text;
using System.Runtime.InteropServices;
using m = System.Runtime.InteropServices.Marshal;

namespace Prinonia.Core.IO
{
    //
    // Summary:
    //     Provides a collection of methods for allocating unmanaged memory, copying unmanaged
    //     memory blocks, and converting managed to unmanaged types, as well as other miscellaneous
    //     methods used when interacting with unmanaged code.
    public static class Marshal
    {
        /*
         * The way this class should work is that all members will have a StructureToPtr and SizeOf member
         * that will get the size of the type and the parse it to bytes
         */

        private static int StructureToPtr(object structure, FieldInfo field, IntPtr ptr)
        {
            // get the byte size of the field
            if (field.FieldType.IsPrimitive)
            {
                // if the type is marked as a primitive, then we can jusy directly put it into the memory block
                m.StructureToPtr(structure, ptr, false);
                // The boxed primitive is written at ptr, and its own unmanaged size, such as 4 for
                // an int, is returned so the caller moves its offset past it.
                return m.SizeOf(structure);
            }
            else if (field.FieldType.IsArray)
            {
                // add the objects in here
                // handle any attributes
                if (field.IsDefined(typeof(System.Runtime.InteropServices.MarshalAsAttribute), false))
                {
                    // Only the first framework MarshalAs attribute found on the field is read, and
                    // ByValArray is the only kind handled for arrays that carry one.
                    switch ((field.GetCustomAttributes(typeof(System.Runtime.InteropServices.MarshalAsAttribute), true)[0] as System.Runtime.InteropServices.MarshalAsAttribute).Value)
                    {
                        case System.Runtime.InteropServices.UnmanagedType.ByValArray:
                            System.Runtime.InteropServices.MarshalAsAttribute attr = ((System.Runtime.InteropServices.MarshalAsAttribute)field.GetCustomAttributes(typeof(System.Runtime.InteropServices.MarshalAsAttribute), true)[0]);
                            System.Array o = (System.Array)structure;

                            int j = 0;
                            // The slot always spans SizeConst elements: with SizeConst 4 and an
                            // int[] of length 2, two ints are written at offsets 0 and 4, the last
                            // two slots are left as they were, and 16 is returned.
                            for (int i = 0; i < attr.SizeConst; i++)
                            {
                                // Elements beyond SizeConst are dropped, and slots with no
                                // matching element are not written.
                                if (i < o.Length)
                                {
                                    m.StructureToPtr(o.GetValue(i), new IntPtr(ptr.ToInt64() + j), false);
                                }
                                // The offset grows by the element type's size even for slots that
                                // were not written, which keeps the array at its fixed width.
                                j += m.SizeOf(field.FieldType.GetElementType());
                            }
                            return j;
                        default:
                            throw new MarshalDirectiveException("Don't know how to handle MarshalAsAttribute: " + ((System.Runtime.InteropServices.MarshalAsAttribute)field.GetCustomAttributes(typeof(System.Runtime.InteropServices.MarshalAsAttribute), true)[0]).Value.ToString());
                    }
                }
                else
                {
                    if (!field.FieldType.IsPrimitive)
                    {
                        Array o = structure as Array;
                        // Without an attribute, the array is walked element by element, and only
                        // one-dimensional arrays are accepted.
                        if (o.Rank > 1)
                        {
                            throw new NotImplementedException("Don't know how to marshal non-primitive type arrays with rank greater than 1");
                        }
                        int j = 0;
                        for (int i = 0; i < o.GetLength(0); i++)
                        {
                            // Each element goes through the public StructureToPtr, so nested
                            // structs, strings and primitives follow the same rules. The offset
                            // then moves by that element's own SizeOf, so elements may differ in
                            // width.
                            StructureToPtr(o.GetValue(i), new IntPtr(ptr.ToInt64() + j));
                            j += SizeOf(o.GetValue(i));
                        }
                        return j;
                    }
                    else
                    {
                        return (structure as Array).Length * m.SizeOf(field.FieldType);
                    }
                }
            }
            else if (field.IsDefined(typeof(MarshalAsAttribute), false))
            {
                // This matches the Prinonia.Core.IO attribute. Only that attribute carries its own
                // CharSet.
                switch ((field.GetCustomAttributes(typeof(MarshalAsAttribute), true)[0] as MarshalAsAttribute).Value)
                {
                    // The Prinonia attribute's own CharSet field picks the encoding. Only the
                    // string's bytes are written, with no terminator or length prefix, so the next
                    // field starts right after the last character.
                    case UnmanagedType.InPlaceLPStr:
                        // string that does not carry its length in its memory, so we will need to propogate it.
                        string str = string.Empty;
                        // A null value, or a field of any other type, leaves str empty and writes
                        // zero bytes.
                        if (structure != null && field.FieldType == typeof(string))
                        {
                            str = (string)structure;
                        }
                        else if (structure != null && field.FieldType == typeof(StringBuilder))
                        {
                            str = ((StringBuilder)structure).ToString();
                        }
                        byte[] data = new byte[0];
                        if ((field.GetCustomAttributes(typeof(MarshalAsAttribute), true)[0] as MarshalAsAttribute).CharSet == CharSet.Ansi)
                        {
                            // ASCIIEncoding writes one byte per character and replaces characters
                            // above 0x7F with '?', so "abc" takes 3 bytes.
                            data = new ASCIIEncoding().GetBytes(str);
                        }
                        else if ((field.GetCustomAttributes(typeof(MarshalAsAttribute), true)[0] as MarshalAsAttribute).CharSet == CharSet.Unicode)
                        {
                            // Encoding.Unicode is UTF-16 little-endian, two bytes per character
                            // for ordinary text, so "abc" takes 6 bytes.
                            data = Encoding.Unicode.GetBytes(str);
                        }
                        else
                        {
                            throw new ArgumentException("Custom marshal of InPlaceLPStr needs to have CharSet either Ansi or Unicode");
                        }
                        for (int i = 0; i < data.Length; i++)
                        {
                            System.Runtime.InteropServices.Marshal.WriteByte(new IntPtr(ptr.ToInt64() + i), data[i]);
                        }
                        // The field's width varies with the string length, and the matching SizeOf
                        // branch counts the same width with GetByteCount.
                        return data.Length;
                    default:
                        throw new ArgumentException("Don't know how to handle attribute: " + (field.GetCustomAttributes(typeof(MarshalAsAttribute), true)[0] as MarshalAsAttribute).ToString());
                }
            }
            else if (field.IsDefined(typeof(System.Runtime.InteropServices.MarshalAsAttribute), false))
            {
                System.Runtime.InteropServices.MarshalAsAttribute attr = (field.GetCustomAttributes(typeof(System.Runtime.InteropServices.MarshalAsAttribute), true)[0] as System.Runtime.InteropServices.MarshalAsAttribute);
                // For ByValTStr the encoding comes from the declaring type's StructLayout CharSet,
                // not from the attribute, and chars holds the bytes per character.
                CharSet charSet = field.DeclaringType.StructLayoutAttribute.CharSet;
                int chars = 1;
                switch (attr.Value)
                {
                    case System.Runtime.InteropServices.UnmanagedType.ByValTStr:
                        // string that does not carry its length in its memory, so we will need to propogate it.
                        string str = string.Empty;
                        if (structure != null && field.FieldType == typeof(string))
                        {
                            str = (string)structure;
                        }
                        else if (structure != null && field.FieldType == typeof(StringBuilder))
                        {
                            str = ((StringBuilder)structure).ToString();
                        }
                        byte[] data = new byte[0];
                        if (charSet == CharSet.Ansi)
                        {
                            data = new ASCIIEncoding().GetBytes(str);
                        }
                        else if (charSet == CharSet.Unicode)
                        {
                            chars = 2;
                            data = Encoding.Unicode.GetBytes(str);
                        }
                        else
                        {
                            throw new ArgumentException("Custom marshal of InPlaceLPStr needs to have CharSet either Ansi or Unicode");
                        }
                        // The copy stops at SizeConst characters' worth of bytes: with SizeConst 8
                        // and Unicode, "hello world" encodes to 22 bytes but only 16 are written.
                        for (int i = 0; i < Math.Min(data.Length, attr.SizeConst * chars); i++)
                        {
                            System.Runtime.InteropServices.Marshal.WriteByte(new IntPtr(ptr.ToInt64() + i), data[i]);
                        }
                        // The full slot width is returned even for a shorter string. Any trailing
                        // bytes that were not written keep whatever the buffer held, and later
                        // fields stay at fixed offsets.
                        return attr.SizeConst * chars;
                    default:
                        throw new ArgumentException("Don't know how to handle attribute: " + attr.ToString());
                }
            }
            else if (field.FieldType.IsEnum)
            {
                // Enums are converted to their underlying integral type before writing, so an enum
                // based on byte takes 1 byte and one based on int takes 4.
                object v = Convert.ChangeType(structure, Enum.GetUnderlyingType(field.FieldType));
                m.StructureToPtr(v, ptr, false);
                return m.SizeOf(v);
            }
            else if (structure != null)
            {
                // Any other non-null value is treated as a nested structure and written
                // recursively at this position, and its width comes from the public SizeOf.
                StructureToPtr(structure, ptr);
                return SizeOf(structure);
            }
            else
            {
                // A null reference writes nothing but still reserves the unmanaged size of the
                // declared field type. The private SizeOf takes the same branch, so the two stay
                // in step.
                return m.SizeOf(field.FieldType);
            }
        }

        /// <summary>
        /// Copies data from a managed object to an unmanaged block.
        /// </summary>
        /// <param name="structure">
        /// The managed object that holds the data to be copied.
        /// </param>
        /// <param name="ptr">
        /// The address of the pointer to the native memory block to which to copy.
        /// </param>
        public static void StructureToPtr(object structure, System.IntPtr ptr)
        {
            // structure must not be null, because every branch depends on its runtime type.
            Type type = structure.GetType();
            if (type.IsPrimitive)
            {
                m.StructureToPtr(structure, ptr, false);
                return;
            }
            FieldInfo[] fields;
            if (type == typeof(string))
            {
                byte[] data = new byte[0];
                // Strings are written with no terminator, and if the type reports neither Ansi nor
                // Unicode, no bytes are written.
                if (type.IsAnsiClass)
                {
                    data = new ASCIIEncoding().GetBytes((string)structure);
                }
                else if (type.IsUnicodeClass)
                {
                    data = Encoding.Unicode.GetBytes((string)structure);
                }
                for (int i = 0; i < data.Length; i++)
                {
                    System.Runtime.InteropServices.Marshal.WriteByte(new IntPtr(ptr.ToInt64() + i), data[i]);
                }
                return;
            }
            // Private and public instance fields are both written, while static fields are
            // excluded.
            fields = type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            // sorting routine because of strange behavior of the fields return order
            for (int x = 0; x < fields.Length - 1; x++)
            {
                for (int y = x + 1; y < fields.Length; y++)
                {
                    // Fields are sorted by their Marshal.OffsetOf position because GetFields does
                    // not guarantee declaration order. These offsets only set the order and are
                    // never used as write positions.
                    if (System.Runtime.InteropServices.Marshal.OffsetOf(type, fields[x].Name).ToInt32() > System.Runtime.InteropServices.Marshal.OffsetOf(type, fields[y].Name).ToInt32())
                    {
                        FieldInfo temp = fields[x];
                        fields[x] = fields[y];
                        fields[y] = temp;
                    }
                }
            }
            try
            {
                int offset = 0;
                foreach (FieldInfo f in fields)
                {
                    // Each field is written at the running offset, which grows by the byte count
                    // each write returns, and no layout padding is inserted. For an int followed
                    // by a byte, the writes land at offsets 0 and 4, for 5 bytes in total.
                    offset += StructureToPtr(f.GetValue(structure), f, new IntPtr(ptr.ToInt64() + offset));
                }
            }
            catch (Exception)
            {
                // The exception is passed on unchanged, and fields written before the failure stay
                // in the buffer.
                throw;
            }
        }

        /// <summary>
        /// Follows the same branch order as the private StructureToPtr and returns the width the
        /// write path uses for the field, without writing anything.
        /// </summary>
        private static int SizeOf(object structure, FieldInfo field)
        {
            // get the byte size of the field
            if (field.FieldType.IsPrimitive)
            {
                // if the type is marked as a primitive, then we can jusy directly put it into the memory block
                return m.SizeOf(structure);
            }
            else if (field.FieldType.IsArray)
            {
                // add the objects in here
                // handle any attributes
                if (field.IsDefined(typeof(System.Runtime.InteropServices.MarshalAsAttribute), false))
                {
                    switch ((field.GetCustomAttributes(typeof(System.Runtime.InteropServices.MarshalAsAttribute), true)[0] as System.Runtime.InteropServices.MarshalAsAttribute).Value)
                    {
                        case System.Runtime.InteropServices.UnmanagedType.ByValArray:
                            System.Runtime.InteropServices.MarshalAsAttribute o = (field.GetCustomAttributes(typeof(System.Runtime.InteropServices.MarshalAsAttribute), true)[0] as System.Runtime.InteropServices.MarshalAsAttribute);
                            // A ByValArray field always counts SizeConst elements whatever the
                            // actual array length, so an int array with SizeConst 4 counts 16
                            // bytes.
                            return m.SizeOf(field.FieldType.GetElementType()) * o.SizeConst;
                        default:
                            throw new MarshalDirectiveException("Don't know how to handle MarshalAsAttribute: " + (field.GetCustomAttributes(typeof(System.Runtime.InteropServices.MarshalAsAttribute), true)[0] as System.Runtime.InteropServices.MarshalAsAttribute).Value.ToString());
                    }
                }
                else
                {
                    if (!field.FieldType.IsPrimitive)
                    {
                        Array o = structure as Array;
                        if (o.Rank > 1)
                        {
                            throw new NotImplementedException("Don't know how to marshal non-primitive type arrays with rank greater than 1");
                        }
                        int j = 0;
                        for (int i = 0; i < o.GetLength(0); i++)
                        {
                            // Each element is sized through the public SizeOf, in the same way the
                            // write path moves its offset per element.
                            j += SizeOf(o.GetValue(i));
                        }
                        return j;

                    }
                    else
                    {
                        // primitive types can be added up individually
                        return (structure as Array).Length * m.SizeOf(field.FieldType);
                    }
                }
            }
            else if (field.IsDefined(typeof(MarshalAsAttribute), false))
            {
                switch ((field.GetCustomAttributes(typeof(MarshalAsAttribute), true)[0] as MarshalAsAttribute).Value)
                {
                    case UnmanagedType.InPlaceLPStr:
                        // string that does not carry its length in its memory, so we will need to propogate it.
                        string str = string.Empty;
                        // As in the write path, a null value gives an empty string.
                        if (structure != null && field.FieldType == typeof(string))
                        {
                            str = (string)structure;
                        }
                        else if (structure != null && field.FieldType == typeof(StringBuilder))
                        {
                            str = ((StringBuilder)structure).ToString();
                        }
                        if ((field.GetCustomAttributes(typeof(MarshalAsAttribute), true)[0] as MarshalAsAttribute).CharSet == CharSet.Ansi)
                        {
                            // GetByteCount gives the same count that GetBytes writes in the write
                            // path, with no terminator added.
                            return new ASCIIEncoding().GetByteCount(str);
                        }
                        else if ((field.GetCustomAttributes(typeof(MarshalAsAttribute), true)[0] as MarshalAsAttribute).CharSet == CharSet.Unicode)
                        {
                            return Encoding.Unicode.GetByteCount(str);
                        }
                        else
                        {
                            throw new ArgumentException("Custom marshal of InPlaceLPStr needs to have CharSet either Ansi or Unicode");
                        }
                    default:
                        throw new ArgumentException("Don't know how to handle attribute: " + (field.GetCustomAttributes(typeof(MarshalAsAttribute), true)[0] as MarshalAsAttribute).ToString());
                }
            }
            else if (field.IsDefined(typeof(System.Runtime.InteropServices.MarshalAsAttribute), false))
            {
                System.Runtime.InteropServices.MarshalAsAttribute attr = (field.GetCustomAttributes(typeof(System.Runtime.InteropServices.MarshalAsAttribute), true)[0] as System.Runtime.InteropServices.MarshalAsAttribute);
                // Ansi counts one byte per character, and every other CharSet counts two.
                int chars = field.DeclaringType.StructLayoutAttribute.CharSet == CharSet.Ansi ? 1 : 2;
                switch (attr.Value)
                {
                    case System.Runtime.InteropServices.UnmanagedType.ByValTStr:
                        // A ByValTStr field always takes its fixed slot whatever the string
                        // length, so SizeConst 8 with Unicode counts 16 bytes.
                        return attr.SizeConst * chars;
                    default:
                        throw new ArgumentException("Don't know how to handle attribute: " + attr.ToString());
                }
            }
            else if (field.FieldType.IsEnum)
            {
                // Enums are sized by their underlying integral type, the type the write path
                // converts them to.
                return m.SizeOf(Enum.GetUnderlyingType(field.FieldType));
            }
            else if (structure != null)
            {
                // A nested non-null object is sized recursively by walking its own fields.
                return SizeOf(structure);
            }
            else
            {
                // A null field counts as the declared type's unmanaged size, the same width the
                // write path reserves.
                return m.SizeOf(field.FieldType);
            }
        }

        /// <summary>
        /// Returns the size of an unmanaged type in bytes.
        /// </summary>
        /// <param name="structure">
        /// The managed object to be sized.
        /// </param>
        /// <returns>
        /// The size of the type in bytes.
        /// </returns>
        public static int SizeOf(object structure)
        {
            // structure must not be null, because its runtime type chooses the branch.
            Type type = structure.GetType();
            if (type.IsPrimitive)
            {
                return m.SizeOf(structure);
            }
            if (type == typeof(string))
            {
                // Strings are sized by character count, one byte each for Ansi and two for
                // Unicode, with no terminator counted.
                if (type.IsAnsiClass)
                {
                    return ((string)structure).Length;
                }
                else if (type.IsUnicodeClass)
                {
                    return ((string)structure).Length * 2;
                }
            }
            FieldInfo[] fields;
            // Fields are not sorted by offset here, because only their sum matters.
            fields = type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            try
            {
                int bytes = 0;
                foreach (FieldInfo f in fields)
                {
                    // The total is the plain sum of field widths with no layout padding, matching
                    // how StructureToPtr moves its offset, so an int and a byte sum to 5.
                    bytes += SizeOf(f.GetValue(structure), f);
                }
                return bytes;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
