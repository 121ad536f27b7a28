using System.Windows.Forms;

namespace FTPManager
{
    /// <summary>
    /// Asks what to do after a failed upload or connection. Each button closes the dialog with its
    /// DialogResult: Retry, Ignore (skip the file, offered only when bShowSkipFileButton is true)
    /// or Abort.
    /// </summary>
    public partial class UploadError : Form
    {
        public UploadError(string sFileName, bool bShowSkipFileButton)
        {
            InitializeComponent();
            lblFileName.Text = sFileName;
            btnIgnore.Visible = bShowSkipFileButton;
        }
    }
}
