/*
 * Decides whether the temperature instrument is already doing anything. It sends one combined
 * query for the heater range and ramp status of outputs 1 through 4, then reports active as soon
 * as any reply field is not "0".
 */
using System;
using PrisaDex.MCSPlatform.Interfaces;
using MCSPlatformCommon.Communicators;

namespace PrisaDex.PrisaDex336
{
    public class ActivityChecker : IActivityChecker
    {
        private readonly ICommunicator communicator;

        public ActivityChecker(ICommunicator communicator)
        {
            this.communicator = communicator;
        }

        public bool CheckIfInstrumentIsActive()
        {
            string queries = this.BuildRangeQueries() + this.BuildRampStatusQueries();
            // Each built query ends in ';', so the last separator is trimmed to leave eight
            // queries, "RANGE? 1;...;RANGE? 4;RAMPST? 1;...;RAMPST? 4".
            queries = queries.TrimEnd(";".ToCharArray());
            var responses = this.communicator.Query(queries).Split(";".ToCharArray());
            foreach (var response in responses)
            {
                // Only an exact "0" counts as idle, so a reply of "2" for any output, or any other
                // text, makes the instrument count as active.
                bool isAnyOutPutEnabled = response != "0";
                if (isAnyOutPutEnabled)
                {
                    return true;
                }
            }

            return false;
        }

        private string BuildRangeQueries()
        {
            string command = "RANGE?";
            var queries = string.Empty;
            for (int i = 1; i <= 4; i++)
            {
                queries += $"{command} {i}" + ";";
            }

            return queries;
        }

        private string BuildRampStatusQueries()
        {
            string command = "RAMPST?";
            var queries = string.Empty;
            for (int i = 1; i <= 4; i++)
            {
                queries += $"{command} {i}" + ";";
            }

            return queries;
        }
    }
}
