/*
 * Runs one FTP or S3 upload or connection check, chosen by command-line flags, and reports the
 * outcome to the caller through an XML file written next to the settings file. The constructor
 * parses the flags into fields, and Load starts a worker thread. That thread parses settings,
 * connects in a retry loop and then starts a further thread that runs DoAction. Progress,
 * completion and error events from the uploader arrive off the UI thread and reach the controls
 * through Invoke. Completion counts nTotalNumberOfFiles down and writes the result when it reaches
 * zero. The result codes are 0 for done, 1 for some files skipped, 2 for settings rejected by the
 * parse, 3 for a failed connection, and 4 for a cancel or a fatal error.
 */
using FTPManager.FTPHandler;
using FTPS.Client;
using GenieLog;
using StringsResourceFile;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
namespace FTPManager
{
    public partial class frmUploadDialog : Form
    {
        /// <summary>
        /// Only one uploader is created per run, chosen by the action, and the other stays null, so
        /// the cancel paths test each one before calling CancelAction.
        /// </summary>
        OnlineBackupManagerBase oUploadS3;
        OnlineBackupManagerBase oUploadFTP;
        /// <summary>
        /// Set before any close done by code, after the output file has been written, so that
        /// FormClosing does not overwrite that result with 4.
        /// </summary>
        bool bFormClosedbyCode;
        /// <summary>
        /// Holds the file count returned by nParseSetings and is then decremented once per
        /// completion event; a parse result of -99 stops the run with result 2.
        /// </summary>
        int nTotalNumberOfFiles;
        string sUserName = string.Empty;
        string sPWD = string.Empty;
        string sSettingsFilePath = String.Empty;
        String sMessagesLogFilePath = String.Empty;
        /// <summary>
        /// Read only by the -s3 flag, to choose between the S3 upload and the S3 check.
        /// </summary>
        bool bIsActionCkeckConnection;
        /// <summary>
        /// Used when no action flag is given.
        /// </summary>
        ActionType enumActionType = ActionType.FTPCheckConnection;

        /// <summary>
        /// Time of the last progress update applied to the controls; it starts at the minimum
        /// DateTime, so the first event always passes the 500 ms throttle.
        /// </summary>
        DateTime dtiLastModified = new DateTime();

        /// <summary>
        /// Maps each completed file name to the error code from its completion event; a code of -99
        /// marks that file as skipped.
        /// </summary>
        Dictionary<string, int> dicFiles = new Dictionary<string, int>();

        /// <summary>
        /// Passed to each UploadError dialog; it is false only while the connect loop handles a
        /// connection error.
        /// </summary>
        bool bShowSkipFileButton = true;

        /// <summary>
        /// Only parses the flags here; no transfer or connection work starts until Load.
        /// </summary>
        public frmUploadDialog(string[] args)
        {
            InitializeComponent();
            vLoadCommandLineSettings(args);
        }

        private void frmUploadDialog_Load(object sender, EventArgs e)
        {
            // Each action runs on its own thread so the blocking connect, the dialogs and the
            // Invoke calls do not stall the message loop; Invoke from the worker needs the UI
            // thread free to run the delegate.
            switch (enumActionType)
            {
                case ActionType.FTPUpload:
                    new Thread(() =>
                    {
                        vHandleFTPRemoteBackup(true);
                    }).Start();
                    break;
                case ActionType.FTPCheckConnection:
                    new Thread(() =>
                    {
                        vHandleFTPRemoteBackup(false);
                    }).Start();
                    break;
                case ActionType.S3Upload:
                    new Thread(() =>
                    {
                        vHandleS3RemoteBackup(true);
                    }).Start();
                    break;
                case ActionType.S3CheckConnection:
                    new Thread(() =>
                    {
                        vHandleS3RemoteBackup(false);
                    }).Start();
                    break;
            }
        }

