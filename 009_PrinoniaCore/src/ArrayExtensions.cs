using System;
using System.Collections;
using System.Collections.Generic;

namespace Prinonia.Core
{
	public static class ArrayExtensions
	{
		/// <summary>
		/// Both null counts as equal only under NullsAre.Equal; a null against a non-null is always
		/// different.
		/// </summary>
		static bool SameValue(object a, object b, NullsAre nullsAre)
		{
			if (a == null)
			{
				if (nullsAre == NullsAre.Different || b != null)
					return false;
			}
			else
			{
				// If only one side is an array, the "as" cast yields null on the other side and
				// SameAs returns false for it, so an array never equals a non-array.
				if (a is Array || b is Array)
				{
					if (!(a as Array).SameAs(b as Array, nullsAre))
						return false;
				}
				else
				{
					// Leaf values use virtual Equals, so boxed values of different types (an int 1
					// and a long 1) compare as different.
					if (!a.Equals(b))
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// It tells, using a deep search, are the two arrays the same or not.
		/// </summary>
		/// <param name="x">One array.</param>
		/// <param name="y">Another array.</param>
		/// <param name="nullsAre">By default it returns false for null arrays but this option may be used to make them equal.</param>
		/// <returns>True if the arrays have the same structure and values.</returns>
		public static bool SameAs(this Array x, Array y, NullsAre nullsAre = NullsAre.Different)
		{
			// if both are null
			if (nullsAre == NullsAre.Equal && x == null && y == null)
				return true;

			// if one is null or the array ranks are different
			if (x == null || y == null || x.Rank != y.Rank || x.GetLength(0) != y.GetLength(0))
				return false;

			/* In general we would use a classic index array and for(int i = 0; i < rank; ++i) ... then f(i = idx[ i ]) but
             * this works only for normal lower-bound-zero arrays. For non-lower-bound-zero arrays Array provides set of very
             * useful functions (see https://docs.microsoft.com/en-us/dotnet/api/system.array?view=netframework-4.7.1) but
             * GetIndices() requires an extra memory allocation for each enumeration. Therefore, for ranks 1,2,3 (and this is what
             * our code uses mostly) we offer custom versions for the fastest performance and for higher ranks we enumerate
             * all indices with AllIndicesOf(). */
			if (x.Rank == 1)
			{
				// just 1D
				for (int i = 0; i < x.GetLength(0); ++i)
					if (!SameValue(x.GetValue(i), y.GetValue(i), nullsAre))
						return false;
			}
			else if (x.Rank == 2)
			{
				// 2D special case
				if (x.GetLength(1) != y.GetLength(1))
					return false;

				// The first dimension length was already compared above, so only the second is
				// checked before looping.
				for (int i = 0; i < x.GetLength(0); ++i)
					for (int j = 0; j < x.GetLength(1); ++j)
						if (!SameValue(x.GetValue(i, j), y.GetValue(i, j), nullsAre))
							return false;
			}
			else if (x.Rank == 3)
			{
				// 3D special case
				if (x.GetLength(1) != y.GetLength(1))
					return false;

				if (x.GetLength(2) != y.GetLength(2))
					return false;

				// GetValue with zero-based indices assumes lower bounds of zero; arrays with other
				// lower bounds throw or compare the wrong cells.
				for (int i = 0; i < x.GetLength(0); ++i)
					for (int j = 0; j < x.GetLength(1); ++j)
						for (int k = 0; k < x.GetLength(2); ++k)
							if (!SameValue(x.GetValue(i, j, k), y.GetValue(i, j, k), nullsAre))
								return false;
			}
			else
			{
				// >3D general case
				// first test the dimensions
				for (int i = 0; i < x.Rank; ++i)
					if (x.GetLength(i) != y.GetLength(i))
						return false;

				// loop the indices
				foreach (var idx in AllIndicesOf(x))
					if (!SameValue(x.GetValue(idx), y.GetValue(idx), nullsAre))
						return false;
			}

			// return always true
			return true;
		}

		/// <summary>
		/// Yields every index tuple in row-major order, for example [0,0], [0,1], [1,0], [1,1] for
		/// a 2x2 array. The same int[] instance is yielded every time and mutated afterwards, so
		/// callers must copy it if they keep it. A zero-length dimension still yields the all-zero
		/// index once.
		/// </summary>
		public static IEnumerable<int[]> AllIndicesOf(Array a)
		{
			// stack and stack pointer
			int[] stack = new int[a.Rank];
			// The stack pointer starts at the last dimension, which varies fastest.
			int sp = stack.Length - 1;

			// first output value, the 0*..0 index
			yield return stack;

			// loop while stack is not empty
			while (sp != -1)
			{
				// fetch top element, have we reached the end of dimension?
				if (stack[sp] < a.GetLength(sp) - 1)
				{
					// increment element at top
					stack[sp] += 1;

					// output it if we are at the bottom dimension (lowest level)
					if (sp == stack.Length - 1)
						yield return stack;
					else
					{
						// bottom level not reached, decrement stack pointer and reset
						sp += 1;
						// Set to -1 so that the next increment at this level produces 0.
						stack[sp] = -1;
					}
				}
				else
				{
					// reached the end, drop down one level
					sp -= 1;
				}
			}
		}
	}
}
