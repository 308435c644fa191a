/*
 * Splits a chained reply on the delimiter into a queue of its parts in their original order; empty
 * parts between adjacent delimiters are kept.
 */
using System.Collections.Generic;

namespace PrisaDex
{
    public static class ChainedQueryResponseToQueueOfStringConverter
    {
        public static Queue<string> Convert(string input, char delimitor)
        {
            var result = new Queue<string>();
            foreach (var stringValue in input.Split(delimitor))
            {
                result.Enqueue(stringValue);
            }

            return result;
        }
    }
}
