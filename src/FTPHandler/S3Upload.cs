/*
 * Uploads local files to an Amazon S3 bucket in the background and reports progress, completion
 * and errors through the base class events. nParseSetings must run first: it reads the bucket,
 * initial directory, SSL, RRD, ServerAES and speed-limit settings from an XML file, fills two
 * dictionaries keyed by source path and sums the source sizes. bConnect then builds the
 * AmazonManager from the bucket and SSL flag, and DoAction starts a BackgroundWorker whose vDoWork
 * uploads the entries one at a time. The uploader callbacks update shared running totals, a static
 * stopwatch and the throttle sleep. Progress passes through ReportProgress before it is raised as
 * ActionProgressEvent.
 */
using System;
using System.Collections.Generic;
using AmazonS3;
using System.Xml;
using System.Net.Sockets;
using System.Net;
using System.IO;
using System.Threading;
using System.ComponentModel;
using System.Diagnostics;
using GenieLog;

namespace FTPManager.FTPHandler
{
    class S3Upload : OnlineBackupManagerBase
    {
        public override event ActionComplete ActionCompleteEvent;
        public override event ActionProgress ActionProgressEvent;
        public override event ErrorOcurred ErrorOccuredEvent;
        public override event ReportTimeLeft ReportTimeLeftEvent;

        #region Private Variables



        /// <summary>
        /// Created by bConnect; vDoWork asks it for one uploader per item, so bConnect must succeed
        /// before DoAction.
        /// </summary>
        AmazonManager oAmazonManager;

        /// <summary>
        /// Maps each local source path to its S3 key: the initial directory, one slash, then the
        /// destination with backslashes turned into slashes. Keys are unique, so a repeated source
        /// makes nParseSetings return -99.
        /// </summary>
        Dictionary<string, string> DicFilesTobeUploaded = new Dictionary<string, string>();
        /// <summary>
        /// Same keys as DicFilesTobeUploaded; only BackupItemType.File entries are uploaded, and
        /// folder entries are reported as failed.
        /// </summary>
        Dictionary<string, BackupItemType> DicFilesTobeUploadedTypes = new Dictionary<string, BackupItemType>();

        /// <summary>
        /// Set when the error handler answers 2; read by the completion handler to raise the abort
        /// error.
        /// </summary>
        private bool bAortedByUser;

        /// <summary>
        /// Uploader of the item being processed, replaced for each item; CancelAction cancels it.
        /// </summary>
        AmazonUploader oFileUploader;

        string sInitialDir;
        string sBucketName;
        bool bUseSSL;
        bool bRRD;
        bool bAES;
        /// <summary>
        /// Upload limit in bytes per second from the speedlimit setting; 0 turns throttling off.
        /// </summary>
        int nThrootleSpeed;

        /// <summary>
        /// Sum of all source sizes, computed once in nParseSetings; the divisor for overall
        /// progress and the base of the time estimate.
        /// </summary>
        long lTotalSizes = 0;
        /// <summary>
        /// Bytes sent across all items so far, grown by the difference between successive progress
        /// callbacks.
        /// </summary>
        long lTotalTransmitted = 0;

        int nTotalProgress = 0;
        /// <summary>
        /// Transferred count from the previous progress callback of the current file; reset to 0 on
        /// completion so the next file starts its differences from zero.
        /// </summary>
        long lLastTranferred = 0;

        BackgroundWorker UploadbackgroundWorker;

        /// <summary>
        /// Sleep applied after each throttled progress callback, adjusted step by step and kept
        /// between 0 and 1000 ms.
        /// </summary>
        int _uploadSleepTime = 0;

        /// <summary>
        /// Static, so every instance shares it; it times the current file from its 8192-byte
        /// callback.
        /// </summary>
        static Stopwatch watch = new Stopwatch();
        #endregion
        #region Contructors
        public S3Upload()
        {

        }
        #endregion

        #region Public Variables
        public string _sUserName = string.Empty;
        public string _sPassWrod = string.Empty;
        #endregion


