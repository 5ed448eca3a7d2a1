/*
 * Writes each message to the console without a timestamp, and to the log file with one.
 */
using System;
using egLibrary;

namespace egFtpBackup
{
    class Logger
    {

        public static void Log(string message)
        {
            Console.WriteLine(message);
            egLog.Log(message);
        }
    }
}
