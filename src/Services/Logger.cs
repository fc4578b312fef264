/*
 * Configures NLog so that two named loggers each write to a rolling log file under the local
 * application data folder, and every logger also writes to the console. All output is filtered by
 * a minimum level read from application settings. SetupLogging has to run before logging, and
 * Program calls it first. StoreLog adds a source tag and logs at Warn through the ALTATEC logger,
 * so it still passes at the default level. The separator line logs at Info, so it is dropped when
 * the level is Warn or higher.
 */
using System;
using System.IO;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace ConConnect.Services
{
	public static class Logger
	{
		private static string AppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
		private static string FILENAME = Path.Combine(AppDataFolder, "Quillmere", "ConConnect", "logs", "log-current.log");
		/// <summary>
		/// The {#} placeholder is filled by the archive numbering mode below, which combines the
		/// date in the given format with a sequence number.
		/// </summary>
		private static string ARCHIVE_FILENAME = Path.Combine(AppDataFolder, "Quillmere", "ConConnect", "logs", "archive", "log-{#}.log");
		private static string LOGS_LAYOUT = "${longdate} ${message} ${exception:format=toString}";
		private static FileArchivePeriod ARCHIVE_EVERY = FileArchivePeriod.Day;
		private static ArchiveNumberingMode ARCHIVE_NUMBERING = ArchiveNumberingMode.DateAndSequence;
		private static string ARCHIVE_DATE_FORMAT = "dd-MM-yyyy";
		private static int MAX_ARCHIVE_FILES = 21; // 21 days
		private static long ARCHIVE_ABOVE_SIZE = 1048576; // 1 Megabyte
		private static ILogger altatecLogger = LogManager.GetLogger("AltatecLogger");
		public static ILogger GenLogger = LogManager.GetLogger("GenLogger");

		public static void SetupLogging()
		{
			// Get log level from settings
			var logLevel = GetLogLevelFromConfig();

			LogManager
				.Setup()
				.LoadConfiguration(builder =>
				{
					// Catch API events related to ALTATEC Web requests and responses
					builder.ForLogger("AltatecLogger").FilterMinLevel(logLevel).WriteTo(GetLogFileSettings());

					// Catch other events that are not tied to ALTATEC Web API
					builder.ForLogger("GenLogger").FilterMinLevel(logLevel).WriteTo(GetLogFileSettings());

					// Also write logs to output console
					builder.ForLogger().FilterMinLevel(logLevel).WriteToConsole();
				});
		}

		/// <summary>
		/// Each call builds a separate target. Both named loggers end up pointing at the same file
		/// paths, which is why concurrent writes are enabled.
		/// </summary>
		private static FileTarget GetLogFileSettings()
		{
			FileTarget logFile = new()
			{
				// Log file structure per line
				Layout = LOGS_LAYOUT,

				// Current log file placement
				FileName = FILENAME,

				// Archived log file configurations
				ArchiveFileName = ARCHIVE_FILENAME,
				ArchiveEvery = ARCHIVE_EVERY,
				ArchiveNumbering = ARCHIVE_NUMBERING,
				ArchiveDateFormat = ARCHIVE_DATE_FORMAT,
				MaxArchiveFiles = MAX_ARCHIVE_FILES,
				ArchiveAboveSize = ARCHIVE_ABOVE_SIZE,

				// Enable concurrent writes
				ConcurrentWrites = true
			};

			return logFile;
		}

		private static LogLevel GetLogLevelFromConfig()
		{
			// A missing setting falls back to "WARN". Upper-casing makes the match
			// case-insensitive, so "debug" becomes DEBUG.
			var configLevel = ConConnect.Properties.Settings.Default.LogLevel?.ToUpper() ?? "WARN";
			
			// Any unrecognised text, such as "VERBOSE", also maps to Warn.
			return configLevel switch
			{
				"TRACE" => LogLevel.Trace,
				"DEBUG" => LogLevel.Debug,
				"INFO" => LogLevel.Info,
				"WARN" => LogLevel.Warn,
				"ERROR" => LogLevel.Error,
				"FATAL" => LogLevel.Fatal,
				_ => LogLevel.Warn // Default fallback
			};
		}

		public static void StoreLog(string message, LoggingEventFrom from)
		{
			// An unlisted enum value gives an empty tag, so the line reads ": message".
			var logFrom = from switch
			{
				LoggingEventFrom.CONTACT => "CONTACT",
				LoggingEventFrom.ALTATEC => "ALTATEC",
				LoggingEventFrom.USER => "USER",
				_ => ""
			};

			// Every stored event is written at Warn level, whatever its source.
			altatecLogger.Warn($"{logFrom}: {message}");
		}

		public static void WriteLogSeparatorLine()
		{
			altatecLogger.Info("-------------------------");
		}
	}
}