        #region Methods
        /// <summary>
        /// Creates the AmazonManager from the given keys plus the bucket and SSL flag read by
        /// nParseSetings. Any exception gives false with its message; socket, web and IO errors
        /// also set bIsConnectionError, while other exceptions leave it false. The secret key is
        /// logged only as asterisks.
        /// </summary>
        public override bool bConnect(string sAccessKey, string sSecretKey, out string sErrorMessage, out bool bIsConnectionError)
        {

            try
            {
                Program.ologger.LogToFile("S3Upload --- bConnect sAccessKey ::: " + sAccessKey, GenieLog.LogActionStatus.Success, GenieLog.LogActionType.File);
                Program.ologger.LogToFile("S3Upload --- bConnect sSecretKey ::: " + (string.IsNullOrEmpty(sSecretKey) ? string.Empty : "********"), GenieLog.LogActionStatus.Success, GenieLog.LogActionType.File);

                oAmazonManager = new AmazonManager(sAccessKey, sSecretKey, this.sBucketName, this.bUseSSL);
                sErrorMessage = string.Empty;
                bIsConnectionError = false;
                return true;
            }
            catch (SocketException ex)
            {

                Program.ologger.LogToFile("S3Upload--- bConnect  Ex Message :::  " + ex.Message, GenieLog.LogActionStatus.Success, GenieLog.LogActionType.Console);
                bIsConnectionError = true;
                sErrorMessage = ex.Message;
                return false;
            }
            catch (WebException exWeb)
            {
                Program.ologger.LogToFile("S3Upload--- bConnect  Ex Message :::  " + exWeb.Message, GenieLog.LogActionStatus.Success, GenieLog.LogActionType.Console);
                bIsConnectionError = true;
                sErrorMessage = exWeb.Message;
                return false;
            }

            catch (IOException exIO)
            {
                Program.ologger.LogToFile("S3Upload--- bConnect  Ex Message :::  " + exIO.Message, GenieLog.LogActionStatus.Success, GenieLog.LogActionType.Console);
                bIsConnectionError = true;
                sErrorMessage = exIO.Message;
                return false;
            }
            catch (Exception e)
            {
                Program.ologger.LogToFile("S3Upload--- bConnect  Ex Message :::  " + e.Message, GenieLog.LogActionStatus.Success, GenieLog.LogActionType.Console);
                bIsConnectionError = false;
                sErrorMessage = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Stores the credentials, loads the XML settings and fills the upload dictionaries.
        /// Returns the item count, 0 for an empty path, or -99 when loading, an item element, a
        /// duplicate source or a size read throws. sHostName is always returned empty.
        /// </summary>
        public override int nParseSetings(string sSettingsXMLFilePath,string sUserName, string sPassWord, out string sHostName)
        {
            this._sUserName = sUserName;
            this._sPassWrod = sPassWord;
            if (sSettingsXMLFilePath == string.Empty)
            {
                sHostName = string.Empty;
                return 0;
            }

            try
            {
                XmlDocument xmlSetting = new XmlDocument();
                // With no resolver, external resources referenced by the settings document are not
                // resolved.
                xmlSetting.XmlResolver = null;

                xmlSetting.Load(sSettingsXMLFilePath);

                this.sBucketName = xmlSetting.GetElementsByTagName("BucketName").Count == 0 ? string.Empty : xmlSetting.GetElementsByTagName("BucketName").Item(0).InnerText;
                Program.ologger.LogToFile("S3Upload --- nParseSetings sBucketName ::: " + sBucketName, GenieLog.LogActionStatus.Success, GenieLog.LogActionType.File);
                
                this.sInitialDir =  xmlSetting.GetElementsByTagName("InitialDirectory").Count == 0 ? string.Empty : xmlSetting.GetElementsByTagName("InitialDirectory").Item(0).InnerText;
                // Example: "backups\daily\" becomes "backups/daily", so the item loop adds exactly
                // one slash after it.
                this.sInitialDir = sNormalizeRemotePath(this.sInitialDir).TrimEnd(new char[] { '/' });
                Program.ologger.LogToFile("S3Upload --- nParseSetings sInitialDir (Normalized) ::: " + this.sInitialDir, GenieLog.LogActionStatus.Success, GenieLog.LogActionType.File);

                // Only the exact text 1 turns on this flag and the two below; a missing element,
                // 0, true or any other text leaves it false.
                this.bUseSSL = xmlSetting.GetElementsByTagName("SSL").Count != 0 && xmlSetting.GetElementsByTagName("SSL")[0].InnerText.ToLower() == "1";
                Program.ologger.LogToFile("S3Upload --- nParseSetings bUseSSL ::: " + this.bUseSSL, GenieLog.LogActionStatus.Success, GenieLog.LogActionType.File);

                this.bRRD = xmlSetting.GetElementsByTagName("RRD").Count != 0 && xmlSetting.GetElementsByTagName("RRD")[0].InnerText.ToLower() == "1";
                Program.ologger.LogToFile("S3Upload --- nParseSetings RRD ::: " + this.bRRD, GenieLog.LogActionStatus.Success, GenieLog.LogActionType.File);

                this.bAES = xmlSetting.GetElementsByTagName("ServerAES").Count != 0 && xmlSetting.GetElementsByTagName("ServerAES")[0].InnerText.ToLower() == "1";
                Program.ologger.LogToFile("S3Upload --- nParseSetings ServerAES ::: " + this.bAES, GenieLog.LogActionStatus.Success, GenieLog.LogActionType.File);

                XmlNodeList xmlSpeedList = xmlSetting.GetElementsByTagName("speedlimit");
                if (xmlSpeedList.Count != 0)
                {
                    string speed = xmlSpeedList.Item(0).InnerText;
                    // The value is read as KB/s and stored as bytes per second. Example: 5 gives
                    // 5120, raised to the 10240 floor; 0 stays 0 and non-numeric text gives 0,
                    // both turning throttling off. A missing element leaves the field as it was.
                    if (int.TryParse(speed, out nThrootleSpeed))
                    {
                        nThrootleSpeed *= 1024;
                        if (nThrootleSpeed < 10240 && nThrootleSpeed != 0)
                        {
                            nThrootleSpeed = 10240;
                        }
                    }
                    else
                    {
                        nThrootleSpeed = 0;
                    }
                }
                Program.ologger.LogToFile("FTPUpload --- nParseSetings speedlimit ::: " + nThrootleSpeed, GenieLog.LogActionStatus.Success, GenieLog.LogActionType.File);
                // Each item needs the source as its first child, carrying a type attribute, and
                // the destination as its second child; otherwise an exception ends parsing with
                // -99. A type other than file is stored as Folder.
                XmlNodeList xmlList = xmlSetting.GetElementsByTagName("item");
                foreach (XmlNode xn in xmlList) //Get all files and their destination to be uploaded
                {
                    string sFile = xn.ChildNodes[0].InnerText;
                    string sDestination = xn.ChildNodes[1].InnerText;
                    string sType = xn.ChildNodes[0].Attributes["type"].Value;

                    try
                    {
                        DicFilesTobeUploaded.Add(sFile, this.sInitialDir + "/" + sNormalizeRemotePath(sDestination)); //Normalize value for S3's "/" since GMM Stores it as device specific - in Windows remote machine ; s3 is unix based 
                        DicFilesTobeUploadedTypes.Add(sFile, (sType == "file" ? BackupItemType.File : BackupItemType.Folder));
                        Program.ologger.LogToFile("S3Upload --- nParseSetings (as recived form GMM) Adding ... Source : " + sFile + " Destination : " + sDestination + "  Type :::" + sType, LogActionStatus.Success, LogActionType.File);

                    }
                    catch (Exception)
                    {
                        throw;
                    }

                }//end of foreach

                //Calculate Total Sizes
                foreach (string sAddedFile in DicFilesTobeUploaded.Keys)
                {
                    // Each source is opened only to read its size, which is added to lTotalSizes.
                    UnManagedFileStream unFileStream = new UnManagedFileStream(sAddedFile);
                    unFileStream.oCreateFileStream();
                    lTotalSizes += unFileStream.lGetFileSize();
                    unFileStream.vCloseFileStream();
                }

                
            }
            catch (Exception e)
            {
                Program.ologger.LogToFile("S3Upload--- nParseSetings Settings Parsing Error Ex Message :::  " + e.Message, LogActionStatus.Success, LogActionType.Console);
                sHostName = string.Empty;
                return -99;
                
            }
            sHostName = string.Empty;
            return DicFilesTobeUploaded.Count;
        }

        /// <summary>
        /// Waits 2 s on the calling thread, then starts vDoWork on a BackgroundWorker and returns
        /// at once; results arrive later through the events. When called from the UI thread, the
        /// progress and completion handlers run on that thread.
        /// </summary>
        public override void DoAction()
        {

            Thread.Sleep(2000);
            #region //Backgroundworker Settings 

            UploadbackgroundWorker = new BackgroundWorker();
            UploadbackgroundWorker.WorkerReportsProgress = true;
            UploadbackgroundWorker.WorkerSupportsCancellation = true;
            UploadbackgroundWorker.DoWork += new DoWorkEventHandler(vDoWork);
            UploadbackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundBurnWorker_RunWorkerCompleted);
            UploadbackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(backgroundBurnWorker_ProgressChanged);
            #endregion

            UploadbackgroundWorker.RunWorkerAsync();

        }



        #region Event Handlers

        /// <summary>
        /// Runs on the worker thread and walks the dictionary one entry at a time. An item ends
        /// when Start or Resume returns without throwing; success itself is reported by the
        /// UploadCompleted handler.
        /// </summary>
        private void vDoWork(object sender, DoWorkEventArgs e)
        {

            bool bStatus = false;
            // Carries a choice of 3 into the next pass so Resume is called instead of Start;
            // cleared after any call that returns.
            bool bRetryed = false;

            // Each item first reports 0 %. The ErrorOccuredEvent reply decides the next step: 1
            // skips the item with a -99 completion, 2 cancels and stops all remaining items, and
            // 3 waits 2 s and calls Resume instead of Start. Any other value repeats the same call
            // immediately.
            foreach (string sFilePath in DicFilesTobeUploaded.Keys)
            {
                // After CancelAction no further item is started.
                if (UploadbackgroundWorker.CancellationPending)
                    return;
                this.ActionProgressEvent(sFilePath, DicFilesTobeUploaded[sFilePath], 0, nTotalProgress, "0", "0");

                // A new uploader for each item, given the RRD and ServerAES settings before its
                // handlers are attached.
                oFileUploader = oAmazonManager.GetAmazonUploader(sFilePath, DicFilesTobeUploaded[sFilePath]);
                oFileUploader.IsRD = bRRD;
                oFileUploader.UseEncryption = bAES;
                oFileUploader.UploadProgress += new AmazonUploader.UploadProgressDelegate(oFileUploader_UploadProgress);
                oFileUploader.UploadCompleted += new AmazonUploader.UploadCompletedDelegate(oFileUploader_UploadCompleted);
                oFileUploader.UploadFailed += new AmazonUploader.UploadFailedDelegate(oFileUploader_UploadFailed);

                bStatus = false;
                while (!bStatus)
                {

                    try
                    {
                        if (!bRetryed)
                        {
                            // Folder entries are not uploaded; they are completed at once with
                            // status -99.
                            if (DicFilesTobeUploadedTypes[sFilePath] == BackupItemType.File)
                                oFileUploader.Start();
                            else
                                this.ActionCompleteEvent(sFilePath, 0, 0, -99, "Failed .. beacuase we cannot create directory on Amazon S3");
                        }
                        else
                            oFileUploader.Resume();
                        // Success path: clear the resume flag and leave the retry loop for this
                        // item.
                        bRetryed = false;
                        break;
                    }
                    catch (IOException ex)
                    {
                        Program.ologger.LogToFile("S3Upload--- DoWork IO Exeption Ex Message :::  " + ex.Message, LogActionStatus.Success, LogActionType.Console);
                        // Each caught IO, web or socket error is passed with code 1, and the
                        // handler's reply picks the recovery; the web and socket branches below
                        // behave the same way.
                        int nStatus = this.ErrorOccuredEvent(1, ex.Message, sFilePath);
                        if (nStatus == 1)
                        {
                            this.ActionCompleteEvent(sFilePath, 0, 0, -99, ex.Message);
                            bStatus = true;
                            // Setting bStatus makes the while condition false, so continue ends
                            // this item and the foreach moves on.
                            continue;
                        }
                        else if (nStatus == 2)
                        {
                            // Returning ends DoWork; RunWorkerCompleted then sees bAortedByUser
                            // and raises ErrorOccuredEvent with code 2.
                            UploadbackgroundWorker.CancelAsync();
                            bAortedByUser = true;
                            return;
                        }
                        else if (nStatus == 3)
                        {
                            bRetryed = true;
                            Thread.Sleep(2000);
                            continue;
                        }
                        else
                            continue;
                    }
                    catch (WebException exWeb)
                    {
                        Program.ologger.LogToFile("S3Upload--- DoWork WebException Ex Message :::  " + exWeb.Message, LogActionStatus.Success, LogActionType.Console);
                        int nStatus = this.ErrorOccuredEvent(1, exWeb.Message, sFilePath);
                        if (nStatus == 1)
                        {
                            this.ActionCompleteEvent(sFilePath, 0, 0, -99, exWeb.Message);
                            bStatus = true;
                            continue;
                        }
                        else if (nStatus == 2)
                        {
                            UploadbackgroundWorker.CancelAsync();
                            bAortedByUser = true;
                            return;
                        }
                        else if (nStatus == 3)
                        {
                            bRetryed = true;
                             Thread.Sleep(2000);
                            continue;
                        }
                        else
                            continue;
                    }
                    catch (SocketException exSoc)
                    {
                        Program.ologger.LogToFile("S3Upload--- DoWork SocketException Ex Message :::  " + exSoc.Message, LogActionStatus.Success, LogActionType.Console);
                        int nStatus = this.ErrorOccuredEvent(1, exSoc.Message, sFilePath);
                        if (nStatus == 1)
                        {
                            this.ActionCompleteEvent(sFilePath, 0, 0, -99, exSoc.Message);
                            bStatus = true;
                            continue;
                        }
                        else if (nStatus == 2)
                        {
                            UploadbackgroundWorker.CancelAsync();
                            bAortedByUser = true;
                            return;
                        }
                        else if (nStatus == 3)
                        {
                            bRetryed = true;
                            Thread.Sleep(2000);
                            continue;
                        }
                        else
                            continue;
                    }
                    catch (Exception ex)
                    {
                        // Other exceptions are not offered to the error handler: the item is
                        // completed with -99 and the loop goes on to the next item.
                        Program.ologger.LogToFile("S3Upload--- DoWork General Exception Ex Message :::  " + ex.Message, LogActionStatus.Success, LogActionType.Console);
                        this.ActionCompleteEvent(sFilePath, 0, 0, -99, ex.Message);
                        break;
                    }
                }
                // Removing a new delegate for the same method unsubscribes the one added above,
                // because delegate equality compares target and method.
                oFileUploader.UploadFailed -= new AmazonUploader.UploadFailedDelegate(oFileUploader_UploadFailed);

                oFileUploader.UploadCompleted -= new AmazonUploader.UploadCompletedDelegate(oFileUploader_UploadCompleted);

                oFileUploader.UploadProgress -= new AmazonUploader.UploadProgressDelegate(oFileUploader_UploadProgress);
            }//end of foreach           
        }

        /// <summary>
        /// Forwards uploader failures with the uploader's exception type as the error code; the
        /// handler's reply is ignored here.
        /// </summary>
        void oFileUploader_UploadFailed(string sourceFile, AmazonUploader.ExceptionType exType, Exception ex)
        {
            this.ErrorOccuredEvent((int)exType, ex.Message, sourceFile);
            
        }

        /// <summary>
        /// Clears the per-file byte counter for the next file, stops the shared stopwatch and
        /// reports status 0 with the message Success.
        /// </summary>
        void oFileUploader_UploadCompleted(string sourceFile)
        {
            lLastTranferred = 0;
            watch.Stop();
            this.ActionCompleteEvent(sourceFile, 0, 0, 0, "Success");
           
        }


        /// <summary>
        /// Receives cumulative bytes for the current file, computes file and overall percentages,
        /// estimates speed and time left, may sleep to throttle, then hands a ProgressInfo to
        /// ReportProgress.
        /// </summary>
        void oFileUploader_UploadProgress(string sourceFile, long transferred, long totalSize)
        {

            // The stopwatch restarts only when exactly 8192 bytes are reported, which is taken as
            // the first chunk of a file.
            if (transferred == 8192)
            {
                watch.Reset();
                watch.Start();
            }

            ProgressInfo progressInfo = new ProgressInfo();
            progressInfo.enumTransferAction = FTPS.Client.ETransferActions.Upload;
            progressInfo.sLocalFileName = sourceFile;
            progressInfo.sRemoteFileName = sourceFile;
            // Example: 4096 of 16384 bytes gives 25.
            progressInfo.nFilePercentage = (int)(((double)transferred / (double)totalSize) * 100);

            // Example: callbacks at 8192 then 16384 add 8192 each; zeroing lLastTranferred between
            // files keeps the first difference of a new file from going negative.
            lTotalTransmitted += (transferred - lLastTranferred);
            lLastTranferred = transferred;
            // Example: 30000 of 120000 total bytes gives 25.
            nTotalProgress = (int)((double)lTotalTransmitted / (double)lTotalSizes * 100);
            progressInfo.sProgressMessage = string.Format(StringsResourceFile.StringsResourceFile.IDS_UPLOADING_FILE + "...{0}", progressInfo.nFilePercentage);
            // in kb/s
            double speed = 0;
            if (watch.ElapsedMilliseconds > 0)
            {
                // Dividing by 1.024 and by milliseconds gives KB per second averaged over the file
                // so far. Example: 1048576 bytes in 1000 ms gives 1024.
                speed = (transferred / 1.024) / watch.ElapsedMilliseconds;
            }

            // estimated time
            if (speed != 0)
            {
                // Time left covers every remaining item and uses the current file's rate converted
                // back to bytes per second. Example: 10485760 bytes left at 1024 KB/s gives 10 s.
                double leftBytes = (double)(lTotalSizes - lTotalTransmitted);
                TimeSpan timeLeft = TimeSpan.FromSeconds(leftBytes / (speed * 1024));
                progressInfo.sTimeLeft = FormatTimeSpan(timeLeft);
                progressInfo.sTransferRate = sConvertSpeedForDisplay(speed * 1024);

                if (nThrootleSpeed != 0)
                {
                    // The sleep happens inside this callback, so it blocks the thread that raised
                    // the progress event.
                    vThrootle((int)(speed * 1024));
                }
            }
            // The percentage passed is the overall one; ProgressChanged raises ActionProgressEvent
            // from it.
            UploadbackgroundWorker.ReportProgress(nTotalProgress, progressInfo);

        }

        /// <summary>
        /// A user abort and an exception escaping DoWork both raise ErrorOccuredEvent with code 2
        /// and the same message; a normal finish raises nothing here.
        /// </summary>
        private void backgroundBurnWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (bAortedByUser)
            {
                Program.ologger.LogToFile("S3Upload--- DoWork backgroundBurnWorker_RunWorkerCompleted", LogActionStatus.Success, LogActionType.Console);
                this.ErrorOccuredEvent(2, "Aborted Operation (User Cancelation)", "");
            }
            if (e.Error != null)
            {
                Program.ologger.LogToFile("S3Upload--- DoWork backgroundBurnWorker_RunWorkerCompleted", LogActionStatus.Success, LogActionType.Console);
                this.ErrorOccuredEvent(2, "Aborted Operation (User Cancelation)", "");
            }

        }

