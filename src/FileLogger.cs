/*
 * Writes timestamped log lines to a file, filtered by a level threshold that is chosen once in the
 * constructor. It also records in errorWritten whether any Error-level message was reported.
 */
using SELVANO.SELVANOSuite.AcceleratorTools;
using System;

namespace SELVANO.SELVANOSuite.VisioImporter
{
    public class FileLogger: ILogger, IDisposable
    {
        public static String LOG_DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";
        System.IO.StreamWriter logWriter;
        LogLevel logLevel;


        public bool errorWritten = false; // if true then program will finish with an error code

        public FileLogger(string path, string logLevel)
        {
            // A blank path leaves logWriter null. writeLog then writes nothing but still tracks
            // errors.
            if (!string.IsNullOrWhiteSpace(path))
            {
                if (!System.IO.File.Exists(path))
                {
                    System.IO.File.Create(path).Dispose();
                }
                this.logWriter = System.IO.File.AppendText(path);
                this.logWriter.AutoFlush = true;
            }

            // Only "verbose" and "information" are recognised, ignoring case; any other text
            // selects Error. A null level throws.
            switch (logLevel.ToLower())
            {
                case "verbose":
                    this.logLevel = LogLevel.Verbose;
                    break;
                case "information":
                    this.logLevel = LogLevel.Information;
                    break;
                default:
                    this.logLevel = LogLevel.Error;
                    break;
            }
        }

        public void writeLog(string logLine, LogLevel logLevel)
        {
            // A Verbose threshold writes every level. An Information threshold writes everything
            // except Verbose. An Error threshold drops both Information and Verbose. Each line is
            // timestamp, tab, level name, tab, message.
            if (logWriter != null && (this.logLevel == LogLevel.Verbose ||
                (this.logLevel == LogLevel.Information && logLevel != LogLevel.Verbose) ||
                (this.logLevel == LogLevel.Error && logLevel != LogLevel.Information && logLevel != LogLevel.Verbose)))
            {
                logWriter.WriteLine(DateTime.Now.ToString(LOG_DATE_FORMAT) + "\t" + logLevel.ToString() + "\t" + logLine);
            }
            
            // This is set even when the line was filtered out or no file is open.
            if (logLevel == LogLevel.Error) errorWritten = true;
        }

        public void Dispose()
        {
            if (logWriter != null)
            {
                logWriter.Flush();
                logWriter.Close();
                logWriter.Dispose();
                // Setting the writer to null makes later writeLog calls skip writing and makes a
                // second Dispose do nothing.
                logWriter = null;
            }
        }
    }
}
