/*
 * Runs the built program once per command as a separate process and checks its effects on disk,
 * its output and its log file. The FtpServer fixture is created once for the whole class, so every
 * test shares one server Root and each test uses remote folder names no other test touches. xunit
 * builds a new instance per test, so each test gets a fresh empty local folder, which Dispose
 * removes afterwards. The log file sits beside the test binaries and keeps growing across runs, so
 * log checks look only at the text a run appends.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace egFtpBackup.Tests
{
    /// <summary>
    /// Runs the built program as its users do, one process a command, against the FTP server's Root.
    /// </summary>
    public class ProgramTests : IClassFixture<FtpServer>, IDisposable
    {
        private string _root;
        /// <summary>
        /// This initializer runs for every test instance, so no local files carry over from one
        /// test to the next.
        /// </summary>
        private string _local = Directory.CreateTempSubdirectory("egFtpLocal").FullName;

        public ProgramTests(FtpServer server)
        {
            // The fixture is shared, so files that earlier tests left on the server stay there.
            _root = server.Root;
        }

        public void Dispose()
        {
            Directory.Delete(_local, true);
        }

        /// <summary>
        /// Starts egFtpBackup.dll from the test output folder through dotnet, so the build must
        /// copy it there. ArgumentList passes each argument whole, even with spaces in it.
        /// </summary>
        private static int Run(out string output, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet");
            info.RedirectStandardOutput = true;
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "egFtpBackup.dll"));
            foreach (string arg in args)
            {
                info.ArgumentList.Add(arg);
            }
            using (Process process = Process.Start(info))
            {
                // Standard output is read to the end before WaitForExit so the child cannot block
                // on a full pipe. Standard error is not captured.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        private static string ReadLog()
        {
            string logFile = Path.Combine(AppContext.BaseDirectory, "egFtpBackup.log");
            // Before the first run there is no log file, and the empty string keeps
            // Substring(before.Length) valid.
            return File.Exists(logFile) ? File.ReadAllText(logFile) : "";
        }

        private static string MakeFile(string folder, string name, string content)
        {
            string path = Path.Combine(folder, name);
            // Creates parent folders, so names like "sub/c.zip" work. Tests also call this to put
            // files straight into the server Root.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void NoCommand_PrintsExamplesAndLogsTheRun()
        {
            string before = ReadLog();
            Assert.Equal(0, Run(out string output));
            Assert.Contains("DeleteOldFilesFromFtpByDays /backup/ 30", output);
            // Keeps only the text this run appended.
            string log = ReadLog().Substring(before.Length);
            // With no arguments, the log still records a timestamped line with an empty cmd and
            // p1.
            Assert.Matches(@"\d{4}-\d\d-\d\d \d\d:\d\d:\d\d cmd: , p1: ", log);
            Assert.Contains("Exit code: 0", log);
        }

        [Fact]
        public void CopyFileFromLocalToFtp_StoresTheFile()
        {
            string file = MakeFile(_local, "a.txt", "hello");
            Assert.Equal(0, Run(out string output, "CopyFileFromLocalToFtp", file, "/one/"));
            Assert.Equal("hello", File.ReadAllText(Path.Combine(_root, "one", "a.txt")));
            Assert.Contains("/one/a.txt", output);
        }

        [Fact]
        public void CopyFilesFromLocalToFtp_TakesTheMaskAndSubfoldersOnlyWhenRecursive()
        {
            MakeFile(_local, "a.zip", "a");
            MakeFile(_local, "b.txt", "b");
            MakeFile(_local, "sub/c.zip", "c");
            Assert.Equal(0, Run(out string output, "CopyFilesFromLocalToFtp", _local, "*.zip", "/plain/"));
            Assert.Equal(0, Run(out output, "CopyFilesFromLocalToFtpRecursive", _local, "*.zip", "/rec/"));
            Assert.True(File.Exists(Path.Combine(_root, "plain", "a.zip")));
            // Without Recursive, sub/c.zip is not matched, so no sub folder is created remotely.
            Assert.False(Directory.Exists(Path.Combine(_root, "plain", "sub")));
            Assert.Equal("c", File.ReadAllText(Path.Combine(_root, "rec", "sub", "c.zip")));
            Assert.False(File.Exists(Path.Combine(_root, "rec", "b.txt")));
        }

        [Fact]
        public void CopyNewFilesFromLocalToFtp_PutsOnlyNewFilesInTheIncrementalFolder()
        {
            string inc = Path.Combine(_root, "inc");
            MakeFile(_local, "a.zip", "a");
            MakeFile(_local, "sub/c.zip", "c");
            Assert.Equal(0, Run(out string output, "CopyNewFilesFromLocalToFtpRecursive_FullAndIncremental", _local, "*.zip", "/full/", "/inc/"));
            // The first run finds nothing in /full/, so both zips go to /inc/ as well.
            Assert.Equal(2, Directory.GetFiles(inc, "*", SearchOption.AllDirectories).Length);
            // Clearing /inc/ on disk lets the second run show exactly what it adds. /full/ still
            // holds a.zip and sub/c.zip, so only d.zip is new, and /full/ ends with 3 files.
            Directory.Delete(inc, true);
            MakeFile(_local, "d.zip", "d");
            Assert.Equal(0, Run(out output, "CopyNewFilesFromLocalToFtpRecursive_FullAndIncremental", _local, "*.zip", "/full/", "/inc/"));
            Assert.Equal(new string[] { Path.Combine(inc, "d.zip") }, Directory.GetFiles(inc, "*", SearchOption.AllDirectories));
            Assert.Equal(3, Directory.GetFiles(Path.Combine(_root, "full"), "*", SearchOption.AllDirectories).Length);
        }

        [Fact]
        public void CopyNewFilesFromFtpToLocal_DownloadsMissingFilesOnly()
        {
            string down = Path.Combine(_root, "down");
            MakeFile(down, "r1.txt", "remote");
            MakeFile(down, "r2.txt", "remote");
            // A folder in the listing must be skipped, not downloaded.
            Directory.CreateDirectory(Path.Combine(down, "subdir"));
            // A local r2.txt with different content must survive, because download decides by name
            // only.
            MakeFile(_local, "r2.txt", "local");
            Assert.Equal(0, Run(out string output, "CopyNewFilesFromFtpToLocal", "/down/", _local));
            Assert.Equal("remote", File.ReadAllText(Path.Combine(_local, "r1.txt")));
            Assert.Equal("local", File.ReadAllText(Path.Combine(_local, "r2.txt")));
            Assert.False(Directory.Exists(Path.Combine(_local, "subdir")));
        }

        [Fact]
        public void MoveFilesFromLocalToFtp_UploadsAndDeletesMatchingFiles()
        {
            string zip = MakeFile(_local, "a.zip", "a");
            string txt = MakeFile(_local, "b.txt", "b");
            Assert.Equal(0, Run(out string output, "MoveFilesFromLocalToFtp", _local, "*.zip", "/moved/"));
            Assert.True(File.Exists(Path.Combine(_root, "moved", "a.zip")));
            Assert.False(File.Exists(zip));
            Assert.True(File.Exists(txt));
        }

        [Fact]
        public void DeleteOldFilesFromFtpByDays_DeletesOnlyOldFiles()
        {
            string old = MakeFile(Path.Combine(_root, "old"), "old.zip", "o");
            // 40 days back is past the 30-day limit, while new.zip keeps the current time and
            // stays.
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-40));
            string recent = MakeFile(Path.Combine(_root, "old"), "new.zip", "n");
            Assert.Equal(0, Run(out string output, "DeleteOldFilesFromFtpByDays", "/old/", "30"));
            Assert.False(File.Exists(old));
            Assert.True(File.Exists(recent));
        }

        [Fact]
        public void DeleteOldFilesFromFtpByDays_DayCountNotANumber_EndsWithExitCode1AndLogsTheErrorOnce()
        {
            string old = MakeFile(Path.Combine(_root, "bad"), "old.zip", "o");
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-40));
            string before = ReadLog();
            Assert.Equal(1, Run(out string output, "DeleteOldFilesFromFtpByDays", "/bad/", "abc"));
            Assert.Contains("Exit code: 1", output);
            Assert.True(File.Exists(old));
            // Checks that the parse error is logged exactly once in this run's part of the log,
            // and the old file is kept.
            Assert.Single(Regex.Matches(ReadLog().Substring(before.Length), "Error - Message"));
        }
    }
}
