// Stand-in for System.Management's ManagementObject off Windows: one Win32_Process result, its CommandLine.
using System;

namespace System.Management
{
    public class ManagementObject
    {
        private readonly string commandLine;

        /// <summary>
        /// Takes the CommandLine value itself, where the real constructor takes a WMI object path.
        /// </summary>
        public ManagementObject(string commandLine)
        {
            this.commandLine = commandLine;
        }

        public object this[string propertyName]
        {
            get
            {
                if (propertyName != "CommandLine")
                {
                    // Unknown names throw ArgumentException here, unlike the real class, which
                    // throws ManagementException.
                    throw new ArgumentException("Not found: " + propertyName);
                }
                return commandLine;
            }
        }
    }
}
