/*
 * Runs one backup command given on the command line. It logs a banner, reads the command and up to
 * four positional parameters, and builds an FTP client from the secureAppSettings config section.
 * It then dispatches the command to that client while a listener relays the client's log events.
 * Any exception is logged and ends the run with exit code 1; otherwise the process exits with 0.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;

namespace egFtpBackup
{
    class Program
    {

        static void Main(string[] args)
        {
            try
            {
                Assembly assembly = Assembly.GetAssembly(Type.GetType("egFtpBackup.Program"));
                Version version = assembly.GetName().Version;
                Log(string.Format("egFtpBackup {0}.{1}.{2}",version.Major,version.Minor,version.Revision));

                Log("Copyright (C) 2012 zalvilin.example");
                Log("This is free software. This program comes with absolutely no warranty.");
                Console.WriteLine();

                string command = "";
                string param1 = "";
                string param2 = "";
                string param3 = "";
                string param4 = "";

                // Arguments past the fifth are ignored. Missing ones stay empty strings rather
                // than null, so commands needing fewer parameters still reach the switch.
                int argsLength = args.Count();
                if (argsLength > 0) command = args[0];
                if (argsLength > 1) param1 = args[1];
                if (argsLength > 2) param2 = args[2];
                if (argsLength > 3) param3 = args[3];
                if (argsLength > 4) param4 = args[4];
                Logger.Log(String.Format("cmd: {0}, p1: {1}, p2: {2}, p3: {3}, p4: {4}",command,param1,param2,param3,param4));
                Console.WriteLine();

                // With no command only the usage examples are printed. Execution still goes on to
                // read the config, and since no case matches, it exits with code 0.
                if (String.IsNullOrEmpty(command))
                {
                    Console.WriteLine("Examples:");
                    Console.WriteLine();
                    Console.WriteLine(@"CopyFileFromLocalToFtp c:\MyTemp\test.txt /backup/");
                    Console.WriteLine(@"CopyFilesFromLocalToFtp c:\MyTemp\ *.zip /backup/");
                    Console.WriteLine(@"CopyFilesFromLocalToFtpRecursive c:\MyTemp\ *.zip /backup/");
                    Console.WriteLine(@"CopyNewFilesFromLocalToFtp_FullAndIncremental c:\MyTemp\ *.* /backup_full/ /backup_inc/");
                    Console.WriteLine(@"CopyNewFilesFromLocalToFtpRecursive_FullAndIncremental c:\MyTemp\ *.* /backup_full/ /backup_inc/");
                    Console.WriteLine(@"CopyNewFilesFromFtpToLocal /backup/ c:\MyTemp\test\");
                    Console.WriteLine(@"MoveFilesFromLocalToFtp c:\MyTemp\ *.zip /backup/");
                    Console.WriteLine(@"DeleteOldFilesFromFtpByDays /backup/ 30");
                    Console.WriteLine();
                }

                // If the section is absent, GetSection returns null and the first lookup throws,
                // which the catch turns into exit code 1.
                NameValueCollection secureAppSettings =
                    (NameValueCollection)ConfigurationManager.GetSection("secureAppSettings");
                string host = secureAppSettings["FtpHost"];
                // A missing FtpPort converts to 0, the client's default port, while a value that
                // is not a number throws here.
                int port = Convert.ToInt32(secureAppSettings["FtpPort"]);
                string userName = secureAppSettings["FtpUserName"];
                string password = secureAppSettings["FtpPassword"];
                // Only the exact string "1" turns SSL on; any other value, or a missing key,
                // leaves it off.
                bool enableSSL = (secureAppSettings["FtpEnableSsl"] == "1");
                Logger.Log("Host: " + host);
                Logger.Log("EnableSSL: "+ enableSSL);
                egFtp.egFtp ftp = new egFtp.egFtp(host, port, userName, password, enableSSL);
                EventListener listener = new EventListener(ftp);

                switch (command)
                {
                    case "CopyFileFromLocalToFtp":
                        ftp.UploadFile(param2, param1);
                        break;
                    case "CopyFilesFromLocalToFtp":
                        // Arguments reach the client in a different order from the command line.
                        // For "CopyFilesFromLocalToFtp c:\MyTemp\ *.zip /backup/", /backup/
                        // (param3) is passed first, then the local folder and the pattern.
                        ftp.UploadFiles(param3, param1, param2, SearchOption.TopDirectoryOnly);
                        break;
                    case "CopyFilesFromLocalToFtpRecursive":
                        ftp.UploadFiles(param3, param1, param2, SearchOption.AllDirectories);
                        break;

                    case "CopyNewFilesFromLocalToFtp_FullAndIncremental":
                        // Both FTP folders from the command line, param3 and param4, lead the
                        // call, followed by the local folder and the pattern.
                        ftp.UploadNewFiles(param3, param4, param1, param2, SearchOption.TopDirectoryOnly);
                        break;
                    case "CopyNewFilesFromLocalToFtpRecursive_FullAndIncremental":
                        ftp.UploadNewFiles(param3, param4, param1, param2, SearchOption.AllDirectories);
                        break;

                    case "CopyNewFilesFromFtpToLocal":
                        ftp.DownloadNewFiles(param1, param2);
                        break;
                    case "MoveFilesFromLocalToFtp":
                        ftp.UploadFiles(param3, param1, param2, SearchOption.TopDirectoryOnly);
                        // Deletion runs only after UploadFiles returns. If the upload throws,
                        // control jumps to the catch and the local files are kept.
                        ftp.LocalDeleteFiles(param1, param2, SearchOption.TopDirectoryOnly);
                        break;
                    case "DeleteOldFilesFromFtpByDays":
                        // A missing day count (an empty string) or a non-numeric one makes
                        // Convert.ToInt32 throw a FormatException, ending the run with exit code
                        // 1.
                        ftp.FtpDeleteOldFilesByDays(param1, Convert.ToInt32(param2), false);
                        break;
                }

                listener.Detach();
                Logger.Log("Exit code: 0");
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message);
                // Logger.Log above records only the message. This call adds source and stack
                // trace, for the exception and up to two inner levels, to the log file alone.
                egLibrary.egLog.Log(ex);
                Logger.Log("Exit code: 1");
                Environment.Exit(1);
            }
        }

        private static void Log(string message)
        {
            // Same console-plus-file output as Logger.Log; here it is used for the banner lines.
            Console.WriteLine(message);
            egLibrary.egLog.Log(message);
        }
    }
}
