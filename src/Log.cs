using BepInEx.Logging;

namespace IxneVio
{
    /// <summary>
    /// A static wrapper around the plugin's log source.
    /// </summary>
    internal static class Log
    {
        /// <summary>
        /// The backing source that logging is passed into.
        /// </summary>
        internal static ManualLogSource _logSource;

        /// <summary>
        /// Initialize the log.
        /// </summary>
        internal static void Init(ManualLogSource logSource)
        {
            _logSource = logSource;
        }

        /// <summary>
        /// Every wrapper dereferences _logSource and needs Init to have been called first.
        /// </summary>
        internal static void LogDebug(object data) => _logSource.LogDebug(data);
        internal static void LogError(object data) => _logSource.LogError(data);
        internal static void LogFatal(object data) => _logSource.LogFatal(data);
        internal static void LogInfo(object data) => _logSource.LogInfo(data);
        internal static void LogMessage(object data) => _logSource.LogMessage(data);
        internal static void LogWarning(object data) => _logSource.LogWarning(data);
    }
}
