namespace SELVANO.SELVANOSuite.AcceleratorTools
{
    /// <summary>
    /// Levels of log entries. FileLogger filters on Verbose, Information and Error; the other
    /// names are the same levels under the names that callers use.
    /// </summary>
    public enum LogLevel
    {
        Verbose,
        Information,
        Error,
        Debug = Verbose,
        DEBUG = Verbose,
        Info = Information,
        INFO = Information,
        WARNING = Information
    }
}
