/*
 * Lists four operations, an upload or a connection check, each over FTP or S3.
 */
namespace FTPManager
{
    enum ActionType
    {
        FTPUpload,
        S3Upload,
        FTPCheckConnection,
        S3CheckConnection,
    }
}
