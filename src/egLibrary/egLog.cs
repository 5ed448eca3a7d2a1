using System;
using System.Reflection;
using System.IO;

namespace egLibrary
{
    class egLog
    {
        public static string LogFolder
        {
            get
            {
                string thisLocation = Assembly.GetExecutingAssembly().Location;
                string thisFolder = Path.GetDirectoryName(thisLocation);
                return thisFolder;

            }
        }

        /// <summary>
        /// Empty only if LogFolder is empty, and then every write is skipped rather than going to a
        /// relative path.
        /// </summary>
        private static string LogPath
        {
            get
            {
                string logFile = "";
                if (LogFolder.Length > 0) {
                    logFile = Path.Combine(LogFolder, "egFtpBackup.log");
                }
                return logFile;
            }
        }

        /// <summary>
        /// Opens, appends and closes on each call, so lines written before a crash stay on disk. The
        /// writer is closed even when writing throws.
        /// </summary>
        private static void LogToFile(string Message)
        {
            if (LogPath.Length>0)
            {
                using StreamWriter log = File.AppendText(LogPath);
                log.WriteLine(Message);
                log.Close();
            }
        }

        /// <summary>
        /// Walks at most two levels of InnerException; deeper causes are dropped. Each level goes
        /// through Log(string), so the file gets each part once; the parts joined with "; " are
        /// returned.
        /// </summary>
        public static string Log(Exception ex)
        {
            string message = Log(String.Format("Error - Message: {0}, Source: {1}, StackTrace: {2}", ex.Message, ex.Source, ex.StackTrace));
            if (ex.InnerException != null)
            {
                message += "; " + Log(String.Format("Error - Message: {0}, Source: {1}, StackTrace: {2}", ex.InnerException.Message, ex.InnerException.Source, ex.InnerException.StackTrace));
                if (ex.InnerException.InnerException != null)
                {
                    message += "; " + Log(String.Format("Error - Message: {0}, Source: {1}, StackTrace: {2}", ex.InnerException.InnerException.Message, ex.InnerException.InnerException.Source, ex.InnerException.InnerException.StackTrace));
                }
            }
            return message;
        }

        public static string Log(string Message)
        {
            // Prefixes local time in a sortable 24-hour form, e.g. "2024-01-05 14:03:09 text".
            string message = String.Format("{0} {1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), Message);
            LogToFile(message);
            return message;
        }

    }
}
