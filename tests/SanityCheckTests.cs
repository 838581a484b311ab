/*
 * Runs the built AlwaysUpSanity_EXE as a child process and checks only its exit code. One test
 * starts a fake VisualKB process whose argument list holds a VisualKB.exe path and a model, then
 * steers the result through the model's .ok file; two more tests cover missing and malformed
 * arguments.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace AlwaysUp_SanityCheck.Tests
{
    public class SanityCheckTests
    {
        // runs the built program as AlwaysUp does and returns its exit code
        private static int Run(params string[] args)
        {
            using (Process program = Process.Start(Path.Combine(AppContext.BaseDirectory, "AlwaysUpSanity_EXE"), args))
            {
                program.WaitForExit();
                return program.ExitCode;
            }
        }

        [Fact]
        public void ChecksTheAgeOfTheVisualKBModelsOkFile()
        {
            string model = Path.Combine(Path.GetTempPath(), "VisualKB model " + Guid.NewGuid() + ".dgn");
            string okFile = model + ".ok";
            // a stand-in VisualKB process: its command line holds VisualKB.exe and the model
            using (Process visualKB = Process.Start("bash", new[] { "-c", "sleep 300; :", "/opt/VisualKB/VisualKB.exe", model }))
            {
                try
                {
                    string pid = visualKB.Id.ToString();
                    // With no .ok file the result is 2, with a fresh one 0, with one two minutes
                    // old 1, and 0 again when "300" is passed as the second argument.
                    Assert.Equal(2, Run(pid));
                    File.WriteAllText(okFile, "");
                    Assert.Equal(0, Run(pid));
                    File.SetLastWriteTimeUtc(okFile, DateTime.UtcNow.AddSeconds(-120));
                    Assert.Equal(1, Run(pid));
                    Assert.Equal(0, Run(pid, "300"));
                    // The test runner's own process has no VisualKB command line, which also gives
                    // 2.
                    Assert.Equal(2, Run(Environment.ProcessId.ToString()));
                }
                finally
                {
                    // Kill(true) also ends the sleep child, so no process outlives the test.
                    visualKB.Kill(true);
                    File.Delete(okFile);
                }
            }
        }

        [Fact]
        public void DoesNothingWithoutArguments()
        {
            Assert.Equal(4, Run());
        }

        [Fact]
        public void LogsAnErrorBesideTheProgram()
        {
            string errorLog = Path.Combine(AppContext.BaseDirectory, "ErrorLog.txt");
            File.Delete(errorLog);
            // A pid that is not a number gives 3 and writes the parse error to ErrorLog.txt beside
            // the program.
            Assert.Equal(3, Run("abc"));
            Assert.Contains("'abc' was not in a correct format", File.ReadAllText(errorLog));
        }
    }
}
