namespace FTPManager
{
    /// <summary>
    /// Defines the <see cref="ProgressInfo" />
    /// </summary>
    public class ProgressInfo
    {
        /// <summary>
        /// Defines the sLocalFileName
        /// </summary>
        public string sLocalFileName;

        /// <summary>
        /// Defines the sRemoteFileName
        /// </summary>
        public string sRemoteFileName;

        /// <summary>
        /// Defines the enumTransferAction
        /// </summary>
       public FTPS.Client.ETransferActions enumTransferAction;

        /// <summary>
        /// Defines the nFilePercentage
        /// </summary>
        public int nFilePercentage;

        /// <summary>
        /// Defines the sTransferRate
        /// </summary>
        public string sTransferRate = "0";

        /// <summary>
        /// Defines the sTimeLeft
        /// </summary>
        public string sTimeLeft = "0";

        /// <summary>
        /// Defines the sProgressMessage
        /// </summary>
        public string sProgressMessage = "0";
    }
}
