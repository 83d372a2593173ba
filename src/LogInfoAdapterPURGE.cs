/*
 * Wraps one purge result string as a published, filterable count for the Purge Log activity;
 * int.Parse throws on empty or non-numeric text.
 */
using Microsoft.SystemCenter.Orchestrator.Integration;

namespace eXtendedLogging
{
    [ActivityData]
    public class LogInfoAdapterPURGE
    {
        int numberOfLogRemoved;

        public LogInfoAdapterPURGE(string result)
        {
            numberOfLogRemoved = int.Parse(result);
        }

        [ActivityOutput("Number of Log Removed", Description = "Number of Log removed from database")]
        [ActivityFilter]
        public int number_Of_Log_Removed
        {
            get { return numberOfLogRemoved; }
        }

    }
}
