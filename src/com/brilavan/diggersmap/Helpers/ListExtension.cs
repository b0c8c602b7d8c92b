/*
 * Lazily splits a sequence into consecutive chunks of at most size items; for example, 5 items
 * with size 2 give 2, 2 and 1. A size below 1 throws ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.brilavan.diggersmap.Helpers
{
    public static class ListExtension
    {
        public static IEnumerable<IEnumerable<T>> IntoBatches<T>(this IEnumerable<T> list, int size)
        {
            if (size < 1)
                throw new ArgumentException();

            IEnumerable<T> rest = list;
            while (rest.Any())
            {
                yield return rest.Take(size);  // the first *size* items
                rest = rest.Skip(size);  // skip the first *size* items
            }
        }
    }
}
