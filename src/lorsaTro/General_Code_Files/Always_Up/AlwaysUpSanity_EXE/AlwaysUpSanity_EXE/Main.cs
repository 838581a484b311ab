/*
 * Checks whether a monitored process is still healthy and reports the result as the process exit
 * code. It takes a process id and an optional limit in seconds, reads that process's command line
 * through WMI, and builds a ".ok" file path from the ".dgn" argument after "visualkb.exe". That
 * file's last write time decides between success and restart. Any exception is written to
 * ErrorLog.txt beside the executable and returns its own code.
 */
using System;
using System.IO;
using System.Management;
using System.Reflection;

namespace AlwaysUp_SanityCheck
{
    class Program
    {

        /// <summary>
        /// The values are not consecutive, so callers must compare exact numbers. Main returns only
        /// Success, ErrorAndRestart, FileNotFound, SanityCheckException and SanityCheckDidNothing.
        /// </summary>
        enum SanityOutput
        {
            Success = 0,
            ErrorAndRestart = 1,
            ErrorAndRebootPC = 10,
            ErrorAndNoStart = 100,
            FileNotFound = 2,
            SanityCheckException = 3,
            SanityCheckDidNothing = 4,
        }

        static int Main(string[] args)
        {
            try
            {

                // With no arguments, nothing is checked and the code at the end of Main is
                // returned.
                if( args.Length >= 1 )
                {
                    // A non-numeric pid throws here, and the catch below turns that into
                    // SanityCheckException.
                    int pid = Convert.ToInt32(args[0]);

                    string fileName = String.Empty;

                    // use wmi to get command line of the pid instance.

                    int maxUnreachableSeconds = 60;

                    if (args.Length > 1)
                    {
                        // If parsing fails, TryParse sets the limit to 0, so any file older than
                        // the current instant triggers a restart.
                        Int32.TryParse(args[1], out maxUnreachableSeconds);
                    }
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + pid))
                    {
                        foreach (ManagementObject result in searcher.Get())
                        {
                            string commandLine = result["CommandLine"].ToString();

                            if (commandLine.ToLower().Contains("visualkb.exe"))
                            {
                                // The offset 12 is the length of "visualkb.exe". For example,
                                // `visualkb.exe "C:\a\b.dgn"` leaves `"C:\a\b.dgn"` after Trim.
                                fileName = commandLine.Substring(commandLine.ToLower().IndexOf("visualkb.exe") + 12, commandLine.Length - commandLine.ToLower().IndexOf("visualkb.exe") - 12 ).Trim();
                                // this could be relative in general. and could contain quotes
                                if( fileName.StartsWith("\""))
                                {
                                    fileName = fileName.Substring(1, fileName.Length - 1).Trim();
                                }
                                if( fileName.Length > 1 )
                                {
                                    // This cuts right after ".dgn", which drops any closing quote
                                    // and later arguments. The example becomes `C:\a\b.dgn.ok`.
                                    fileName = fileName.Substring(0, fileName.ToLower().IndexOf(".dgn") + 4) + ".ok";

                                    // and closequote too.
                                    if (fileName.StartsWith("\""))
                                    {
                                        fileName = fileName.Substring(1, fileName.Length - 1).Trim();
                                    }
                                }

                            }

                        }
                    }

                    // If no process matched or its command line lacked "visualkb.exe", fileName is
                    // still empty and File.Exists returns false.
                    if (!File.Exists(fileName))
                    {
                        return (int)SanityOutput.FileNotFound;
                    }

                    // check the write time UTC to see if it's within the limit
                    FileInfo fi = new FileInfo(fileName);
                    DateTime lastWrite = fi.LastWriteTimeUtc;

                    DateTime nowUtc = DateTime.UtcNow;

                    // With a limit of 60, a file written 75 seconds ago fails the check. One
                    // written exactly 60 seconds ago passes.
                    if ((nowUtc - lastWrite).TotalSeconds > maxUnreachableSeconds)
                    {
                        // must retry or fail...
                        return (int)SanityOutput.ErrorAndRestart;
                    }
                    
                    return (int)SanityOutput.Success;

                }
            }
            catch(Exception e)
            {
                // write the error to file so alwaysup log can be reviewed readily.
                try
                {
                    string errorLogPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    errorLogPath = Path.Combine(errorLogPath, "ErrorLog.txt");
                    // Deleting first means the log holds only the most recent error.
                    if( File.Exists(errorLogPath))
                    {
                        File.Delete(errorLogPath);
                    }

                    using(StreamWriter sw = File.CreateText(errorLogPath))
                    {
                        sw.Write( e.Message + " - " + e.StackTrace );
                    }
                }
                catch
                {
                }


                return (int)SanityOutput.SanityCheckException;
            }

            // nothing happened...
            return (int)SanityOutput.SanityCheckDidNothing;

        }
    }
}
