/*
 * Appends messages to a debug log file through one lazily created instance, whose constructor sets
 * the shared static file and folder and deletes any existing log. Set LogFile before the first
 * LogToFile call to choose the file. Nothing is written unless TurnOnDebug is set to true.
 */
using System;
using System.IO;
using System.Text;

public class DebugLog
{
    private static bool _turnOnDebug = false;
    private static string _logFile;
    private static string _logPath;
    private static DebugLog _instance;

    private DebugLog()
    {
        StringBuilder path = new StringBuilder(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
        path.Append(Path.DirectorySeparatorChar).Append("ExampleVendor").Append(Path.DirectorySeparatorChar).Append("EnterpriseInstall");
        _logPath = path.ToString();

        path.Append(Path.DirectorySeparatorChar).Append("installLog.txt");
        _logFile = path.ToString();

        if (File.Exists(_logFile))
            File.Delete(_logFile);
    }

    /// <summary>
    /// Log folder is everything up to and including the last directory separator, or the current directory
    /// when the name has none.
    /// </summary>
    private DebugLog(string logPathName)
    {
        // For example, "logs/run.txt" with '/' as the separator gives idx 4 and the folder
        // "logs/".
        int idx = logPathName.LastIndexOf(Path.DirectorySeparatorChar);

        if (idx == -1)
            _logPath = ".";
        else
            _logPath = logPathName.Substring(0, idx + 1);

        _logFile = logPathName;

        if (File.Exists(logPathName))
            File.Delete(logPathName);
    }

    public static string LogFile
    {
        set
        {
            // Once an instance exists, later assignments are ignored.
            if (_instance == null)
                _instance = new DebugLog(value);
        }

        get { return _logFile; }
    }   // LogFile

    public static bool TurnOnDebug
    {
        set
        {
            _turnOnDebug = value;
        }
    }

    public static void LogToFile(string msg, params object[] args)
    {
        // This runs even while logging is off, so the first call still deletes the old default
        // log.
        if (_instance == null)
            _instance = new DebugLog();

        if (_turnOnDebug)
        {
            if (!Directory.Exists(_logPath))
                Directory.CreateDirectory(_logPath);

            StreamWriter sw = File.AppendText(_logFile);

            try
            {
                // An empty message writes a blank line without formatting, and a null message
                // writes nothing.
                if (sw != null && msg != null && msg.Equals(String.Empty))
                {
                    sw.WriteLine();
                    sw.Flush();
                }
                else if (sw != null && msg != null)
                {
                    // msg is used as a composite format string, so its placeholders must match
                    // args.
                    sw.WriteLine(msg, args);
                    sw.Flush();
                }
            }
            finally
            {
                if (sw != null)
                    sw.Close();
            }
        }
    }
}
