/*
 * Holds a finished process with its exit code and standard output.
 */
using System.Diagnostics;

namespace GarriDex
{
    public class ProcessResult
    {
        public string Output { get; set; }

        public int ExitCode { get; set; }

        public Process Process { get; set; }
    }
}
