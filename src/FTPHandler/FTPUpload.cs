/*
 * Uploads a list of local files to an FTP or FTPS server on a background worker, and reports
 * progress, errors and completion through the overridden base events. nParseSetings must run
 * first: it reads the server, protocol, port, folder, transfer mode, timeout, speed limit and item
 * list from an XML file into two dictionaries keyed by source path, and sums the file sizes into
 * lTotalSizes. bConnect opens the connection, and DoAction then starts the worker. vDoWork puts
 * each file, creates remote folders after a 550 reply, and after network or FTP failures asks
 * ErrorOccuredEvent whether to skip, cancel or retry. TransferCallback turns the client's
 * per-chunk reports into file and overall percentages, a transfer rate, time left and optional
 * throttling sleeps.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.ComponentModel;
using System.Xml;
using GenieLog;
using System.Threading;

namespace FTPManager.FTPHandler
{
    class FTPUpload : OnlineBackupManagerBase
    {
        /// <summary>
        /// Kept by nParseSetings so that vDoWork can reconnect after a failure without asking for
        /// the credentials again.
        /// </summary>
        public string _sUserName = string.Empty;
        public string _sPassWrod = string.Empty;
        /// <summary>
        /// Maps each local source path to its remote path, with sInitialDir already prefixed. A
        /// source listed twice makes Add throw, and nParseSetings then returns -99.
        /// </summary>
        Dictionary<string, string> DicFilesTobeUploaded = new Dictionary<string, string>();
        /// <summary>
        /// Has the same keys as DicFilesTobeUploaded. Only File entries are transferred; Folder
        /// entries are reported as successful with zero sizes.
        /// </summary>
        Dictionary<string, BackupItemType> DicFilesTobeUploadedTypes = new Dictionary<string, BackupItemType>();

        public override event ActionComplete ActionCompleteEvent;
        public override event ActionProgress ActionProgressEvent;
        public override event ErrorOcurred ErrorOccuredEvent;
        public override event ReportTimeLeft ReportTimeLeftEvent;
        
        /// <summary>
        /// Set when the user answers cancel inside vDoWork, and read once the worker completes, to
        /// raise the abort error.
        /// </summary>
        bool bAortedByUser;

        /// <summary>
        /// Replaced by a new client on each reconnect in vDoWork. It is disposed after every
        /// network or FTP error and when the file loop runs to its end.
        /// </summary>
        FTPS.Client.FTPSClient oFTPClient;

        public string sHostName;
        int nPortNo;
        /// <summary>
        /// 1 means clear text, 2 implicit TLS and 3 explicit TLS; any other value leaves the
        /// library's Default mode. It is 1 when the settings have no protocoltype element.
        /// </summary>
        int nProtocolType;

        string sInitialDir;
        bool bPassive;
        bool bPreConfig;

        /// <summary>
        /// Never below 30000 after a successful parse. Values that are missing, unparsable or lower
        /// are raised to 30000.
        /// </summary>
        int nConnectionTimeOut;
        /// <summary>
        /// Speed limit in bytes per second, from a settings value in KB multiplied by 1024. 0 means
        /// no throttling, and any other value is at least 10240.
        /// </summary>
        int nThrootleSpeed;

        /// <summary>
        /// Sum of the sizes of every source whose stream could be opened at parse time. It is the
        /// denominator of the overall percentage and of the time left.
        /// </summary>
        long lTotalSizes;
        /// <summary>
        /// Running count of bytes sent across all files. It grows by the per-callback delta against
        /// lLastTranferred.
        /// </summary>
        long lTotalTransmitted;
        int nTotalProgress;

        /// <summary>
        /// Bytes of the current file already added to lTotalTransmitted. It is reset to 0 when a
        /// file finishes, so the next file's counter starts fresh.
        /// </summary>
        UInt64 lLastTranferred;
        BackgroundWorker UploadbackgroundWorker;
        /// <summary>
        /// The client is created here so that nParseSetings can set its data mode and timeout
        /// before bConnect uses it.
        /// </summary>
        public FTPUpload()
        {
            oFTPClient = new FTPS.Client.FTPSClient();
        }

        /// <summary>
        /// Connects with the protocol chosen by nParseSetings and returns true on success. Socket,
        /// web and IO failures set bIsConnectionError to true; any other exception reports false
        /// there, with the exception text as the message.
        /// </summary>
        public override bool bConnect(string sUserName, string sPaassWord, out string sErrorMessage, out bool bIsConnectionError)
        {
            NetworkCredential userCreds = new NetworkCredential(sUserName, sPaassWord);
            FTPS.Client.ESSLSupportMode sslMode = FTPS.Client.ESSLSupportMode.Default;
            // For example, nProtocolType 3 gives AuthExplicit, while 0 or 4 keeps Default.
            if (nProtocolType == 1)
                sslMode = FTPS.Client.ESSLSupportMode.ClearText;
            else if(nProtocolType == 2)
                sslMode = FTPS.Client.ESSLSupportMode.AuthImplicit;
            else if (nProtocolType == 3)
                sslMode = FTPS.Client.ESSLSupportMode.AuthExplicit;

            try
            {
                oFTPClient.Connect(sHostName, userCreds, sslMode, null, nPortNo);
                sErrorMessage = string.Empty;
                bIsConnectionError = false;
                return true;

            }
            catch (SocketException Ex)
            {
                Program.ologger.LogToFile("FTPUpload --- bConnect  Ex Message :::  " + Ex.Message, LogActionStatus.Failure, LogActionType.Information);

                // An unreachable network or an unknown host is reported with a fixed message;
                // other socket errors pass their own text on.
                if (Ex.SocketErrorCode == SocketError.NetworkUnreachable || Ex.SocketErrorCode == SocketError.HostNotFound)
                    sErrorMessage = "Cannot connect to remote server";
                else
                    sErrorMessage = Ex.Message;

                bIsConnectionError = true;
                return false;
            }
            catch (WebException Ex)
            {
                Program.ologger.LogToFile("FTPUpload--- bConnect  Ex Message :::  " + Ex.Message, LogActionStatus.Failure, LogActionType.Information);
                bIsConnectionError = true;
                sErrorMessage = Ex.Message;
                return false;
            }
            catch (IOException Ex)
            {
                Program.ologger.LogToFile("FTPUpload--- bConnect  Ex Message :::  " + Ex.Message, LogActionStatus.Failure, LogActionType.Information);
                bIsConnectionError = true;
                sErrorMessage = Ex.Message;
                return false;
            }
            catch (Exception Ex)
            {
                Program.ologger.LogToFile("FTPUpload --- bConnect  Ex Message :::  " + Ex.Message, LogActionStatus.Failure, LogActionType.Information);
                bIsConnectionError = false;
                sErrorMessage = Ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns the number of items to upload, or -99 if any step throws. sHostName is set on
        /// both paths from the field, which may still hold its previous value if the server element
        /// was not read.
        /// </summary>
        public override int nParseSetings(string sSettingsXMLFilePath, string sUserName, string sPassWord, out string sHostName)
        {
            // The credentials are stored before parsing, so they are kept even when parsing fails.
            _sUserName = sUserName;
            _sPassWrod = sPassWord;

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(sSettingsXMLFilePath);
                
                // The server, port, dir, passive, preconfig and connectiontimeout elements are
                // required. If one is missing, the null node throws, and the method goes to the
                // -99 path.
                this.sHostName = doc.GetElementsByTagName("server").Item(0).InnerText;

                XmlNode oProtoType = doc.GetElementsByTagName("protocoltype").Item(0);
                if (oProtoType != null)
                    nProtocolType = Convert.ToInt32(oProtoType.InnerText);
                else
                    nProtocolType = 1;

                Program.ologger.LogToFile("FTPUpload --- nParseSetings nProtocolType ::: " + nProtocolType, LogActionStatus.Failure, LogActionType.Completed);

                nPortNo = Convert.ToInt32(doc.GetElementsByTagName("port").Item(0).InnerText);
                Program.ologger.LogToFile("FTPUpload --- nParseSetings nPortNo ::: " + nPortNo, LogActionStatus.Failure, LogActionType.Completed);

                sInitialDir = doc.GetElementsByTagName("dir").Item(0).InnerText;
                Program.ologger.LogToFile("FTPUpload --- nParseSetings sInitialDir ::: " + sInitialDir, LogActionStatus.Failure, LogActionType.Completed);

                bPassive = doc.GetElementsByTagName("passive")[0].InnerText.ToLower() == "true";
                Program.ologger.LogToFile("FTPUpload --- nParseSetings bPassive ::: " + bPassive, LogActionStatus.Failure, LogActionType.Completed);

                bPreConfig = doc.GetElementsByTagName("preconfig")[0].InnerText.ToLower() == "true";
                Program.ologger.LogToFile("FTPUpload --- nParseSetings bPreConfig ::: " + bPreConfig, LogActionStatus.Failure, LogActionType.Completed);

                string sConnectionTimeOut = doc.GetElementsByTagName("connectiontimeout").Item(0).InnerText;
                // For example, "abc" and "5000" both become 30000, while "60000" is kept.
                if (!int.TryParse(sConnectionTimeOut, out nConnectionTimeOut))
                    nConnectionTimeOut = 30000;

                if (nConnectionTimeOut < 30000)
                    nConnectionTimeOut = 30000;
                Program.ologger.LogToFile("FTPUpload --- nParseSetings nConnectionTimeOut ::: " + nConnectionTimeOut, LogActionStatus.Failure, LogActionType.Completed);

                // speedlimit is optional; when it is absent, nThrootleSpeed keeps its earlier
                // value, which is 0 on a new instance. For example, "5" gives 5120, which is
                // raised to 10240; "100" gives 102400; "0" stays 0.
                XmlNodeList oSpeedlimitNode = doc.GetElementsByTagName("speedlimit");
                if (oSpeedlimitNode.Count > 0)
                {
                    string sThrootleSpeed = oSpeedlimitNode.Item(0).InnerText;
                    if (int.TryParse(sThrootleSpeed, out nThrootleSpeed))
                    {
                        nThrootleSpeed = nThrootleSpeed * 1024;
                        if (nThrootleSpeed < (10 * 1024) && nThrootleSpeed != 0) /// 10kb
                            nThrootleSpeed = 10 * 1024;
                    }
                    else
                        nThrootleSpeed = 0;


                }
                Program.ologger.LogToFile("FTPUpload --- nParseSetings speedlimit ::: " + nThrootleSpeed, LogActionStatus.Failure, LogActionType.Completed);


                // In each item, the first child holds the source path and the type attribute, and
                // the second child holds the destination. For example, dir "backup" and
                // destination "a\b.txt" give "backup/a/b.txt".
                XmlNodeList oFilesList = doc.GetElementsByTagName("item");
                foreach (XmlNode oNode in oFilesList)
                {
                    string sSource = oNode.ChildNodes[0].InnerText;
                    string sDestination = oNode.ChildNodes[1].InnerText;
                    string sType = oNode.ChildNodes[0].Attributes["type"].Value.ToLower();
                    try
                    {

                        // Errors here, such as a source listed twice or an item with too few
                        // children or no type attribute, reach the outer catch, and the method
                        // returns -99.
                        DicFilesTobeUploaded.Add(sSource, sInitialDir != string.Empty ? (sInitialDir + "/" + sNormalizeRemotePath(sDestination)) : (sNormalizeRemotePath(sDestination)));
                        DicFilesTobeUploadedTypes.Add(sSource, sType == "file" ? BackupItemType.File : BackupItemType.Folder);
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                }

                // Entries whose stream can't be created add nothing, so lTotalSizes counts only
                // sources that could be opened now.
                foreach (string FilePath in DicFilesTobeUploaded.Keys)
                {
                    UnManagedFileStream streamer = new UnManagedFileStream(FilePath);
                    System.Runtime.InteropServices.ComTypes.IStream stream = streamer.oCreateFileStream();
                    if (stream != null)
                    {
                        Program.ologger.LogToFile("FTPUpload --- nParseSetings (as recived form GBM) Adding ... Source : " + FilePath + " FileSize : " + streamer.lGetFileSize(), LogActionStatus.Failure, LogActionType.Completed);
                        lTotalSizes += streamer.lGetFileSize();
                        streamer.vCloseFileStream();
                    }
                }

            }
            catch (Exception Ex)
            {
                Program.ologger.LogToFile("FTPUpload --- nParseSetings Settings Parsing Error Ex Message :::  " + Ex.Message, LogActionStatus.Failure, LogActionType.Information);
                sHostName = this.sHostName;
                return -99;
            }

            // Passive or active mode and the timeout are applied to the client only after a
            // successful parse.
            oFTPClient.dataConnectionMode = bPassive ? FTPS.Client.EDataConnectionMode.Passive : FTPS.Client.EDataConnectionMode.Active;
            oFTPClient.timeout = nConnectionTimeOut;
            sHostName = this.sHostName;
            return DicFilesTobeUploaded.Count;
        }

        /// <summary>
        /// Blocks the caller for two seconds, then builds a new worker with progress and
        /// cancellation turned on and starts it. CancelAction has no effect until this has run.
        /// </summary>
        public override void DoAction()
        {
            Thread.Sleep(2000);
            UploadbackgroundWorker = new BackgroundWorker();
            UploadbackgroundWorker.DoWork += new DoWorkEventHandler(vDoWork);
            UploadbackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundBurnWorker_RunWorkerCompleted);
            UploadbackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(backgroundBurnWorker_ProgressChanged);
            UploadbackgroundWorker.WorkerReportsProgress = true;
            UploadbackgroundWorker.WorkerSupportsCancellation = true;
            UploadbackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Sends the items in dictionary order, and for each one loops until it succeeds, is
        /// skipped, fails outright or is cancelled. bIsResume carries a resume request from a
        /// failed attempt into the next PutFile for the same file.
        /// </summary>
        private void vDoWork(object sender, DoWorkEventArgs e)
        {
            bool bRetryAction = false;
            bool bReConnect = false;
            bool bIsResume = false;

            foreach (string FilePath in DicFilesTobeUploaded.Keys)
            {
                // After CancelAction no further file is started.
                if (UploadbackgroundWorker.CancellationPending)
                    return;
                ActionProgressEvent(FilePath, DicFilesTobeUploaded[FilePath], 0, nTotalProgress, "0","0");
                bRetryAction = false;
                // An answer from ErrorOccuredEvent other than 1, 2 or 3 leaves bRetryAction false.
                // The loop then reconnects and tries the same file again, with bIsResume
                // unchanged.
                while (!bRetryAction)
                {
                    try
                    {
                        // After a network error the old client has been disposed, so a new one is
                        // built with the data connection mode and timeout from the settings and
                        // connected with the stored credentials.
                        if (bReConnect)
                        {
                            oFTPClient = new FTPS.Client.FTPSClient();
                            oFTPClient.dataConnectionMode = bPassive ? FTPS.Client.EDataConnectionMode.Passive : FTPS.Client.EDataConnectionMode.Active;
                            oFTPClient.timeout = nConnectionTimeOut;
                            FTPS.Client.ESSLSupportMode sslMode = FTPS.Client.ESSLSupportMode.Default;
                            if (nProtocolType == 1)
                                sslMode = FTPS.Client.ESSLSupportMode.ClearText;
                            else if (nProtocolType == 2)
                                sslMode = FTPS.Client.ESSLSupportMode.AuthImplicit;
                            else if (nProtocolType == 3)
                                sslMode = FTPS.Client.ESSLSupportMode.AuthExplicit;

                            oFTPClient.Connect(sHostName, new NetworkCredential(_sUserName, _sPassWrod), sslMode, null, nPortNo);
                            bReConnect = false;
                        }

                        // The folder part of the remote path, up to its last '/'. For
                        // "backup/a/b.txt", this gives "backup/a" and pathDirs ["backup","a"].
                        // When the only '/' is at index 0, or there is none, pathDirs stays empty,
                        // so a 550 reply creates no folders.
                        string sDirPath = string.Empty;
                        if (DicFilesTobeUploaded[FilePath].LastIndexOf('/') > 0)
                            sDirPath = DicFilesTobeUploaded[FilePath].Substring(0, DicFilesTobeUploaded[FilePath].LastIndexOf('/'));
                        else
                            sDirPath = DicFilesTobeUploaded[FilePath];

                        string[] pathDirs = new string[0];
                        if (DicFilesTobeUploaded[FilePath].LastIndexOf('/') > 0)
                            pathDirs = sDirPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

                        string sEnsurrDirPath = string.Empty;

                        // Ensure Dir
                        ActionProgressEvent(FilePath, DicFilesTobeUploaded[FilePath], 0, nTotalProgress, "0", "0");
                        if (DicFilesTobeUploadedTypes[FilePath] == BackupItemType.File)
                        {
                            try
                            {
                                // The transfer runs here, and TransferCallback is called back with
                                // progress and completion for this file.
                                oFTPClient.PutFile(FilePath, sNormalizeRemotePath(DicFilesTobeUploaded[FilePath]), TransferCallback, bIsResume);
                            }
                            catch (FTPS.Common.FTPCommandException fEx)
                            {
                                // A 550 reply is treated as a missing remote folder. Each level is
                                // then created in turn, and the upload is tried once more. Any
                                // other refusal goes on to the error handling below.
                                if (fEx.ErrorCode == 550)
                                {
                                    foreach (string sPath in pathDirs)
                                    {
                                        // For pathDirs ["backup","a"], this creates "backup" and
                                        // then "backup/a". Each level is built from the prefix of
                                        // the levels before it.
                                        string DirPath = sEnsurrDirPath != string.Empty ? sEnsurrDirPath + sPath : sPath;
                                        sEnsurrDirPath = sEnsurrDirPath + sPath + "/";
                                        try
                                        {
                                            oFTPClient.EnsureDir(DirPath, TransferCallback);
                                        }
                                        catch
                                        {
                                            // Folder Existed
                                        }

                                    }

                                    // If this second attempt fails, nothing catches it here, so it
                                    // goes to the outer handlers like any other failure.
                                    oFTPClient.PutFile(FilePath, sNormalizeRemotePath(DicFilesTobeUploaded[FilePath]), TransferCallback, bIsResume);
                                }
                                else
                                    throw;

                            }
                        }
                        else
                        {
                            // Folder entries send nothing; they are only reported complete, with
                            // zero sizes.
                            ActionCompleteEvent(FilePath, 0, 0, 0, "Success");
                        }
                        // Resume applies only to the attempt that follows a failure; a later file
                        // starts from the beginning.
                        bIsResume = false;
                        break;
                    }
                    catch (IOException IOEx)
                    {
                        // The four network and FTP handlers all do the same: mark a reconnect,
                        // dispose the client and ask ErrorOccuredEvent with code 1 what to do with
                        // this file.
                        Program.ologger.LogToFile("FTPUpload --- DoWork IO Exeption Ex Message :::  " + IOEx.Message, LogActionStatus.Failure, LogActionType.Information);
                        bReConnect = true;
                        oFTPClient.Dispose();
                        int Response = ErrorOccuredEvent(1, IOEx.Message, FilePath);
                        if (Response == 1) // ignore: the file is reported skipped
                        {
                            ActionCompleteEvent(FilePath, 0, 0, -99, IOEx.Message);
                            bRetryAction = true;
                        }
                        else if (Response == 2) // cancel
                        {
                            UploadbackgroundWorker.CancelAsync();
                            bAortedByUser = true;
                            return;
                        }
                        else if (Response == 3) // resume
                        {

                            bIsResume = true;
                            Thread.Sleep(2000);
                            // The next loop pass reconnects first, then calls PutFile with resume
                            // set.
                            continue;
                        }
                    }
                    catch (WebException WebEx)
                    {
                        Program.ologger.LogToFile("FTPUpload --- DoWork WebException Ex Message :::  " + WebEx.Message, LogActionStatus.Failure, LogActionType.Information);
                        bReConnect = true;
                        oFTPClient.Dispose();
                        int Response = ErrorOccuredEvent(1, WebEx.Message, FilePath);
                        if (Response == 1) // ignore: the file is reported skipped
                        {
                            ActionCompleteEvent(FilePath, 0, 0, -99, WebEx.Message);
                            bRetryAction = true;
                        }
                        else if (Response == 2) // cancel
                        {
                            UploadbackgroundWorker.CancelAsync();
                            bAortedByUser = true;
                            return;
                        }
                        else if (Response == 3) // resume
                        {
                            bIsResume = true;
                            Thread.Sleep(2000);

                            continue;
                        }

                    }
                    catch (SocketException SocketEx)
                    {
                        Program.ologger.LogToFile("FTPUpload --- DoWork SocketException Ex Message :::  " + SocketEx.Message, LogActionStatus.Failure, LogActionType.Information);
                        bReConnect = true;
                        oFTPClient.Dispose();
                        int Response = ErrorOccuredEvent(1, SocketEx.Message, FilePath);
                        if (Response == 1) // ignore: the file is reported skipped
                        {
                            ActionCompleteEvent(FilePath, 0, 0, -99, SocketEx.Message);
                            bRetryAction = true;
                        }
                        else if (Response == 2) // cancel
                        {
                            UploadbackgroundWorker.CancelAsync();
                            bAortedByUser = true;
                            return;
                        }
                        else if (Response == 3) // resume
                        {
                            bIsResume = true;
                            Thread.Sleep(2000);

                            continue;
                        }

                    }
                    catch (FTPS.Common.FTPException FTPEx)
                    {
                        Program.ologger.LogToFile("FTPUpload --- DoWork FTPException Ex Message :::  " + FTPEx.Message, LogActionStatus.Failure, LogActionType.Information);
                        bReConnect = true;
                        oFTPClient.Dispose();
                        int Response = ErrorOccuredEvent(1, FTPEx.Message, FilePath);
                        if (Response == 1) // ignore: the file is reported skipped
                        {
                            ActionCompleteEvent(FilePath, 0, 0, -99, FTPEx.Message);
                            bRetryAction = true;
                        }
                        else if (Response == 2) // cancel
                        {
                            UploadbackgroundWorker.CancelAsync();
                            bAortedByUser = true;
                            return;
                        }
                        else if (Response == 3) // resume
                        {
                            bIsResume = true;
                            Thread.Sleep(2000);

                            continue;
                        }
                    }
                    catch (Exception Ex)
                    {
                        // Any other exception marks this file as failed with -99, without a prompt
                        // or a reconnect. The current client is kept for the next file.
                        Program.ologger.LogToFile("FTPUpload --- DoWork General Exception Ex Message :::  " + Ex.Message, LogActionStatus.Failure, LogActionType.Information);
                        ActionCompleteEvent(FilePath, 0, 0, -99, Ex.Message);
                        break;
                    }

                }

            }
            // Reached only when the file loop ends; the cancel returns leave before this line.
            oFTPClient.Dispose();
        }

        /// <summary>
        /// Raises code 2 once for a user cancel, and once more if the worker ended with an
        /// exception, so both can fire for one run.
        /// </summary>
        void backgroundBurnWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (bAortedByUser)
            {
                Program.ologger.LogToFile("S3Upload--- DoWork backgroundBurnWorker_RunWorkerCompleted", LogActionStatus.Failure, LogActionType.Information);
                ErrorOccuredEvent(2, "Aborted Operation (User Cancelation)", "");
            }

            if (e.Error != null)
            {
                Program.ologger.LogToFile("FTPUpload --- DoWork backgroundBurnWorker_RunWorkerCompleted", LogActionStatus.Failure, LogActionType.Information);
                ErrorOccuredEvent(2, "Aborted Operation (User Cancelation)", e.Error.Message);
            }

        }

        /// <summary>
        /// Passes on the ProgressInfo given to ReportProgress; e.ProgressPercentage carries
        /// nTotalProgress.
        /// </summary>
        void backgroundBurnWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ProgressInfo oProgressInfo = (ProgressInfo)e.UserState;
            ActionProgressEvent(oProgressInfo.sLocalFileName, oProgressInfo.sRemoteFileName, oProgressInfo.nFilePercentage, e.ProgressPercentage, oProgressInfo.sTimeLeft,oProgressInfo.sTransferRate);
        }

        /// <summary>
        /// Static, so it is shared by every instance. It restarts whenever a file reports 0 bytes
        /// sent, so the rate always covers only the current file.
        /// </summary>
        private static System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();


        /// <summary>
        /// Called by the client during PutFile. It reports completion directly, and sends progress
        /// through the worker's ReportProgress.
        /// </summary>
        void TransferCallback(FTPS.Client.FTPSClient sender, FTPS.Client.ETransferActions action, String localObjectName, String remoteObjectName, UInt64 fileTransmittedBytes, UInt64? fileTransferSize, ref bool cancel)
        {
            switch (action)
            {
                case FTPS.Client.ETransferActions.FileDownloaded:
                case FTPS.Client.ETransferActions.FileUploaded:
                    {
                        lLastTranferred = 0;
                        watch.Stop();
                        ActionCompleteEvent(localObjectName, fileTransmittedBytes, fileTransferSize, 0, "Success");
                        break;
                    }
                case FTPS.Client.ETransferActions.Downloading:
                case FTPS.Client.ETransferActions.Uploading:
                    {
                       
                        if (fileTransmittedBytes == 0)
                        {
                            watch.Reset();
                            watch.Start();
                        }
                        ProgressInfo oProgressInfo = new ProgressInfo();
                        oProgressInfo.enumTransferAction = action;
                        oProgressInfo.sLocalFileName = localObjectName;
                        oProgressInfo.sRemoteFileName = remoteObjectName;
                        // For example, 512000 of 1024000 bytes gives 50.
                        oProgressInfo.nFilePercentage = (int)((((double)fileTransmittedBytes / (double)fileTransferSize.Value)) * 100);

                        // Adds only the new bytes since the last call. For example, 512000 now,
                        // after 400000 before, adds 112000.
                        lTotalTransmitted += ((long)(fileTransmittedBytes - lLastTranferred));
                        lLastTranferred = fileTransmittedBytes;
                        nTotalProgress = (int)((((double)lTotalTransmitted / (double)lTotalSizes)) * 100);
                        oProgressInfo.sProgressMessage = string.Format("Uploading ...{0}", oProgressInfo.nFilePercentage);
                        double nspd = 0;
                        if (watch.ElapsedMilliseconds > 0)
                        {
                            // Bytes per millisecond divided by 1.024 gives KB per second. For
                            // example, 1024000 bytes in 1000 ms gives 1000.
                            nspd = (fileTransmittedBytes / 1.024) / watch.ElapsedMilliseconds;
                        }
                        // When no speed is known yet, sTimeLeft and sTransferRate keep the "0"
                        // defaults from ProgressInfo, and no throttling happens.
                        if (nspd != 0)
                        {
                            // Bytes still to send across all files, divided by the rate in bytes
                            // per second. For example, 10240000 bytes left at 1000 KB/s gives 10
                            // seconds.
                            TimeSpan t = TimeSpan.FromSeconds(((double)lTotalSizes - (double)lTotalTransmitted) / (nspd * 1024));
                            oProgressInfo.sTimeLeft = FormatTimeSpan(t);
                            oProgressInfo.sTransferRate = sConvertSpeedForDisplay(nspd * 1024);

                            if(nThrootleSpeed != 0)
                                vThrootle((int)(nspd * 1024))    ;
                        }
                        UploadbackgroundWorker.ReportProgress(nTotalProgress, oProgressInfo);
                        // CancelAction stops the file that is being sent.
                        cancel = UploadbackgroundWorker.CancellationPending;
                        break;
                    }
            }
        }

        /// <summary>
        /// Kept across callbacks and files, so each call adjusts the previous sleep instead of
        /// starting from zero.
        /// </summary>
        int _uploadSleepTime;

        /// <summary>
        /// Changes the sleep by (speed difference / 1000) times the square of the rounded-up ratio
        /// of the two speeds, keeps it between 0 and 1000, and sleeps the worker inside the
        /// callback to slow the transfer. For example, with a limit of 102400 and a current speed
        /// of 204800, 102 × 4 = 408 is added; at 51200, 51 × 4 = 204 is taken away.
        /// </summary>
        void vThrootle(int currentUploadSpeed)
        {
            int speedChange = currentUploadSpeed - nThrootleSpeed;
            double multiplier = ((double)currentUploadSpeed / (double)nThrootleSpeed);

            if (nThrootleSpeed > currentUploadSpeed)
                multiplier = ((double)nThrootleSpeed / (double)currentUploadSpeed);
            
            _uploadSleepTime += ((speedChange / 1000) *((int)Math.Pow(Math.Ceiling(multiplier), 2)));
            if (_uploadSleepTime > 1000)
                _uploadSleepTime = 1000;
            else if (_uploadSleepTime < 0)
            {
                _uploadSleepTime = 0;
                // A sleep that would drop below zero is reset to 0, and no sleep is done on this
                // call.
                return;
            }
            Thread.Sleep(_uploadSleepTime);
        }

        /// <summary>
        /// Shows only hours, minutes and seconds, so whole days are not part of the text. For
        /// example, 3725 seconds gives "01:02:05".
        /// </summary>
        public string FormatTimeSpan(TimeSpan ts)
        {
            return String.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);
        }

        /// <summary>
        /// Takes bytes per second. Speeds up to 1 MB are shown in KB/s (512 gives "0.50 KB/s"),
        /// speeds up to 1 GB in MB/s, and higher speeds in GB/s. A value that passes none of the
        /// tests, such as NaN, gives an empty string.
        /// </summary>
        private string sConvertSpeedForDisplay(double lSpeed)
        {
            double lKB = 1024;
            double lMB = 1048576;
            double lGB = 1073741824;
            if (lSpeed <= lKB || (lSpeed <= lMB && lKB < lSpeed))
            {
                return (lSpeed / lKB).ToString("#0.00") + " KB/s";

            }
            else if (lSpeed <= lGB && lMB < lSpeed)
            {
                return (lSpeed / lMB).ToString("#0.00") + " MB/s";
            }
            else if (lSpeed > lGB)
            {
                return (lSpeed / lGB).ToString("#0.00") + " GB/s";
            }

            return string.Empty;
        }

        /// <summary>
        /// Turns Windows-style separators into the '/' that remote paths use.
        /// </summary>
        private string sNormalizeRemotePath(string sInputString)
        {
            return sInputString.Replace("\\", "/");
        }

        /// <summary>
        /// Sets CancellationPending on the worker: vDoWork stops before the next file, and
        /// TransferCallback stops the current one. It does nothing before DoAction has created the
        /// worker.
        /// </summary>
        public override void CancelAction()
        {
            if (UploadbackgroundWorker != null)
                UploadbackgroundWorker.CancelAsync();
        }

        public override void PauseAction()
        {

        }

        public override void ResumeAction()
        {

        }
    }

   

}
