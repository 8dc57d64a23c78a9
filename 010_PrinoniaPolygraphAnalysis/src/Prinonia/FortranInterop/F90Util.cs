/*
 * Turns results from native-style getter callbacks into managed values. Each get helper allocates
 * a buffer of the requested shape and passes it to the getter to fill in place. It then returns
 * the buffer as is or converts it: byte rows become trimmed ASCII strings, an int flag becomes a
 * bool, and separate date and time arrays become a DateTime. makedate and maketime format a
 * DateTime back into space-padded text. getMDASlice reads one int or a one-dimensional run of ints
 * out of a multidimensional array, as set out by MDSliceSpec objects.
 */
using System;
using System.Text;

namespace Prinonia.FortranInterop
{
    static class F90Util
    {
        /// <summary>
        /// Scalar getters take a ref, and array getters receive a caller-allocated array of the
        /// stated rank. BoolGetter reports a bool as an int.
        /// </summary>
        internal delegate void StringGetter(StringBuilder value);
        internal delegate void StringAD1Getter(byte[,] value);
        internal delegate void StringAD2Getter(byte[,,] value);
        internal delegate void StringAD3Getter(byte[,,,] value);
        internal delegate void IntGetter(ref int value);
        internal delegate void BoolGetter(ref int value);
        internal delegate void FloatGetter(ref float value);
        internal delegate void IntAD1Getter(int[] value);
        internal delegate void IntAD2Getter(int[,] value);
        internal delegate void IntAD3Getter(int[,,] value);
        internal delegate void IntAD4Getter(int[,,,] value);
        internal delegate void IntAD5Getter(int[,,,,] value);
        internal delegate void FloatAD1Getter(float[] value);
        internal delegate void FloatAD2Getter(float[,] value);
        internal delegate void FloatAD3Getter(float[,,] value);
        internal delegate void BoolAD1Getter(bool[] value);
        internal delegate void BoolAD2Getter(bool[,] value);

        internal delegate void DateGetter(int[] month_day_year);
        internal delegate void TimeGetter(int[] hour_minute_second);

        #region getString

        /// <summary>
        /// The builder starts with capacity length for the getter to write into. Setting Length
        /// then forces exactly length characters, padding with NUL characters or cutting off the
        /// excess, before white space at both ends is trimmed.
        /// </summary>
        public static string getString(StringGetter getter, int length)
        {
            StringBuilder sb = new StringBuilder(length);
            getter(sb);
            sb.Length = length;
            return sb.ToString().Trim();
        }

        /// <summary>
        /// Each string is one row of the byte array. With dim 2 and length 4 the getter fills 8
        /// bytes, and row i, b[i,0] to b[i,3], is decoded as ASCII and trimmed.
        /// </summary>
        public static string[] getStrings(StringAD1Getter getter, int length, int dim)
        {
            byte[,] b = new byte[dim, length];
            getter(b);
            string[] strings = new string[dim];
            for (int i = 0; i < dim; i++)
            {
                byte[] string_byte = new byte[length];
                for (int j = 0; j < length; j++)
                    string_byte[j] = b[i, j];
                strings[i] = Encoding.ASCII.GetString(string_byte).Trim();
            }
            return strings;
        }

        public static string[,] getStrings(StringAD2Getter getter, int length, int dim1, int dim2)
        {
            // The string bytes sit in the last dimension, so strings[i, j] comes from b[i, j, 0]
            // to b[i, j, length-1].
            byte[,,] b = new byte[dim1, dim2, length];
            string[,] strings = new string[dim1, dim2];
            getter(b);
            for (int i = 0; i < dim1; i++)
                for (int j = 0; j < dim2; j++)
                {
                    byte[] string_byte = new byte[length];
                    for (int k = 0; k < length; k++)
                        string_byte[k] = b[i, j, k];
                    strings[i, j] = Encoding.ASCII.GetString(string_byte).Trim();
                }
            return strings;
        }

        #endregion

        #region getBool

