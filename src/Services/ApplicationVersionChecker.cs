/*
 * Classifies the running application version against the minimum and warning versions held by an
 * ISettingsProvider. It returns a result together with a message and caption to display. The
 * parameterless constructor uses ApplicationVersionProvider, while the other accepts any
 * IApplicationVersionProvider.
 */
using System;
using System.Deployment.Application;
using ConConnect.Interfaces;
using ConConnect.Properties;
using NLog;

namespace ConConnect.Services
{
    public class ApplicationVersionChecker
    {
        private readonly IApplicationVersionProvider applicationVersionProvider;

        public ApplicationVersionChecker() : this(new ApplicationVersionProvider())
        { }
        
        public ApplicationVersionChecker(IApplicationVersionProvider applicationVersionProvider)
        {
            this.applicationVersionProvider = applicationVersionProvider;
        }
        
        public ApplicationVersionCheckerResult CheckAndHandleVersion(ISettingsProvider settingsProvider, out string message, out string caption)
        {
            var runningVersion = applicationVersionProvider.GetRunningVersion();
            caption = Settings.Default.AgentType + ": Update Required.";

            // A version strictly below the minimum requires an update, and one at or below the
            // warning version gets a recommendation. For example, running 2.1 with minimum 2.0 and
            // warning 2.1 gives UpdateRecommended. A null threshold never matches, because any
            // Version compares greater than null. When up to date, both outputs are null.
            if (runningVersion.CompareTo(settingsProvider.MinimumClientVersion) < 0)
            {
                message = $"Your app version (v{applicationVersionProvider.GetRunningVersion()}) is outdated. Please contact your system administrator.";
                return ApplicationVersionCheckerResult.UpdateRequired;
            }
            
            if (runningVersion.CompareTo(settingsProvider.WarningClientVersion) <= 0)
            {
                message =
                    $"You're using an older version of the app (v{runningVersion}). Update recommended.";
                return ApplicationVersionCheckerResult.UpdateRecommended;
            }

            message = null;
            caption = null;
            
            return ApplicationVersionCheckerResult.UpToDate;
        }
    }
}