        /// <summary>
        /// Subscribes the shared handlers, parses settings, connects in a loop and hands over to
        /// DoAction on another thread; it returns early after writing result 2 or 3 and closing the
        /// form.
        /// </summary>
        void vHandleS3RemoteBackup(bool bUpload)
        {
            this.Invoke(new MethodInvoker(() =>
            {
                this.Text = StringsResourceFile.StringsResourceFile.IDD_FTP_TRANSFER_DIALOGEX_CAPTION_1;
            }));

            lblFileProgressStatus.Invoke(new MethodInvoker(() =>
            {
                lblFileProgressStatus.Text = StringsResourceFile.StringsResourceFile.IDD_FTP_CHECKCON_DIALOG_CAPTION;
            }));

            // The FTP and S3 uploaders share the same three handlers, so all state they touch is
            // common to both paths.
            oUploadS3 = new S3Upload();
            oUploadS3.ActionCompleteEvent += new OnlineBackupManagerBase.ActionComplete(oUploadFTP_ActionCompleteEvent);
            oUploadS3.ActionProgressEvent += new OnlineBackupManagerBase.ActionProgress(oUploadFTP_ActionProgressEvent);
            oUploadS3.ErrorOccuredEvent += new OnlineBackupManagerBase.ErrorOcurred(oUploadFTP_ErrorOccuredEvent);
            string sConnectionErrroMessage = String.Empty;
            string sHostName = String.Empty;

            // Must run before bConnect, because its return value is the count that the completion
            // handler counts down to zero.
            nTotalNumberOfFiles = oUploadS3.nParseSetings(sSettingsFilePath, sUserName, sPWD, out sHostName);

            // The result is written before Close, and bFormClosedbyCode stops FormClosing from
            // replacing it with 4.
            if (nTotalNumberOfFiles == -99)
            {
                this.vGenerateOutputXMLFile(2, null);
                bFormClosedbyCode = true;
                this.Invoke(new MethodInvoker(() =>
                {
                    this.Close();

                }));
                return;
            }

            while (true)
            {
                bool bIsConnectionError = false;

                if (!oUploadS3.bConnect(sUserName, sPWD, out sConnectionErrroMessage, out bIsConnectionError))
                {
                    // A failure that is not a connection error is final: the user sees a message box,
                    // result 3 is written and there is no retry.
                    if (!bIsConnectionError)
                    {
                        this.bShowSkipFileButton = true;
                        this.Invoke(new MethodInvoker(() =>
                      {
                          MessageBox.Show(StringsResourceFile.StringsResourceFile.IDS_FTPTRANSFER_FAIL_CONNECT_SERVER_1 + " \n" + sConnectionErrroMessage, StringsResourceFile.StringsResourceFile.IDD_DLG_FTP_RETRY_DIALOGEX_CAPTION_1);

                      }));

                        this.vGenerateOutputXMLFile(3, null);
                        bFormClosedbyCode = true;
                        this.Invoke(new MethodInvoker(() =>
                       {
                           this.Close();

                       }));
                        return;
                    }
                    else//connection error
                    {
                        // A connection error has no file to skip, so the dialog is shown without
                        // its skip button.
                        this.bShowSkipFileButton = false;

                        // Called directly on this worker thread. The handler shows UploadError
                        // through Invoke, so this blocks until the user answers. The answers map
                        // as Abort=2, Ignore=1, Retry=3, and 0 for anything else. Any answer but
                        // Retry, such as closing the dialog, ends the run like Abort.
                        int nErrorResponse = this.oUploadFTP_ErrorOccuredEvent(1, sConnectionErrroMessage, "Connection Error");

                        if (nErrorResponse != 3)
                        {
                            this.vGenerateOutputXMLFile(3, null);
                            bFormClosedbyCode = true;
                            this.Invoke(new MethodInvoker(() =>
                            {
                                this.Close();
                            }));
                            return;
                        }
                        else
                        {
                            // Retry waits 2 seconds and then calls bConnect again. There is no
                            // retry limit; the loop only stops on success or another answer.
                            Thread.Sleep(2000);
                            continue;
                        }

                    }
                }

                //Connection success
                break;
            }

            // Restored so that per-file errors raised during DoAction offer the skip choice again.
            this.bShowSkipFileButton = true;

            // After this the worker thread ends; all further results arrive only through the
            // uploader's events.
            new Thread(() =>
            {
                oUploadS3.DoAction();
            }).Start();
        }