        private void backgroundBurnWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
             // UserState is always the ProgressInfo built in the upload progress handler.
             ProgressInfo progInfo = (ProgressInfo)e.UserState;
             this.ActionProgressEvent(progInfo.sLocalFileName, progInfo.sRemoteFileName, progInfo.nFilePercentage, e.ProgressPercentage, progInfo.sTimeLeft, progInfo.sTransferRate);
            
        }

        #endregion


        /// <summary>
        /// Moves _uploadSleepTime step by step toward the limit and sleeps for it. Example: limit
        /// 102400 and current 204800 give diff 102400 and ratio 2, so 102 × 4 = 408 ms is added.
        /// Below the limit diff is negative and the ratio is limit over current, so the sleep
        /// shrinks; a result under 0 becomes 0 with no sleep, and 1000 ms is the cap.
        /// </summary>
        void vThrootle(int currentUploadSpeed)
        {

            int diff = currentUploadSpeed - nThrootleSpeed;
            double ratio = ((double)currentUploadSpeed / (double)nThrootleSpeed);
            if (nThrootleSpeed > currentUploadSpeed)
                ratio = ((double)nThrootleSpeed / (double)currentUploadSpeed);

            _uploadSleepTime += ((diff / 1000) * (int)Math.Pow((Math.Ceiling(ratio)), 2));
            if (_uploadSleepTime > 1000)
            {
                _uploadSleepTime = 1000;
            }
            else if (_uploadSleepTime < 0)
            {
                _uploadSleepTime = 0;
                return;
            }

            Thread.Sleep(_uploadSleepTime);
        }

