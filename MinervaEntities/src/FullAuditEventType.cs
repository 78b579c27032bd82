namespace MinervaEntities
{
    /// <summary>
    /// Types of full audit status
    /// </summary>
    public enum FullAuditEventType
    {
        /// <summary>
        /// Something went wrong during Full audit
        /// </summary>
        FullAuditError = -1,
        /// <summary>
        /// A Full audit has been requested but not yet started
        /// </summary>
        FullAuditRequested = 0,
        /// <summary>
        /// A Full Audit process has been started
        /// </summary>
        FullAuditStart = 1,
        /// <summary>
        /// A Full Audit process has been resumed after blockage (PC shutdown, net cable pulled out, etc.)
        /// </summary>
        FullAuditResume = 4,
        /// <summary>
        /// A Full Audit process has been interrupted
        /// </summary>
        FullAuditInterrupted = 3,
        /// <summary>
        /// A Full Audit process is in progress, and it's finding files
        /// </summary>
        FullAuditInProgress = 2,
        /// <summary>
        /// A Full Audit process has ended
        /// </summary>
        FullAuditEnd = 5        
    }
}
