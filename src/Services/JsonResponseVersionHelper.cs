/*
 * Parses a version string. When the string is null, empty or not a valid version, it logs a
 * warning naming the value and returns null.
 */
using ConConnect.Models;
using Newtonsoft.Json;
using NLog;
using System;

namespace ConConnect.Services
{
    public static class JsonResponseVersionHelper
    {
        public static Version TryParseOrNull(string versionString, string versionName, ILogger logger)
        {
            if (Version.TryParse(versionString, out var parsedVersion))
            {
                return parsedVersion;
            }
            logger.Warn($"Invalid {versionName}: {versionString}");
            return null;
        }
    }
}
