/*
 * Checks that Logger.StoreLog, after SetupLogging, writes the message with its source prefix to
 * the current log file under local application data.
 */
using System;
using System.IO;
using ConConnect.Services;
using Xunit;

namespace ConConnect.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void StoreLogWritesToTheLogFileUnderLocalApplicationData()
        {
            string logFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Quillmere", "ConConnect", "logs", "log-current.log");
            // A fresh GUID means a match can only come from this run, not from older lines in the
            // file.
            string marker = "logger test " + Guid.NewGuid();

            Logger.SetupLogging();
            Logger.StoreLog(marker, LoggingEventFrom.USER);
            // Flushing makes sure buffered log writes reach the file before it is read.
            NLog.LogManager.Flush();

            // The sharing flags let the file be opened while the logger still holds it open.
            using (var stream = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
            {
                Assert.Contains("USER: " + marker, reader.ReadToEnd());
            }
        }
    }
}
