/*
 * Starts the application: creates the shared file logger, reads the command-line switches and
 * opens either the upload dialog or the connection-check dialog, passing both the raw arguments.
 * With no arguments it exits right after creating the logger.
 */
using System;
using System.Windows.Forms;
using System.IO;
using GenieLog;

namespace FTPManager
{
    static class Program
    {
        #region Global Variables
        /// <summary>
        /// Set from the argument that follows -h.
        /// </summary>
        public static int nParentHandle;
        /// <summary>
        /// Shared logger used by the other classes; null until Main creates it.
        /// </summary>
        public static Logger ologger = null;
        #endregion

        #region Private Variables

        static bool bIsActionCkeckConnection = false;
        static ActionType enumActionType = ActionType.FTPCheckConnection;
        #endregion
        #region Methods

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] sArg)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            ologger = new Logger("FTPManager", new LogSettings(true, LogActionType.File, AppDomain.CurrentDomain.BaseDirectory + "\\ErrorLog.txt", true, true, true));
            if (sArg.Length == 0)
            {
                return;
            }
            vLoadCommandLineSettings(sArg);
            // Only S3Upload and FTPUpload open the upload dialog; the check types, including the
            // default when no action switch is given, open frmCheckConnection.
            if (enumActionType == ActionType.S3Upload || enumActionType == ActionType.FTPUpload)
            {
                Application.Run(new frmUploadDialog(sArg));
                return;
            }
            Application.Run(new frmCheckConnection(sArg));
        }

        private static void vLoadCommandLineSettings(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "-tu":
                        enumActionType = ActionType.FTPUpload;
                        break;
                    case "-check":
                        bIsActionCkeckConnection = true;
                        enumActionType = ActionType.FTPCheckConnection;
                        break;
                    // An S3 check needs -check before -s3; with -s3 first, a later -check switches
                    // back to FTPCheckConnection.
                    case "-s3":
                        if(!bIsActionCkeckConnection)
                            enumActionType = ActionType.S3Upload;
                        else
                            enumActionType = ActionType.S3CheckConnection;
                        break;
                    case "-h":
                        {
                            // The next argument is consumed as the handle and skipped by the loop;
                            // it must exist and be an integer, or the index or the conversion
                            // throws.
                            nParentHandle = Convert.ToInt32(args[++i]);
                            break;
                        }
                    default:
                        break;
                }
            }

        }
        #endregion
    }
}