        /// <summary>
        /// Any nonzero value from the getter counts as true, so both 1 and -1 give true. A getter
        /// that leaves the value untouched gives false.
        /// </summary>
        public static bool getBool(BoolGetter getter)
        {
            int b = 0;
            getter(ref b);
            return (b != 0);
        }

        /// <summary>
        /// This and the array helpers below allocate a zeroed array of the requested dimensions,
        /// let the getter fill it in place and return it, so any element the getter skips stays at
        /// its default.
        /// </summary>
        public static bool[] getBools(BoolAD1Getter getter, int dim)
        {
            bool[] data = new bool[dim];
            getter(data);
            return data;
        }

        public static bool[,] getBools(BoolAD2Getter getter, int dim1, int dim2)
        {
            bool[,] data = new bool[dim1, dim2];
            getter(data);
            return data;
        }

        #endregion

        #region getInt

        public static int getInt(IntGetter getter)
        {
            // Starts at 0, so a getter that writes nothing yields 0.
            int i = 0;
            getter(ref i);
            return i;
        }

        #endregion

        #region getFloat

        public static float getFloat(FloatGetter getter)
        {
            float f = 0;
            getter(ref f);
            return f;
        }

        public static float[] getFloats(FloatAD1Getter getter, int dim)
        {
            float[] data = new float[dim];
            getter(data);
            return data;
        }

        public static float[,] getFloats(FloatAD2Getter getter, int dim1, int dim2)
        {
            float[,] data = new float[dim1, dim2];
            getter(data);
            return data;
        }

        public static float[,,] getFloats(FloatAD3Getter getter, int dim1, int dim2, int dim3)
        {
            float[,,] data = new float[dim1, dim2, dim3];
            getter(data);
            return data;
        }

        #endregion

        #region getInt

        public static int[] getInts(IntAD1Getter getter, int dim)
        {
            int[] data = new int[dim];
            getter(data);
            return data;
        }

        public static int[,] getInts(IntAD2Getter getter, int dim1, int dim2)
        {
            int[,] data = new int[dim1, dim2];
            getter(data);
            return data;
        }

        public static int[,,] getInts(IntAD3Getter getter, int dim1, int dim2, int dim3)
        {
            int[,,] data = new int[dim1, dim2, dim3];
            getter(data);
            return data;
        }

        public static int[,,,] getInts(IntAD4Getter getter, int dim1, int dim2, int dim3, int dim4)
        {
            int[,,,] data = new int[dim1, dim2, dim3, dim4];
            getter(data);
            return data;
        }

        public static int[,,,,] getInts(IntAD5Getter getter, int dim1, int dim2, int dim3, int dim4, int dim5)
        {
            int[,,,,] data = new int[dim1, dim2, dim3, dim4, dim5];
            getter(data);
            return data;
        }

        #endregion

        #region getDateTime

        public static DateTime getDateTime(DateGetter dategetter, TimeGetter timegetter)
        {
            int[] date = new int[3];
            int[] time = new int[3];
            dategetter(date);
            timegetter(time);

            //necessary to get rid of the century offset
            if (date[2] < 2000) date[2] += 1900;
                
            // date holds month, day and year and time holds hour, minute and second, in that
            // order; a reported year of 99 becomes 1999 through the adjustment above. DateTime
            // throws ArgumentOutOfRangeException if any part is out of range.
            return new DateTime(date[2], date[0], date[1], time[0], time[1], time[2]);
        }

        public static string makedate(DateTime datetime)
        {
            // Fields are right-aligned and padded with spaces, not zeros, so month 3 comes out as
            // " 3" between the slashes.
            return string.Format("{0,4}", datetime.Year) + "/" +
                 string.Format("{0,2}", datetime.Month) + "/" +
                 string.Format("{0,2}", datetime.Day);
        }

        public static string maketime(DateTime datetime)
        {
            // Uses the same padding as makedate: each part is at least two characters wide, so 5
            // seconds appears as " 5".
            return string.Format("{0,2}", datetime.Hour) + ":" +
                 string.Format("{0,2}", datetime.Minute) + ":" +
                 string.Format("{0,2}", datetime.Second);
        }
        #endregion

