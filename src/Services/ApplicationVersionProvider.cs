/*
 * Supplies the running version, preferring the ClickOnce deployment version. If that lookup
 * throws, as it does outside a network deployment, it falls back to the executing assembly's
 * version. TryParseOrNull parses a version string; on failure it logs a warning naming the setting
 * and returns null.
 */
using System;
using System.Reflection;
using System.Deployment.Application;
using NLog;

namespace ConConnect.Services
{
    public class ApplicationVersionProvider : IApplicationVersionProvider
    {
        public Version GetRunningVersion()
        {
            try
            {
                return ApplicationDeployment.CurrentDeployment.CurrentVersion;
            }
            catch
            {
                return Assembly.GetExecutingAssembly().GetName().Version;
            }
        }
        
        public Version TryParseOrNull(string versionString, string versionName, ILogger logger)
        {
            if (Version.TryParse(versionString, out var valueAsVersion))
            {
                return valueAsVersion;
            }
            
            logger.Warn($"Invalid {versionName}: {versionString}");
            return null;
        }
    }
}
