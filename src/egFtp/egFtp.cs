using System;
using System.IO;
using FluentFTP;

namespace egFtp
{
    public delegate void LogEventHandler(object sender, LogEventArgs e);

    public class LogEventArgs : EventArgs
    {
        public string Message { get; private set; }

        public LogEventArgs(string message)
        {
            Message = message;
        }
    }

    public class egFtp
    {
        private string _host;
        private int _port;
        private string _userName;
        private string _password;
        private bool _enableSsl;

        /// <summary>
        /// Raised once for each file uploaded, downloaded or deleted, naming the file and where it went.
        /// </summary>
        public event LogEventHandler LogEvent;

        /// <summary>
        /// Stores the settings and connects to nothing; each method opens its own connection. Port 0
        /// means the default port. enableSsl means explicit FTPS, with the certificate checked as the
        /// system checks it.
        /// </summary>
        public egFtp(string host, int port, string userName, string password, bool enableSsl)
        {
            _host = host;
            _port = port;
            _userName = userName;
            _password = password;
            _enableSsl = enableSsl;
        }

        private FtpClient Connect()
        {
            FtpClient client = new FtpClient(_host, _userName, _password, _port);
            if (_enableSsl)
            {
                client.Config.EncryptionMode = FtpEncryptionMode.Explicit;
            }
            client.Connect();
            return client;
        }

        private void Log(string message)
        {
            if (LogEvent != null)
            {
                LogEvent(this, new LogEventArgs(message));
            }
        }

        /// <summary>
        /// The path of localFile below localFolder, with "/" between folders.
        /// </summary>
        private static string RelativePath(string localFolder, string localFile)
        {
            return Path.GetRelativePath(localFolder, localFile).Replace(Path.DirectorySeparatorChar, '/');
        }

        /// <summary>
        /// Stores localFile as ftpFile, overwriting it and creating missing remote folders.
        /// </summary>
        private void Upload(FtpClient client, string localFile, string ftpFile)
        {
            client.UploadFile(localFile, ftpFile, FtpRemoteExists.Overwrite, true);
            Log(String.Format("Uploaded {0} to {1}", localFile, ftpFile));
        }

        /// <summary>
        /// Stores localFile as ftpFolder + its file name, overwriting.
        /// </summary>
        public void UploadFile(string ftpFolder, string localFile)
        {
            using (FtpClient client = Connect())
            {
                Upload(client, localFile, ftpFolder + Path.GetFileName(localFile));
            }
        }

        /// <summary>
        /// Uploads each file of localFolder that matches mask; a file in a subfolder goes to the same
        /// relative subfolder under ftpFolder.
        /// </summary>
        public void UploadFiles(string ftpFolder, string localFolder, string mask, SearchOption searchOption)
        {
            using (FtpClient client = Connect())
            {
                foreach (string localFile in Directory.GetFiles(localFolder, mask, searchOption))
                {
                    Upload(client, localFile, ftpFolder + RelativePath(localFolder, localFile));
                }
            }
        }

        /// <summary>
        /// Uploads each matching file that ftpFullFolder does not hold under its relative path to both
        /// ftpFullFolder and ftpIncrementalFolder; a file the full folder holds is left alone.
        /// </summary>
        public void UploadNewFiles(string ftpFullFolder, string ftpIncrementalFolder, string localFolder, string mask, SearchOption searchOption)
        {
            using (FtpClient client = Connect())
            {
                foreach (string localFile in Directory.GetFiles(localFolder, mask, searchOption))
                {
                    string relativePath = RelativePath(localFolder, localFile);
                    if (!client.FileExists(ftpFullFolder + relativePath))
                    {
                        Upload(client, localFile, ftpFullFolder + relativePath);
                        Upload(client, localFile, ftpIncrementalFolder + relativePath);
                    }
                }
            }
        }

        /// <summary>
        /// Downloads each file directly in ftpFolder that localFolder does not hold by name; folders
        /// are skipped and local files stay as they are.
        /// </summary>
        public void DownloadNewFiles(string ftpFolder, string localFolder)
        {
            using (FtpClient client = Connect())
            {
                foreach (FtpListItem item in client.GetListing(ftpFolder))
                {
                    string localFile = Path.Combine(localFolder, item.Name);
                    if (item.Type == FtpObjectType.File && !File.Exists(localFile))
                    {
                        client.DownloadFile(localFile, item.FullName);
                        Log(String.Format("Downloaded {0} to {1}", item.FullName, localFile));
                    }
                }
            }
        }

        /// <summary>
        /// Deletes each local file of localFolder that matches mask.
        /// </summary>
        public void LocalDeleteFiles(string localFolder, string mask, SearchOption searchOption)
        {
            foreach (string localFile in Directory.GetFiles(localFolder, mask, searchOption))
            {
                File.Delete(localFile);
                Log(String.Format("Deleted {0}", localFile));
            }
        }

        /// <summary>
        /// Deletes each file in ftpFolder, and with recursive in its subfolders, last modified more than
        /// days days ago; folders are never deleted. Server times are taken as UTC.
        /// </summary>
        public void FtpDeleteOldFilesByDays(string ftpFolder, int days, bool recursive)
        {
            using (FtpClient client = Connect())
            {
                FtpListOption options = recursive ? FtpListOption.Recursive : FtpListOption.Auto;
                foreach (FtpListItem item in client.GetListing(ftpFolder, options))
                {
                    if (item.Type == FtpObjectType.File && item.Modified < DateTime.UtcNow.AddDays(-days))
                    {
                        client.DeleteFile(item.FullName);
                        Log(String.Format("Deleted {0} from ftp", item.FullName));
                    }
                }
            }
        }
    }
}
