/*
 * Outcome of a client version check, with explicit fixed integer values.
 */
namespace ConConnect.Services
{
    public enum ApplicationVersionCheckerResult
    {
        UpToDate = 0,
        UpdateRequired = 1,
        UpdateRecommended = 2,
    }
}