        #region getMDASlice
        ///
        /// Returns a slice of a multidimensional array that was returned by an Fortran 90 interop method.
        /// The arrays passed to the interop method are structured as follows:
        /// [question, chart, chn, section]
        /// 
        public static int[] getMDASlice(System.Array mdarray, MDSliceSpec[] sliceSpecs)
        {
            // Every dimension needs exactly one spec, either a fixed Index or a From..To range.
            if (mdarray.Rank != sliceSpecs.Length)
            {
                throw new ArgumentException("The number of slice specs does not match the rank of the array");
            }

            // coords holds the position to read. Fixed indexes are stored in the loop below, and
            // the ranged dimension, if any, is set later while filling the result.
            long[] coords = new long[mdarray.Rank];

            // -1 means no range has been seen yet. A second ranged spec is rejected so that the
            // result stays one-dimensional.
            int rangeLength = -1;
            int rangeDimIndex = -1;

            for (int i = 0; i < sliceSpecs.Length; i++)
            {
                if (sliceSpecs[i].Index == -1)
                {
                    if (rangeLength != -1)
                        throw new ArgumentException("Slice spec would return another multidimensional array.");
                    // A spec with Index -1 is the ranged one, and its length is To - From, so a
                    // range from 0 to 4 yields four elements.
                    rangeLength = sliceSpecs[i].To - sliceSpecs[i].From;
                    rangeDimIndex = i;

                    if (rangeLength > mdarray.GetLength(rangeDimIndex))
                        throw new ArgumentException("The range specified (from: " + sliceSpecs[i].From + ", to: " + sliceSpecs[i].To + ") is invalid.");
                }
                else
                {
                    coords[i] = sliceSpecs[i].Index;
                    // Fixed indexes are checked only against the upper bound, since MDSliceSpec
                    // already rejects negative indexes.
                    if (coords[i] >= mdarray.GetLength(i))
                        throw new IndexOutOfRangeException("Index for dimension " + i + " is out of bounds.");
                }
            }

            if (rangeDimIndex == -1)
            {
                // With no ranged dimension, the single element at coords is returned as a
                // one-element array.
                return new[] { (int)mdarray.GetValue(coords) };
            }

            // For an array shaped [4,3,2,5] with specs Index 1, Index 0, Index 1 and a range from
            // 0 to 5, the result is the five values at [1,0,1,0] through [1,0,1,4].
            int[] arr = new int[rangeLength];
            for (int i = 0; i < rangeLength; i++)
            {
                // The ranged dimension is filled from From up to the range length, so From shifts
                // the start. A range 2..5 returns elements 2, 3 and 4.
                coords[rangeDimIndex] = sliceSpecs[rangeDimIndex].From + i;
                // Each element is unboxed straight to int, so the array's element type must be int
                // or the cast throws InvalidCastException.
                arr[i] = (int)mdarray.GetValue(coords);
            }
            return arr;
        }

        /// <summary>
        /// Describes one dimension of a slice. The range constructor sets Index to -1 to mark the
        /// dimension as ranged, while the index constructor leaves From and To at 0.
        /// </summary>
        public class MDSliceSpec
        {

            public int From { get; private set; }
            public int To { get; private set; }
            public int Index { get; private set; }

            public MDSliceSpec(int from, int to)
            {
                // Zero is accepted for both bounds. To is exclusive, so from must be strictly
                // below to and an empty range cannot be built.
                if (from < 0 || to < 0) throw new ArgumentOutOfRangeException("Indices must be positive values.");
                if (from >= to) throw new ArgumentOutOfRangeException("From must be less than to.");
                From = from;
                To = to;
                Index = -1;
            }

            public MDSliceSpec(int index)
            {
                if (index < 0) throw new ArgumentOutOfRangeException("Index must be a positive value.");
                Index = index;
            }
        }

        #endregion

    }
}
