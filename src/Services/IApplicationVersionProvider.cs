/*
 * Lets callers read the running version and parse named version strings, and lets tests fix the
 * version.
 */
using NLog;
using System;

namespace ConConnect.Services
{
    public interface IApplicationVersionProvider
    {
        Version GetRunningVersion();
        Version TryParseOrNull(string versionString, string versionName, ILogger logger);
    }
}
