using System;
using System.IO;

namespace Logger
{
    /// <summary>
    /// Appends one line for each logged error or debug message to a plain-text log file
    /// named after the logger (p_sName + ".log") in the system temp folder.
    /// </summary>
    [Serializable]
    public class ExceptionLogger
    {
        private const string DEFAULT_NAME = "SysReader2Helper";
        private static readonly object m_lockObject = new object();
        private string m_sLogFilePath;

        public ExceptionLogger(string p_sName)
        {
            if (string.IsNullOrEmpty(p_sName))
            {
                p_sName = DEFAULT_NAME;
            }
            m_sLogFilePath = Path.Combine(Path.GetTempPath(), p_sName + ".log");
        }

        public void LogError(string p_sClassName, string p_sMethodName, string p_sMessage)
        {
            WriteLine("ERROR", p_sClassName, p_sMethodName, p_sMessage);
        }

        public void LogError(string p_sClassName, string p_sMethodName, Exception p_oEx)
        {
            WriteLine("ERROR", p_sClassName, p_sMethodName, p_oEx.Message + " " + p_oEx.StackTrace);
        }

        public void LogDebug(string p_sMessage)
        {
            WriteLine("DEBUG", string.Empty, string.Empty, p_sMessage);
        }

        private void WriteLine(string p_sLevel, string p_sClassName, string p_sMethodName, string p_sMessage)
        {
            string sMessage = (p_sMessage ?? string.Empty).Replace("\r", " ").Replace("\n", " ");
            string sLine = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + p_sLevel + "\t" + p_sClassName
                + "\t" + p_sMethodName + "\t" + sMessage + Environment.NewLine;
            try
            {
                lock (m_lockObject)
                {
                    File.AppendAllText(m_sLogFilePath, sLine);
                }
            }
            catch (Exception)
            {
                // the logger is the last resort of every catch block: a log that can't be written is dropped
            }
        }
    }
}
