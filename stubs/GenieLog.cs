// Stand-in for the maker's GenieLog logging library, which is not served: it appends each
// message with its time, status and type to the file that LogSettings names.
using System;
using System.IO;

namespace GenieLog
{
    public enum LogActionType { File, Console, Information, Completed, FileAndMethodDetails, All }

    public enum LogActionStatus { Success, Failure, Error }

    public class LogSettings
    {
        public readonly bool Enabled;
        public readonly string FilePath;

        public LogSettings(bool bEnabled, LogActionType enumActionType, string sFilePath, bool bLogTime, bool bLogStatus, bool bLogType)
        {
            Enabled = bEnabled;
            // The path is built for Windows, so its backslashes are folder separators.
            FilePath = sFilePath.Replace('\\', Path.DirectorySeparatorChar);
        }
    }

    public class Logger
    {
        readonly string sSource;
        readonly LogSettings oSettings;
        readonly object oLock = new object();

        public Logger(string sSource, LogSettings oSettings)
        {
            this.sSource = sSource;
            this.oSettings = oSettings;
        }

        public void LogToFile(string sMessage, LogActionStatus enumStatus, LogActionType enumType)
        {
            if (!oSettings.Enabled)
                return;
            lock (oLock)
            {
                File.AppendAllText(oSettings.FilePath, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff}\t{1}\t{2}\t{3}\t{4}{5}", DateTime.Now, sSource, enumStatus, enumType, sMessage, Environment.NewLine));
            }
        }
    }
}
