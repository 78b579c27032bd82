namespace MinervaEntities
{
    /// <summary>
    /// Minerva asynchronous commands codes
    /// </summary>
    public enum CommandCode
    {
        /// <summary>
        /// Request file data from server
        /// </summary>
        CheckFile = 1,

        /// <summary>
        /// Send file to server
        /// </summary>
        SendFile = 2,

        /// <summary>
        /// Clear emergency mark on registry for not executing PUS
        /// </summary>
        ClearDontSecureBootMark = 3,

        /// <summary>
        /// Set PUS value on registry
        /// </summary>
        SetPus = 4
    }
}
