namespace Zaltavex.GarviTra.Log
{
    /// <summary>
    /// Log levels; the Logger writes a message when its level is at least the level set.
    /// The other names are the spellings the callers use for the same five levels.
    /// </summary>
    public enum LogLevel
    {
        DebugPriority = 0,
        LowPriority = 1,
        NormalPriority = 2,
        HighPriority = 3,
        Error = 4,

        /// <summary>
        /// Aliases share the number of their base level, so the (int) comparisons treat them alike.
        /// Formatting an alias prints whichever name the runtime picks for that number, so with
        /// LogPriority on the printed name may differ from the one passed.
        /// </summary>
        Debug = DebugPriority,
        DEBUG = DebugPriority,
        DebugLevel = DebugPriority,
        DEVELOP = DebugPriority,
        LOG_DEBUG = DebugPriority,
        Details = DebugPriority,
        Detail = DebugPriority,
        LOW = LowPriority,
        Info = NormalPriority,
        INFO = NormalPriority,
        INFORMATION = NormalPriority,
        InfoLevel = NormalPriority,
        InformPriority = NormalPriority,
        Normal = NormalPriority,
        NORMAL = NormalPriority,
        Message = NormalPriority,
        SystemLevel = NormalPriority,
        Startup = NormalPriority,
        Patch = NormalPriority,
        Warning = HighPriority,
        WARNING = HighPriority,
        WarningLevel = HighPriority,
        Warn = HighPriority,
        HIGH = HighPriority,
        ERROR = Error,
        LOG_ERROR = Error,
        Fatal = Error,
        FatalLevel = Error
    }
}
