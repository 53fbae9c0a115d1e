/*
 * Appends timestamped lines for one action to TaskBAR.log in the configured log directory, when
 * logging is enabled in Settings. Each Logger tags its lines with the action given to its
 * constructor. A failure to create the directory or to write the file turns logging off for that
 * instance only.
 */
namespace TaskBAR
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    
    public class Logger
    {
        private LogAction logAction;
        private string actionText;
        private string fileName;
        /// <summary>
        /// Read from Settings once per instance and set to false after a failure, so later Write
        /// calls return at once.
        /// </summary>
        private bool useLogging;
        private List<string> logList = new List<string>();

        public Logger(LogAction action)
        {
            useLogging = Settings.Instance.UseLogfile;
            if (useLogging)
            {
                logAction = action;
                switch (action)
                {
                    case LogAction.Backup:
                        // Each tag is padded to 11 characters so the message text starts in the
                        // same column for every action.
                        actionText = " [BACKUP]  ";
                        break;
                    case LogAction.Restore:
                        actionText = " [RESTORE] ";
                        break;
                    case LogAction.Verify:
                        actionText = " [VERIFY]  ";
                        break;
                    case LogAction.Info:
                        actionText = " [INFO]    ";
                        break;
                    default:
                        actionText = " [???]     ";
                        break;
                }

                if (!Directory.Exists(Settings.Instance.LogPath))
                {
                    try
                    {
                        Directory.CreateDirectory(Settings.Instance.LogPath);
                    }
                    catch (Exception)
                    {
                        useLogging = false;
                    }
                }

                fileName = Path.Combine(Settings.Instance.LogPath, "TaskBAR.log");
            }
        }

        public void Write(LogClass cls, string text)
        {
            if (!useLogging) return;

            string classText = "[?]";
            switch (cls)
            {
                case LogClass.Info:
                    classText = "[I]";
                    break;
                case LogClass.Warning:
                    classText = "[W]";
                    break;
                case LogClass.Error:
                    classText = "[E]";
                    break;
            }

            // A line is the date and time, then the class tag, then the action tag, then the text,
            // for example [E] [VERIFY] followed by the message.
            string logText = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + classText + actionText + text;
            logList.Add(logText);

            try
            {
                // The file is opened in append mode and closed on every call, so lines from
                // several Logger instances land in the same file in call order.
                StreamWriter sw = new StreamWriter(fileName, true);
                sw.WriteLine(logText);
                sw.Close();
            }
            catch (Exception)
            {
                useLogging = false;
            }
        }
    }
}
