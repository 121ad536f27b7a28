/*
 * Marks a backup item as a file (value 0) or a folder (value 1).
 */
namespace FTPManager
{
    public enum BackupItemType
    {
        File = 0,
        Folder
    }
}
