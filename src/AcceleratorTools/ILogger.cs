namespace SELVANO.SELVANOSuite.AcceleratorTools
{
    /// <summary>
    /// Writes log entries of an application
    /// </summary>
    public interface ILogger
    {
        void writeLog(string logLine, LogLevel logLevel);
    }
}
