/*
 * Forwards each message the FTP client raises through LogEvent to Logger while attached. Detach
 * unsubscribes the handler and drops the client reference.
 */
using egFtp;

namespace egFtpBackup
{
    class EventListener
    {
        private egFtp.egFtp _ftp = null;

        public EventListener(egFtp.egFtp ftp)
        {
            _ftp = ftp;

            _ftp.LogEvent += new LogEventHandler(OnLog);
        }

        private void OnLog(object sender, LogEventArgs e)
        {
            Logger.Log(e.Message);
        }

        public void Detach()
        {
            _ftp.LogEvent -= new LogEventHandler(OnLog);
            _ftp = null;
        }
    }
}
