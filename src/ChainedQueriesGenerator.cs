/*
 * Packs query strings, in order, into delimiter-joined batches so several can be sent together,
 * starting a new batch whenever the next query would not fit under maxLength; an empty input list
 * gives an empty result.
 */
using System;
using System.Collections.Generic;

namespace PrisaDex
{
    public static class ChainedQueriesGenerator
    {
        public static IList<string> FromListOfQueries(IList<string> queries, char delimiter, int maxLength)
        {
            var chainedQueries = new List<string>();
            var querySet = string.Empty;
            foreach (var query in queries)
            {
                if (query.Length > maxLength)
                {
                    throw new ArgumentOutOfRangeException(
                        $"The length of {query} = '{query.Length}' must not be greater than {maxLength}.");
                }

                // The delimiter is not counted in this test, so a joined batch of length s + 1 + q
                // never exceeds maxLength: with maxLength 10, "AB" plus a 7-character query gives
                // 9 < 10 and joins to exactly 10 characters, while an 8-character query starts a
                // new batch.
                if (querySet != string.Empty && query.Length + querySet.Length >= maxLength)
                {
                    chainedQueries.Add(querySet);
                    querySet = string.Empty;
                }

                if (querySet == string.Empty)
                {
                    querySet = query;
                }
                else
                {
                    querySet += delimiter + query;
                }
            }

            if (querySet != string.Empty)
            {
                chainedQueries.Add(querySet);
            }

            return chainedQueries;
        }
    }
}
