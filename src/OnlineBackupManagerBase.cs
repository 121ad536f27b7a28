/*
 * Defines the contract for a backup transfer manager: reading settings, connecting, and starting,
 * cancelling, pausing or resuming an action. Progress, time left, completion and errors reach
 * callers through events. Subclasses must implement every abstract member; the error event is
 * virtual, so they may keep the base one.
 */
using System;

namespace FTPManager
{
    abstract class OnlineBackupManagerBase
    {
        /// <summary>
        /// The nullable size lets a completion report say that the total size is absent.
        /// </summary>
        public delegate void ActionComplete(string sCompletedFileName, ulong fileTransmittedBytes, ulong? fileTransferSize, int nErrorCode, string sErrorMessage);
        public delegate void ActionProgress(string localObjectName, string remoteObjectName, int nFilePercentage, int nTotalPercentage, string sTimeLeft, string sTransferRate);
        /// <summary>
        /// Unlike the other delegates, handlers return an int to the code raising the event; with
        /// several handlers attached, only the last one's result comes back.
        /// </summary>
        public delegate int ErrorOcurred(int nErrorCode, string sErrorMEssage, string sUploadedFileName);
        public delegate void ReportTimeLeft(string TimeLeft);

        public OnlineBackupManagerBase()
        {
        }

        public abstract int nParseSetings(String sSettingsXMLFilePath, String sUserName, String sPassWord, out String sHostName);
        public abstract void DoAction();
        public abstract void CancelAction();
        public abstract void PauseAction();
        public abstract void ResumeAction();
        public abstract bool bConnect(String sUername, String sPassWprd, out String sErrorMessage, out Boolean bIsConnectionError);
        public abstract event ActionComplete ActionCompleteEvent;
        public abstract event ActionProgress ActionProgressEvent;
        public abstract event ReportTimeLeft ReportTimeLeftEvent;
        public virtual event ErrorOcurred ErrorOccuredEvent;
    }
}
