/*
 * Converts between rectangular multi-dimensional arrays and jagged arrays, and adds an in-place
 * element move, a typed copy of an object array and uppercase hex output for bytes. ToMatrix first
 * measures the jagged input with GetLengths, which keeps the longest sub-array at each depth. It
 * then fills the result either by a sequential row-major walk or by tagging every element with its
 * index vector in parallel. Gaps left by short or null rows keep default values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;

namespace System
{
    public static class ArrayExtensions
    {
        #region ToJagged Extensions
        /// <summary>
        /// Cast&lt;object&gt; yields elements in row-major order, so grouping consecutive runs of
        /// one dimension's length rebuilds that dimension, innermost first. Example, a 2x3 array:
        /// pass i=1 groups 6 items by index/3 into two TElement[3], then the final wrapper makes a
        /// TElement[][] of length 2. If any dimension has length zero there are no items, so the
        /// outer array comes out empty.
        /// </summary>
        private static object ToJagged<TElement>(this Array elements)
        {
            var objElements = elements.Cast<object>();
            var jaggedType = typeof(TElement);

            for (var i = (elements.Rank - 1); i > 0; i--)
            {
                var rankLength = elements.GetLongLength(i);
                objElements = objElements.Select((o, subIndex) => new { o, i = subIndex }).GroupBy(oi => (oi.i / rankLength), oi => oi.o).Select(g =>
                {
                    var groupElements = g.ToArray();
                    var subArray = Array.CreateInstance(jaggedType, new long[] { groupElements.LongLength });
                    groupElements.CopyTo(subArray, 0);
                    return (object)subArray;
                }).ToArray();
                // Each pass nests the element type one level deeper, for the next pass and for the
                // final wrapper.
                jaggedType = jaggedType.MakeArrayType();
            }

            var objArr = (Array)objElements.ToArray();
            var result = Array.CreateInstance(jaggedType, new long[] { objArr.LongLength });
            objArr.CopyTo(result, 0);
            return result;
        }

        public static TElement[][] ToJagged<TElement>(this TElement[,] elements)
        {
            return (TElement[][])ToJagged<TElement>((Array)elements);
        }

        public static TElement[][][] ToJagged<TElement>(this TElement[,,] elements)
        {
            return (TElement[][][])ToJagged<TElement>((Array)elements);
        }
        #endregion ToJagged Extensions

        #region ToArray Extensions
        /// <summary>
        /// Example, {{1,2},{3},null} at rank 2: the outer length is 3 and the rows measure 2, 1 and
        /// 0, giving {3,2}. A null row reaches the null branch because the extension call is
        /// static.
        /// </summary>
        private static long[] GetLengths(this Array elementArrays, int rank)
        {
            if (elementArrays == null)
            {
                // assume rank length 0's if last elementArray of rank is an empty array (or is null)
                return Enumerable.Repeat<long>(0, rank).ToArray();
            }

            if (rank == 0)
            {
                return new long[0];
            }

            if (rank == 1)
            {
                // last rank is the length of the elements' array and the ending sub-array lengths
                return new long[] { elementArrays.LongLength };
            }

            // Aggregate is seeded with zero lengths, so an empty outer array at rank 2 or more
            // measures as zero in every inner dimension.
            var ranksLenghts = elementArrays.Cast<Array>().Select(subArray => subArray.GetLengths(rank - 1))
                .Aggregate(Enumerable.Repeat<long>(0, rank - 1).ToArray(), (a, b) => a.Select((l, i) => Math.Max(l, b[i])).ToArray());

            return new long[] { elementArrays.LongLength }.Concat(ranksLenghts).ToArray();
        }

        /// <summary>
        /// Each leaf creates its own long[ranks] key with only the last index set. Each enclosing
        /// level then writes its own index into that same key as the item passes up, so the key is
        /// complete at the top. PLINQ's indexed Select and SelectMany give each item's position in
        /// its own source array. Cells that no item reaches keep default(TElement). Returns null
        /// for zero ranks.
        /// </summary>
        private static Array GetJaggedArrayInParallel<TElement>(this Array elementsArray, long[] lengths)
        {
            var ranks = lengths.Length;
            if (ranks == 0) return null;
            var lastRank = ranks - 1;

            Func<Array, int, IEnumerable<KeyValuePair<long[], TElement>>> getAllElements = null;
            getAllElements = (array, currentRank) =>
            {
                if (array == null)
                    return ParallelEnumerable.Empty<KeyValuePair<long[], TElement>>();
                if (currentRank == lastRank)
                {
                    return array.Cast<TElement>().AsParallel()
                        .Select((elem, i) =>
                        {
                            var pair = new KeyValuePair<long[], TElement>(new long[ranks], elem);
                            pair.Key[currentRank] = i;
                            return pair;
                        });
                }

                return array.Cast<Array>().AsParallel()
                    .SelectMany((arr, i) => getAllElements(arr, currentRank + 1)
                        .Select(elem =>
                        {
                            elem.Key[currentRank] = i;
                            return elem;
                        })
                    );
            };

            var srcElements = getAllElements(elementsArray, 0);
            var result = Array.CreateInstance(typeof(TElement), lengths);

            srcElements.AsParallel().ForAll(elem =>
            {
                result.SetValue(elem.Value, elem.Key);
            });

            return result;
        }

        /// <summary>
        /// The sequential fill has two parts. getAllElements flattens the input in row-major order,
        /// padded to the measured lengths. copyElements then visits every result index in that same
        /// order, taking one item per cell from a single enumerator. Example, {{1,2},{3}} with
        /// lengths {2,2} yields 1,2,3,0 for int, written to [0,0],[0,1],[1,0],[1,1].
        /// </summary>
        private static Array GetJaggedArray<TElement>(this Array elementsArray, long[] lengths)
        {
            // Outer arrays with more than 1048576 entries go to the parallel builder, even when
            // ToMatrix was called with inParallel false.
            if (elementsArray.LongLength > 1048576L)
                return elementsArray.GetJaggedArrayInParallel<TElement>(lengths);

            var ranks = lengths.Length;
            if (ranks == 0) return null;
            var lastRank = ranks - 1;

            Func<Array, int, IEnumerable<TElement>> getAllElements = null;
            // When remainingRanks reaches 1, the array is cast straight to TElement[], which
            // yields its elements in order. Null or short sub-arrays are padded to the measured
            // lengths with default values.
            getAllElements = (array, remainingRanks) => remainingRanks == 1
                ? ((TElement[])array ?? new TElement[0]).Concat(Enumerable.Repeat(default(TElement), (int)(lengths[lastRank] - (array == null ? 0 : array.LongLength))))
                : (array == null ? new Array[0] : array.Cast<Array>()).Concat(Enumerable.Repeat<Array>(null, (int)(lengths[ranks - remainingRanks] - (array == null ? 0 : array.LongLength))))
                    .SelectMany(arr => getAllElements(arr, remainingRanks - 1));

            Action<IEnumerator<TElement>, Array, long[], int> copyElements = null;
            // Recurses one rank per call over one shared position vector. Each level resets its
            // index to 0 before looping, so inner indices restart for every outer step. The
            // top-level call passes null, and the vector is allocated at rank 0.
            copyElements = (src, dst, currentPos, currentRank) =>
            {
                if (currentRank == 0)
                {
                    currentPos = new long[lengths.Length];
                }

                if (currentRank == lastRank)
                {
                    currentPos[currentRank] = 0;
                    // Reads exactly lengths[currentRank] items per row; shorter sub-arrays are
                    // padded by getAllElements, so the enumerator stays in step with the position.
                    while (currentPos[currentRank] < lengths[currentRank])
                    {
                        src.MoveNext();
                        dst.SetValue(src.Current, currentPos);
                        currentPos[currentRank]++;
                    }
                }

                else
                {
                    currentPos[currentRank] = 0;
                    while (currentPos[currentRank] < lengths[currentRank])
                    {
                        copyElements(src, dst, currentPos, currentRank + 1);
                        currentPos[currentRank]++;
                    }
                }
            };

            var sourceElements = getAllElements(elementsArray, ranks);
            var enumerator = sourceElements.GetEnumerator();
            var result = Array.CreateInstance(typeof(TElement), lengths);

            copyElements(enumerator, result, null, 0);

            return result;
        }

        /// <summary>
        /// Transforms and infinitely (same number of ranks) nested 2x array into a Matrix (a multi-ranked dimentional single array).
        /// </summary>
        /// <typeparam name="TElement"></typeparam>
        /// <param name="elements">An infinitely nested array</param>
        /// <returns></returns>
        public static TElement[,] ToMatrix<TElement>(this TElement[][] elements, [Optional, DefaultParameterValue(false)]bool inParallel)
        {
            // Example, {{1,2,3},{4}} measures {2,3}, so the result is 2x3 and row 1 holds 4
            // followed by two defaults.
            var lengths = elements.GetLengths(2);

            var result = inParallel
                ? elements.GetJaggedArrayInParallel<TElement>(lengths)
                : elements.GetJaggedArray<TElement>(lengths);

            return (TElement[,])result;
        }

        /// <summary>
        /// Transforms and infinitely (same number of ranks) nested 3x array into a Matrix (a multi-ranked dimentional single array).
        /// </summary>
        /// <typeparam name="TElement"></typeparam>
        /// <param name="elements">An infinitely nested array</param>
        /// <returns></returns>
        public static TElement[,,] ToMatrix<TElement>(this TElement[][][] elements, [Optional, DefaultParameterValue(false)]bool inParallel)
        {
            var lengths = elements.GetLengths(3);

            var result = inParallel
                ? elements.GetJaggedArrayInParallel<TElement>(lengths)
                : elements.GetJaggedArray<TElement>(lengths);
            return (TElement[,,])result;
        }
        #endregion ToArray Extensions


        #region Move Extension
        /// <summary>
        /// Takes the element out of srcIndex and reinserts it at dstIndex, shifting the elements in
        /// between one place to close the gap. Out-of-range indices throw
        /// ArgumentOutOfRangeException, and equal indices change nothing.
        /// </summary>
        public static void Move<TElement>(this TElement[] @this, Int32 srcIndex, Int32 dstIndex)
        {
            if (@this == null)
            {
                throw new ArgumentNullException("this");
            }

            if (srcIndex < 0 || srcIndex >= @this.Length)
            {
                throw new ArgumentOutOfRangeException("srcIndex");
            }

            if (dstIndex < 0 || dstIndex >= @this.Length)
            {
                throw new ArgumentOutOfRangeException("dstIndex");
            }

            if (srcIndex == dstIndex)
            {
                return;
            }

            var element = @this[srcIndex];

            if (srcIndex < dstIndex)
            {
                // Example, [a,b,c,d] Move(0,2): copying 2 items from index 1 to index 0 gives
                // [b,c,c,d], then a goes to index 2, giving [b,c,a,d].
                Array.Copy(@this, srcIndex + 1, @this, srcIndex, dstIndex - srcIndex);
            }

            else
            {
                // Array.Copy handles the overlap as if through a temporary copy. Example,
                // [a,b,c,d] Move(3,1): the copy gives [a,b,b,c], then d goes to index 1, giving
                // [a,d,b,c].
                Array.Copy(@this, dstIndex, @this, dstIndex + 1, srcIndex - dstIndex);
            }

            @this[dstIndex] = element;
        }
        #endregion Move Extension


        #region GetCastedCopy Extension
        /// <summary>
        /// Array.Copy converts each object to TElement, unboxing value types, and throws
        /// InvalidCastException if an element cannot be converted.
        /// </summary>
        public static TElement[] GetCastedCopy<TElement>(this Object[] array)
        {
            var length = array.Length;
            var result = new TElement[length];
            Array.Copy(array, result, length);
            return result;
        }
        #endregion GetCastedCopy Extension


        #region ToHexString Extension
        /// <summary>
        /// Each byte value maps to its two uppercase hex chars packed into one uint, with the first
        /// char in the low 16 bits. Example, 0xAB: 'A' 0x41 plus 'B' 0x42 &lt;&lt; 16 = 0x00420041.
        /// </summary>
        static readonly uint[] Lookup32 = Enumerable.Range(0, 256).Select(i => i.ToString("X2")).Select(s => s[0] + ((uint)s[1] << 16)).ToArray();

        public static string ToHexString(this byte[] @this)
        {
            if (@this == null)
            {
                return null;
            }

            var result = new uint[@this.Length];

            for (var i = 0; i < @this.Length; i++)
            {
                result[i] = Lookup32[@this[i]];
            }

            // Pinning stops the array from moving while it is read as text. On a little-endian
            // machine each uint lies in memory low char first, so Length*2 UTF-16 chars read back
            // in order. For example, {0x0F,0xA0} gives "0FA0".
            var handle = GCHandle.Alloc(result, GCHandleType.Pinned);

            try
            {
                return Marshal.PtrToStringUni(handle.AddrOfPinnedObject(), @this.Length * 2);
            }

            finally
            {
                handle.Free();
            }
        }
        #endregion ToHexString Extension
    }
}
