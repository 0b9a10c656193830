/*
 * Exercises Logger and RSAEncrytor through xUnit facts that log messages and then read back the
 * AldeNo file under the Logs folder beside the test assembly. They check the level and caller
 * columns, the encrypted message blocks, debug filtering and the deletion of old files. Most facts
 * call Logger.Configure first, because the plain or encrypted choice is static and shared, which
 * is also why the assembly attribute turns off parallel runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Xunit;

// Logger keeps static state (UseEncryption, Instance, the log4net repository).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AldeNo.Tests
{
    public class LoggerTests
    {
        private static readonly string _LogDirectory = Path.Combine(AppContext.BaseDirectory, "Logs");

        /// <summary>
        /// Reads every line of AldeNo plus the given extension, such as ".log" or ".logx". Tests
        /// either take the last line or skip a count taken before writing, so they check only their
        /// own output.
        /// </summary>
        private static string[] Lines(string extension)
        {
            return File.ReadAllLines(Path.Combine(_LogDirectory, "AldeNo" + extension));
        }

        /// <summary>
        /// The compiler fills line with the caller's source line, so this returns the line number
        /// of the statement that calls it.
        /// </summary>
        private static int Line([CallerLineNumber] int line = 0)
        {
            return line;
        }

        /// <summary>
        /// Writes the name as the file's content, then sets the last-write time, which CleanUp
        /// compares against its cutoff.
        /// </summary>
        private static string WriteFile(string directory, string name, DateTime lastWrite)
        {
            string path = Path.Combine(directory, name);
            File.WriteAllText(path, name);
            File.SetLastWriteTime(path, lastWrite);
            return path;
        }

        /// <summary>
        /// The level must appear as its own word and the plain text must be absent. The last token
        /// must be a run of 172-character Base64 chunks, each decoding to 128 bytes: 128 bytes pad
        /// to 43 groups of 3, and 43 × 4 = 172.
        /// </summary>
        private static void AssertEncrypted(string line, string level, string plainText)
        {
            Assert.Contains(" " + level + " ", line);
            Assert.DoesNotContain(plainText, line);
            string message = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Last();
            Assert.True(message.Length > 0 && message.Length % 172 == 0);
            for (int i = 0; i < message.Length; i += 172)
            {
                Assert.Equal(128, Convert.FromBase64String(message.Substring(i, 172)).Length);
            }
        }

        [Fact]
        public void Instance_IsBuiltOnceAndEncryptsLinesIntoLogx()
        {
            Logger.Configure(true);
            Logger logger = Logger.Instance;
            Assert.Same(logger, Logger.Instance);

            logger.Info("secret text");

            AssertEncrypted(Lines(".logx").Last(), "INFO", "secret");
        }

        [Fact]
        public void Info_NamesCallerAndLineInPlainLog()
        {
            Logger.Configure(false);
            Logger logger = new Logger();

            // Both calls share one source line, so Line() returns the same number the logger
            // records for the Info call.
            logger.Info("plain text"); int line = Line();

            // The caller name is padded to 40 characters and the line number to 4 inside brackets.
            string expected = string.Format("[{0,-40}][{1,-4}] plain text", "LoggerTests.Info_NamesCallerAndLineInPlainLog", line);
            Assert.EndsWith(" INFO  " + expected, Lines(".log").Last());
        }

        [Fact]
        public void Debug_DropsRepeatAndWritesNothingWhenLive()
        {
            Logger.Configure(false);
            Logger logger = new Logger();
            int before = Lines(".log").Length;

            logger.Debug("A");
            logger.Debug("A");
            logger.Debug("B");
            logger.Debug("A");
            // After Init(4), debug lines are dropped while Info and Error still appear. Earlier,
            // an A directly after A is dropped, but the A that follows B is kept.
            logger.Init(4);
            logger.Debug("C");
            logger.Info("I");
            logger.Error("E");

            string[] written = Lines(".log").Skip(before).ToArray();
            // Each line is reduced to its third token (the level) plus its last token (the
            // message).
            Assert.Equal(new[] { "DEBUG A", "DEBUG B", "DEBUG A", "INFO I", "ERROR E" },
                written.Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries)[2] + " " + l.Split(' ').Last()));
        }

        [Fact]
        public void Error_WritesMessageAndException()
        {
            Logger.Configure(false);
            Logger logger = new Logger();
            int before = Lines(".log").Length;

            logger.Error("bad");
            logger.Error(new InvalidOperationException("boom"));

            string[] written = Lines(".log").Skip(before).ToArray();
            Assert.Matches(@" ERROR \[.*\] bad$", written[0]);
            Assert.Matches(@" ERROR \[.*\] boom$", written[1]);
            // The exception's ToString lands on its own line after the message line.
            Assert.Equal("System.InvalidOperationException: boom", written[2]);
        }

        [Fact]
        public void EncryptMessage_SplitsIntoBlocks()
        {
            // 100 characters become 516 = 3 × 172 characters, which is three encrypted chunks;
            // empty input gives an empty result.
            Assert.Equal(516, RSAEncrytor.Instance.EncryptMessage(new string('x', 100)).Length);
            Assert.Equal(string.Empty, RSAEncrytor.Instance.EncryptMessage(string.Empty));
        }

        [Fact]
        public void CleanUp_DeletesOnlyOldFilesOfPrefix()
        {
            Logger logger = new Logger();
            // An empty directory or prefix throws, while a directory that does not exist returns
            // without error.
            Assert.Throws<ArgumentException>(() => logger.CleanUp("", "AldeNo", DateTime.Now));
            Assert.Throws<ArgumentException>(() => logger.CleanUp(_LogDirectory, "", DateTime.Now));
            logger.CleanUp(Path.Combine(_LogDirectory, "missing"), "AldeNo", DateTime.Now);

            DirectoryInfo directory = Directory.CreateTempSubdirectory();
            DateTime date = DateTime.Now.AddDays(-10);
            WriteFile(directory.FullName, "App1.log", date.AddSeconds(-1));
            WriteFile(directory.FullName, "App2.log", date);
            WriteFile(directory.FullName, "Other.log", date.AddDays(-1));

            // App1 is one second older than the cutoff and is deleted. App2, at exactly the
            // cutoff, stays. Other is older but lacks the prefix, so it also stays.
            logger.CleanUp(directory.FullName, "App", date);

            Assert.Equal(new[] { "App2.log", "Other.log" }, directory.GetFiles().Select(f => f.Name).OrderBy(n => n));
            directory.Delete(true);
        }

        [Fact]
        public void NewLogger_DeletesItsOwnOldLogFiles()
        {
            Logger.Configure(true);
            Directory.CreateDirectory(_LogDirectory);
            // Constructing the Logger below removes the 20-day-old AldeNo file, keeps the
            // 2-day-old one, and leaves the non-AldeNo file alone.
            string old = WriteFile(_LogDirectory, "AldeNo" + DateTime.Now.AddDays(-20).ToString("yyyyMMdd") + ".logx", DateTime.Now.AddDays(-20));
            string recent = WriteFile(_LogDirectory, "AldeNo" + DateTime.Now.AddDays(-2).ToString("yyyyMMdd") + ".logx", DateTime.Now.AddDays(-2));
            string other = WriteFile(_LogDirectory, "Other.logx", DateTime.Now.AddDays(-20));

            Logger logger = new Logger();
            logger.Info("after clean-up");

            Assert.False(File.Exists(old));
            Assert.True(File.Exists(recent));
            Assert.True(File.Exists(other));
            AssertEncrypted(Lines(".logx").Last(), "INFO", "after clean-up");
        }
    }
}
