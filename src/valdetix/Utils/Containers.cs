/*
 * Static helpers that read an IList's count, first element, last element, or an element with its
 * index clamped from above. Each casts the element to the requested type and returns default for
 * an empty list.
 */
using System.Collections;
using UnityEngine;

namespace valdetix.Utils
{
    public partial class Containers
    {
        public static int Length<T>(T array) where T : IList
        {
            return array.Count;
        }

        public static TRetVal First<TRetVal, T>(T array) where T : IList
        {
            int size = Length<T>(array);

            if (size == 0)
            {
                return default(TRetVal);
            }

            // A value that is not a TRetVal makes the cast throw.
            return (TRetVal)array[0];
        }

        public static TRetVal Last<TRetVal, T>(T array) where T : IList
        {
            int size = Length<T>(array);

            if (size == 0)
            {
                return default(TRetVal);
            }

            return (TRetVal)array[size - 1];
        }

        public static TRetVal AtOrLast<TRetVal, T>(T array, int at) where T : IList
        {
            int size = Length<T>(array);

            if (size == 0)
            {
                return default(TRetVal);
            }

            // Only indexes past the end are clamped. For example, size 3 with at 5 reads index 2.
            // Negative indexes are passed through unchanged.
            if (at >= size)
            {
                at = size - 1;
            }

            return (TRetVal)array[at];
        }
    }
}