        /// <summary>
        /// Follows the same steps as the S3 handler, but leaves the caption unchanged and uses the
        /// FTP message texts; Retry again waits 2 seconds with no limit, and any other answer
        /// writes result 3.
        /// </summary>
        void vHandleFTPRemoteBackup(bool bUpload)
        {
            lblFileProgressStatus.Invoke(new MethodInvoker(() =>
            {
                lblFileProgressStatus.Text = StringsResourceFile.StringsResourceFile.IDD_FTP_CHECKCON_DIALOG_CAPTION;
            }));

            oUploadFTP = new FTPUpload();
            oUploadFTP.ActionCompleteEvent += new OnlineBackupManagerBase.ActionComplete(oUploadFTP_ActionCompleteEvent);
            oUploadFTP.ActionProgressEvent += new OnlineBackupManagerBase.ActionProgress(oUploadFTP_ActionProgressEvent);
            oUploadFTP.ErrorOccuredEvent += new OnlineBackupManagerBase.ErrorOcurred(oUploadFTP_ErrorOccuredEvent);
            string sConnectionErrroMessage = String.Empty;
            string sHostName = String.Empty;

            // A return of -99 means the settings were rejected; any other value is taken as the
            // number of files to expect.
            nTotalNumberOfFiles = oUploadFTP.nParseSetings(sSettingsFilePath, sUserName, sPWD, out sHostName);

            if (nTotalNumberOfFiles == -99)
            {
                this.vGenerateOutputXMLFile(2, null);
                bFormClosedbyCode = true;
                this.Invoke(new MethodInvoker(() =>
                {
                    this.Close();

                }));
                return;
            }

            while (true)
            {
                bool bIsConnectionError = false;

                if (!oUploadFTP.bConnect(sUserName, sPWD, out sConnectionErrroMessage, out bIsConnectionError))
                {
                    if (!bIsConnectionError)
                    {
                        this.bShowSkipFileButton = true;
                        this.Invoke(new MethodInvoker(() =>
                        {
                            MessageBox.Show(StringsResourceFile.StringsResourceFile.IDS_FTPTRANSFER_FAIL_CONNECT_SERVER + " \n" + sConnectionErrroMessage, StringsResourceFile.StringsResourceFile.IDD_DLG_FTP_RETRY_DIALOGEX_CAPTION);

                        }));

                        this.vGenerateOutputXMLFile(3, null);
                        bFormClosedbyCode = true;
                        this.Invoke(new MethodInvoker(() =>
                        {
                            this.Close();

                        }));
                        return;
                    }
                    else//connection error
                    {
                        this.bShowSkipFileButton = false;

                        // Blocks this worker until the user answers the dialog, which is shown on
                        // the UI thread through Invoke.
                        int nErrorResponse = this.oUploadFTP_ErrorOccuredEvent(1, sConnectionErrroMessage, "Connection Error");

                        if (nErrorResponse != 3)
                        {
                            this.vGenerateOutputXMLFile(3, null);
                            bFormClosedbyCode = true;
                            this.Invoke(new MethodInvoker(() =>
                            {
                                this.Close();
                            }));
                            return;
                        }
                        else
                        {
                            Thread.Sleep(2000);
                            continue;
                        }

                    }
                }

                //Connection success
                break;
            }

            this.bShowSkipFileButton = true;

            new Thread(() =>
            {
                oUploadFTP.DoAction();
            }).Start();

        }

