/*
 * Tests the process-wide Logger singleton and LogPacker against a fresh temporary folder for each
 * test. The constructor and Dispose reset the rotation settings, so a test that changes them does
 * not affect the next. Each test creates its logs, closes the logger so the files are released,
 * and then inspects the files on disk.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Xunit;
using Zaltavex.GarviTra.Log;

namespace DeployOutlookAddIn.Tests
{
    /// <summary>
    /// Test classes in the same xUnit collection do not run in parallel, which matters because they
    /// all share one Logger instance.
    /// </summary>
    [Collection("Logger")]
    public class LoggerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own GUID-named folder.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "zlog" + Guid.NewGuid().ToString("N"));

        public LoggerTests()
        {
            Logger.Instance.RotateBySize = 0;
            Logger.Instance.Rotate = true;
        }

        public void Dispose()
        {
            // The logger is closed before the recursive delete so its open file does not block
            // removing the folder.
            Logger.Instance.Close();
            Logger.Instance.RotateBySize = 0;
            Logger.Instance.Rotate = true;
            Directory.Delete(m_dir, true);
        }

        [Fact]
        public void WritesDatedLogFileAtOrAboveItsLevel()
        {
            Logger.Instance.Enabled = true;
            // At level Info an Error entry is written and a Debug entry is dropped.
            Logger.Instance.SetLogLevel(LogLevel.Info);
            Logger.Instance.CreateLog(m_dir);
            Logger.Instance.WriteLog(LogLevel.Error, "kept message");
            Logger.Instance.WriteLog(LogLevel.Debug, "dropped message");
            Logger.Instance.Close();

            string file = Path.Combine(m_dir, LogNamesRepository.GetDateFileName());
            string text = File.ReadAllText(file);
            Assert.Contains("kept message", text);
            Assert.DoesNotContain("dropped message", text);
            Assert.True(LogNamesRepository.IsLogFileName(Path.GetFileName(file)));
        }

        [Fact]
        public void RotatesBySizeIntoNumberedFiles()
        {
            Logger.Instance.Enabled = true;
            Logger.Instance.Rotate = false;
            // With size rotation at 100, the 150-character entry pushes the file past the limit,
            // so the next entry lands in a second file.
            Logger.Instance.RotateBySize = 100;
            Logger.Instance.SetLogLevel(LogLevel.Info);
            Logger.Instance.CreateLog(m_dir, "rot.txt");
            var log = new Logger.Helper("Test");
            log.WriteLog(LogLevel.Info, new string('a', 150));
            log.WriteLog(LogLevel.Info, "second file");
            Logger.Instance.Close();

            // the logger is one per process: numbering and template go on from any earlier size-rotated log
            string[] files = Directory.GetFiles(m_dir).Where(f => new FileInfo(f).Length > 0).OrderBy(f => f).ToArray();
            Assert.Equal(2, files.Length);
            Assert.All(files, f => Assert.Matches(@"^\d{5}\.", Path.GetFileName(f)));
            Assert.Contains(new string('a', 150), File.ReadAllText(files[0]));
            Assert.Contains("second file", File.ReadAllText(files[1]));
        }

        [Fact]
        public void DeleteLogsRemovesOnlyOldLogFiles()
        {
            Logger.Instance.Enabled = true;
            Logger.Instance.CreateLog(m_dir);
            string old = Path.Combine(m_dir, "01-01-2020.txt");
            string other = Path.Combine(m_dir, "notes.txt");
            File.WriteAllText(old, "old");
            File.WriteAllText(other, "other");
            // Both files are dated 30 days back. Only the one whose name passes as a log name is
            // older than the 7-day limit and gets deleted; the current dated log must survive.
            File.SetCreationTime(old, DateTime.Now.AddDays(-30));
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-30));
            File.SetCreationTime(other, DateTime.Now.AddDays(-30));
            File.SetLastWriteTime(other, DateTime.Now.AddDays(-30));

            Logger.Instance.DeleteLogs(7);

            Assert.False(File.Exists(old));
            Assert.True(File.Exists(other));
            Assert.True(File.Exists(Path.Combine(m_dir, LogNamesRepository.GetDateFileName())));
        }

        [Fact]
        public void PackerPacksTheRecentLogsAndReportsALogItCannotRead()
        {
            Directory.CreateDirectory(m_dir);
            string log = Path.Combine(m_dir, LogNamesRepository.GetDateFileName());
            File.WriteAllText(log, "today's log");
            File.WriteAllText(Path.Combine(m_dir, "notes.txt"), "no log");

            LogPacker packer;
            Assert.Null(Pack(out packer).Error);
            using (var reader = new StreamReader(new GZipStream(File.OpenRead(packer.TargetFile), CompressionMode.Decompress)))
            {
                string text = reader.ReadToEnd();
                Assert.Contains("today's log", text);
                Assert.DoesNotContain("no log", text);
            }

            // a log that another writer holds can't be read: the packer says so, and lets its archive go
            using (new FileStream(log, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Assert.NotNull(Pack(out packer).Error);
            }
            // The exclusive open throws IOException, failing the test, if the packer still holds
            // its archive.
            new FileStream(packer.TargetFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        private LogPacker.LogPackerAsyncCompletedEventArgs Pack(out LogPacker packer)
        {
            // Packs into a "report" target under the same folder and waits up to 10 seconds for
            // LogPackerCompleted. The handler stores the event arguments before signalling, so the
            // returned result is set once the wait succeeds.
            packer = new LogPacker(m_dir, 2, Path.Combine(m_dir, "report"));
            LogPacker.LogPackerAsyncCompletedEventArgs result = null;
            var done = new ManualResetEvent(false);
            packer.LogPackerCompleted += (sender, e) =>
            {
                result = e;
                done.Set();
            };
            packer.BeginLogPacker();
            Assert.True(done.WaitOne(10000));
            return result;
        }
    }
}
