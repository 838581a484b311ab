// Stand-in for System.Management's ManagementObjectSearcher off Windows, where WMI does not exist.
// It answers the one query AlwaysUpSanity_EXE makes, from /proc/<pid>/cmdline.
using System;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private const string CommandLineQuery = "SELECT CommandLine FROM Win32_Process WHERE ProcessId = ";

        private readonly string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        public ManagementObject[] Get()
        {
            // System.Management runs any WQL query; this stub rejects all but one.
            if (!queryString.StartsWith(CommandLineQuery))
            {
                throw new NotSupportedException("Only the process command line query is answered: " + queryString);
            }

            string cmdlineFile = "/proc/" + Int32.Parse(queryString.Substring(CommandLineQuery.Length)) + "/cmdline";
            if (!File.Exists(cmdlineFile))
            {
                return new ManagementObject[0];
            }

            // a Windows command line quotes each argument that holds spaces, the program path first
            string[] arguments = File.ReadAllText(cmdlineFile).TrimEnd('\0').Split('\0');
            return new[] { new ManagementObject(String.Join(" ", arguments.Select(argument => argument.Contains(' ') ? "\"" + argument + "\"" : argument))) };
        }

        public void Dispose()
        {
        }
    }
}