        /// <summary>
        /// Flags are read in order: -u, -p, -L and -a consume the next argument, and unknown
        /// arguments are ignored. -s3 picks the check variant only if -check came earlier, so
        /// "-check -s3" gives S3CheckConnection, while "-s3 -check" ends as FTPCheckConnection
        /// because -check overwrites the action.
        /// </summary>
        void vLoadCommandLineSettings(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "-u":
                        this.sUserName = args[++i];
                        break;
                    case "-p":
                        this.sPWD = args[++i];
                        break;
                    case "-L":
                        this.sMessagesLogFilePath = args[++i];
                        break;
                    case "-a":
                        this.sSettingsFilePath = args[++i];
                        break;
                    // Resets the action to FTPUpload even if -s3 was seen earlier.
                    case "-tu":
                        this.enumActionType = ActionType.FTPUpload;
                        break;
                    case "-check":
                        this.bIsActionCkeckConnection = true;
                        this.enumActionType = ActionType.FTPCheckConnection;
                        break;
                    case "-s3":
                        if (!bIsActionCkeckConnection)
                            this.enumActionType = ActionType.S3Upload;
                        else
                            this.enumActionType = ActionType.S3CheckConnection;
                        break;
                    default:
                        break;
                }
            }
        }

        //This can be method can also be invoked in non UI thread so when invoking UI operation need to invoke the form controller
        private int oUploadFTP_ErrorOccuredEvent(int nErrorCode, string sErrorMEssage, string sUplopadedFileName)
        {
            // Every error is logged before it is handled, whatever its code.
            Program.ologger.LogToFile("FTPManager ---oUploadFTP_ErrorOccuredEvent ... Error Message " + sErrorMEssage, LogActionStatus.Error, LogActionType.FileAndMethodDetails);

            // Code 1 is recoverable and the user chooses what happens next. The UploadError form
            // is built on the calling thread but shown through Invoke, so the caller waits until
            // it closes.
            if (nErrorCode == 1)
            {
                UploadError formUploadError = new UploadError(sUplopadedFileName, bShowSkipFileButton);
                this.Invoke(new MethodInvoker(() =>
                {
                    formUploadError.ShowDialog();
                    formUploadError.Dispose();
                }));

                // ShowDialog is modal, so DialogResult is final once Invoke returns, and it stays
                // readable after Dispose. Any result other than Abort, Ignore or Retry falls
                // through and returns 0.
                if (formUploadError.DialogResult == DialogResult.Abort)
                {
                    return 2;
                }
                else if (formUploadError.DialogResult == DialogResult.Ignore)
                {
                    return 1;
                }
                else if (formUploadError.DialogResult == DialogResult.Retry)
                {
                    return 3;
                }
            }//Fatal error occured
            else
            {
                // Any other code is fatal: the message is shown, result 4 is written, and the
                // process ends. The final return 0 is therefore reached only from code 1 with an
                // answer that is not mapped.
                this.Invoke(new MethodInvoker(() =>
                {
                    // A user cancel reaches this handler with this exact text and is not shown as
                    // an error.
                    if (sErrorMEssage != "Aborted Operation (User Cancelation)")
                        MessageBox.Show(StringsResourceFile.StringsResourceFile.IDS_FTPTRANSFER_ERROR_WRITEFILE + " : \n" + sErrorMEssage, StringsResourceFile.StringsResourceFile.UploadDialog_ErrorWhileUploadingMsgBox_Caption);
                }));
                this.vGenerateOutputXMLFile(4, null);
                // The process exit code is 0 here as well; the outcome is recorded only in the
                // output file.
                Environment.Exit(0);

            }

            return 0;
        }

        void oUploadFTP_ActionProgressEvent(string localObjectName, string remoteObjectName, int nPercentage, int nTotalPecentage, string sTimeLeft, string sTransferRate)
        {
            // Events that arrive less than 500 ms after the last applied one are dropped. With
            // events at 0, 300 and 600 ms, only the first and the third update the controls.
            if (DateTime.Now - dtiLastModified < new TimeSpan(0, 0, 0, 0, 500))
                return;
            dtiLastModified = DateTime.Now;

            progressFileUpload.Invoke(new MethodInvoker(() =>
            {
                // The bar keeps the default range of 0 to 100, and a Value outside that range
                // throws ArgumentOutOfRangeException.
                progressFileUpload.Value = nPercentage;
                lblFileProgressStatus.Text = StringsResourceFile.StringsResourceFile.IDS_UPLOADING_FILE + " : " + Path.GetFileName(localObjectName);
                // A rate of "0" leaves the previous time-left and rate text in place.
                if (sTransferRate != "0")
                {
                    lblEstimatedTimeStatus.Text = sTimeLeft;
                    lblTransferRateStatus.Text = sTransferRate;
                }
                // At 0% the bar is switched to Marquee so that it animates until the first real
                // progress arrives.
                if (nPercentage == 0)
                {
                    progressFileUpload.Style = ProgressBarStyle.Marquee;
                }
                else
                {
                    progressFileUpload.Style = ProgressBarStyle.Continuous;

                }

            }));

            progressTotalUpload.Invoke(new MethodInvoker(() =>
            {
                progressTotalUpload.Value = nTotalPecentage;
                if (nTotalPecentage == 0)
                {
                    progressTotalUpload.Style = ProgressBarStyle.Marquee;
                }
                else
                {
                    progressTotalUpload.Style = ProgressBarStyle.Continuous;

                }
            }));

        }

        /// <summary>
        /// Called once per finished file. When the count reaches zero, it collects the -99 entries,
        /// writes result 1 if there are any and 0 if not, then ends the process. For example, three
        /// files with codes 0, -99 and 0 bring the count from 3 to 0 and write result 1, listing
        /// the one skipped name.
        /// </summary>
        void oUploadFTP_ActionCompleteEvent(string sCompletedFileName, ulong fileTransmittedBytes, ulong? fileTransferSize, int nErrorCode, string sErrorMessage)
        {
            // A file name reported twice makes Add throw ArgumentException.
            this.dicFiles.Add(sCompletedFileName, nErrorCode);
            nTotalNumberOfFiles--;
            // Only an exact zero ends the run, so the settings count must match the number of
            // completion events.
            if (nTotalNumberOfFiles == 0)
            {
                Dictionary<String, int> dicSkippedFiles = new Dictionary<string, int>();
                int nResultCode = 0;
                foreach (string sKeyFileName in dicFiles.Keys)
                {
                    if (dicFiles[sKeyFileName] == -99)
                    {
                        dicSkippedFiles.Add(sKeyFileName, dicFiles[sKeyFileName]);
                    }
                }

                if (dicSkippedFiles.Count > 0)
                {
                    nResultCode = 1;
                }

                bFormClosedbyCode = true;
                this.vGenerateOutputXMLFile(nResultCode, dicSkippedFiles);
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Writes to the settings path plus ".output", so "job.xml" gives "job.xml.output". Under
        /// root, the file holds skipped (a count and one file element per skipped name), then
        /// result, then logs with one empty log. Exceptions are only logged, so callers go on to
        /// close or exit even when nothing was written.
        /// </summary>
        void vGenerateOutputXMLFile(int nResultCode, Dictionary<String, int> DicSkippedFiles)
        {
            string sPath = this.sSettingsFilePath + ".output";
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                XmlDeclaration dec = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
                xmlDoc.AppendChild(dec);

                XmlElement root = xmlDoc.CreateElement("root");

                XmlElement Result = xmlDoc.CreateElement("result");
                Result.InnerText = nResultCode.ToString();

                // Logged with Error status whatever the result code is.
                Program.ologger.LogToFile("FTPUpload --- vGenerateOutputXMLFile Operation Result  ::: " + nResultCode.ToString(), LogActionStatus.Error, LogActionType.All);

                XmlElement skipped = xmlDoc.CreateElement("skipped");
                XmlElement count = xmlDoc.CreateElement("count");
                // A null dictionary is written as a count of "0" with no file elements.
                count.InnerText = DicSkippedFiles == null ? "0" : DicSkippedFiles.Count.ToString();
                skipped.AppendChild(count);

                if (DicSkippedFiles != null && DicSkippedFiles.Count > 0)
                {
                    foreach (string skippedFile in DicSkippedFiles.Keys)
                    {
                        XmlElement file = xmlDoc.CreateElement("file");
                        file.InnerText = skippedFile;
                        skipped.AppendChild(file);

                        Program.ologger.LogToFile("FTPUpload --- vGenerateOutputXMLFile Adding Skipped File  ::: " + skippedFile, LogActionStatus.Error, LogActionType.All);
                    }
                }
                if (skipped != null)
                {
                    root.AppendChild(skipped);
                }
                root.AppendChild(Result);
                XmlElement logs = xmlDoc.CreateElement("logs");

                root.AppendChild(logs);

                XmlElement log = xmlDoc.CreateElement("log");
                log.InnerText = String.Empty;


                logs.AppendChild(log);

                xmlDoc.AppendChild(root);
                // InnerXml includes the declaration, and WriteAllText replaces any earlier output,
                // so the last call made in a run decides the result.
                File.WriteAllText(sPath, xmlDoc.InnerXml);
                
            }
            catch (Exception ex)
            {
                Program.ologger.LogToFile("FTPManager ---vGenerateOutputXMLFile ... Error Message " + ex.Message, LogActionStatus.Error, LogActionType.FileAndMethodDetails);
            }
        }

        /// <summary>
        /// Cancels whichever uploader exists, writes result 4 and ends the process directly.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (this.oUploadFTP != null)
            {
                oUploadFTP.CancelAction();

            }
            if (this.oUploadS3 != null)
            {
                oUploadS3.CancelAction();

            }
            this.vGenerateOutputXMLFile(4, null);
            Environment.Exit(0);
        }
        /// <summary>
        /// Runs whether the user or code closes the form. It cancels any running uploader, writes
        /// result 4 only when no code path has written a result yet, and then calls
        /// Application.Exit.
        /// </summary>
        private void frmUploadDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Under Mono, Application.Exit below raises FormClosing again; that second call
            // returns here.
            if (e.CloseReason == CloseReason.ApplicationExitCall)
                return;
            if (this.oUploadFTP != null)
            {
                oUploadFTP.CancelAction();

            }
            if (this.oUploadS3 != null)
            {
                oUploadS3.CancelAction();

            }
            // When code closed the form, the output file already holds the result that code wrote.
            if (!bFormClosedbyCode)
            {
                this.vGenerateOutputXMLFile(4, null);
            }
            Application.Exit();
        }
    }
}
