using NLog;
using System;

namespace ConConnect.Services
{
    public interface IApplicationVersionProvider
    {
        Version GetRunningVersion();
        Version TryParseOrNull(string versionString, string versionName, ILogger logger);
    }

    /// <summary>
    /// Explicit values keep each result stable if members are reordered.
    /// </summary>
    public enum ApplicationVersionCheckerResult
    {
        UpToDate = 0,
        UpdateRequired = 1,
        UpdateRecommended = 2,
    }
}
