/*
 * Tests a connection that the command-line switches describe. The constructor parses the switches
 * into fields, and the Load handler then starts a worker thread that picks S3Upload or FTPUpload,
 * parses the settings file, connects only if parsing succeeded, and hands the result text back to
 * the UI thread for the status label. The fields are written once before Load and only read
 * afterwards.
 */
using FTPManager.FTPHandler;
using System;
using System.Threading;
using System.Windows.Forms;

namespace FTPManager
{
    /// <summary>
    /// Tests the FTP or S3 connection that the settings file and the switches describe, and shows
    /// whether the server took the user name and password.
    /// </summary>
    public partial class frmCheckConnection : Form
    {
        /// <summary>
        /// Switches that are absent leave these empty and bIsS3 false, so FTP is tested.
        /// </summary>
        string sUserName = string.Empty;
        string sPWD = string.Empty;
        string sSettingsFilePath = String.Empty;
        bool bIsS3;

        public frmCheckConnection(string[] args)
        {
            InitializeComponent();
            vLoadCommandLineSettings(args);
        }

        private void frmCheckConnection_Load(object sender, EventArgs e)
        {
            lblStatus.Text = StringsResourceFile.StringsResourceFile.IDS_FTPTRANSFER_CONNECTING;
            // Parsing and connecting block, so they run on a worker thread.
            new Thread(() =>
            {
                OnlineBackupManagerBase oConnection = bIsS3 ? (OnlineBackupManagerBase)new S3Upload() : new FTPUpload();
                string sHostName;
                // Starting with the settings path means that a parse returning -99, which skips
                // bConnect through the short-circuit, reports that path as the error.
                string sErrorMessage = sSettingsFilePath;
                bool bIsConnectionError;
                bool bConnected = oConnection.nParseSetings(sSettingsFilePath, sUserName, sPWD, out sHostName) != -99
                    && oConnection.bConnect(sUserName, sPWD, out sErrorMessage, out bIsConnectionError);
                string sResult;
                if (bConnected)
                    sResult = bIsS3 ? StringsResourceFile.StringsResourceFile.IDS_FTP_TEST_SUCCESSFUL_1 : StringsResourceFile.StringsResourceFile.IDS_FTP_TEST_SUCCESSFUL;
                else
                    sResult = (bIsS3 ? StringsResourceFile.StringsResourceFile.IDS_FTP_TEST_ERR_1 : StringsResourceFile.StringsResourceFile.IDS_FTP_TEST_ERR) + "\n" + sErrorMessage;
                // Labels may only be changed on the thread that created them, so the result goes
                // through Invoke.
                this.Invoke(new MethodInvoker(() =>
                {
                    lblStatus.Text = sResult;
                }));
            }).Start();
        }

        /// <summary>
        /// Reads the switches as frmUploadDialog does: "-check -s3" tests S3, and a later "-check"
        /// goes back to FTP.
        /// </summary>
        void vLoadCommandLineSettings(string[] args)
        {
            bool bIsActionCkeckConnection = false;
            for (int i = 0; i < args.Length; i++)
            {
                // Unknown arguments are passed over, while a value switch given last makes
                // args[++i] throw IndexOutOfRangeException.
                switch (args[i])
                {
                    case "-u":
                        this.sUserName = args[++i];
                        break;
                    case "-p":
                        this.sPWD = args[++i];
                        break;
                    case "-a":
                        this.sSettingsFilePath = args[++i];
                        break;
                    case "-check":
                        bIsActionCkeckConnection = true;
                        this.bIsS3 = false;
                        break;
                    case "-s3":
                        // A "-s3" that comes before any "-check" copies false here and leaves FTP
                        // selected.
                        this.bIsS3 = bIsActionCkeckConnection;
                        break;
                }
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
