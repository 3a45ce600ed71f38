using System;
using BepInEx.Logging;

namespace PeldeBex.Core
{
    /// <summary>
    /// The mod's log, through the BepInEx logger. A call before Init writes nothing and does not
    /// throw.
    /// </summary>
    internal static class Log
    {
        private static ManualLogSource _source;
        private static Func<bool> _debugEnabled;

        public static void Init(ManualLogSource source, Func<bool> debugEnabled)
        {
            _source = source;
            _debugEnabled = debugEnabled;
        }

        public static void Info(string message) { if (_source != null) _source.LogInfo(message); }
        public static void Warning(string message) { if (_source != null) _source.LogWarning(message); }
        public static void Error(string message) { if (_source != null) _source.LogError(message); }

        /// <summary>
        /// Asks the delegate on every call, so the switch takes effect at once. Written at info
        /// level, because BepInEx's default log levels leave debug lines out.
        /// </summary>
        public static void Debug(string message)
        {
            if (_source != null && _debugEnabled != null && _debugEnabled()) _source.LogInfo("[debug] " + message);
        }
    }
}