        /// <summary>
        /// Only the hours, minutes and seconds fields are shown, so whole days drop out: 1 day 2
        /// hours shows as 02:00:00.
        /// </summary>
        public string FormatTimeSpan(TimeSpan ts)
        {
            return string.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);
        }

        /// <summary>
        /// Input is bytes per second. Anything up to 1 MB/s, including values under 1 KB/s, is
        /// shown in KB/s: 512 gives 0.50 KB/s and 2097152 gives 2.00 MB/s. NaN fails every test and
        /// yields an empty string.
        /// </summary>
        private string sConvertSpeedForDisplay(double lSpeed)
        {

            double kb = 1024;
            double mb = 1024 * 1024;
            double gb = 1024 * 1024 * 1024;

            if (lSpeed <= kb || (lSpeed <= mb && kb < lSpeed))
            {
                return (lSpeed / kb).ToString("#0.00") + " KB/s";
            }
            else if (lSpeed <= gb && mb < lSpeed)
            {
                return (lSpeed / mb).ToString("#0.00") + " MB/s";

            }
            else if (lSpeed > gb)
            {
                return (lSpeed / gb).ToString("#0.00") + " GB/s";
            }
            return string.Empty;
        }

        /// <summary>
        /// Turns Windows separators into the forward slashes used in S3 keys; a null input throws.
        /// </summary>
        private string sNormalizeRemotePath(string sInputString)
        {
            return sInputString.Replace("\\", "/");
        }
        #endregion

        /// <summary>
        /// Cancels the current uploader and the items that remain. Before DoAction it does
        /// nothing.
        /// </summary>
        public override void CancelAction()
        {
            if (UploadbackgroundWorker != null)
                UploadbackgroundWorker.CancelAsync();
            // Cancelling the uploader stops the item in progress, while CancelAsync stops vDoWork
            // only before it starts the next item.
            if (oFileUploader != null)
                oFileUploader.Cancel();
        }
        /// <summary>
        /// Pausing and resuming are not available here; both calls throw NotSupportedException.
        /// </summary>
        public override void PauseAction()
        {
            throw new NotSupportedException();
        }
        public override void ResumeAction()
        {
            throw new NotSupportedException();
        }
    }
}
