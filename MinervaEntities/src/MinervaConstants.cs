using System;

/// <remarks>
/// WARNING:
/// Are you changing the values of this enumerations?
/// Check these relations: 
///     - MinervaInterceptedOperation and MinervaToastMode
/// </remarks>
namespace MinervaEntities
{
    /// <summary>
    /// Minerva constant values.
    /// Note: 2 adittional toast modes were added to MinervaToastMode: Restart (from version 3.1.1.0 - SQLite Import) and Lockdown (from version 3.1.3.1)
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Fullpath of Minerva registry key
        /// </summary>
        public const string MinervaRegKey = "Software\\ObvoVik\\Panda Research\\Minerva";

        /// <summary>
        /// Fullpath of Universal Agent plugin registry key
        /// </summary>
        public const string UniversalAgentRegKey = "Software\\ObvoVik\\Panda Service Host\\Plugins\\36-PSINMvAg";

        /// <summary>
        /// The name of the process that lets Minerva use GUI within Kernel drivers
        /// </summary>
        public const string MinervaToastProcessName = "MinervaToast.exe";

        /// <summary>
        /// The name of the process that launches Toast GUI process
        /// </summary>
        public const string ToastLauncherProcessName = "ToastLauncher.exe";

        /// <summary>
        /// Server name for all communication
        /// </summary>
        public const string DefaultServer = "ws.vendor.example";

        /// <summary>
        /// Server name for KD communication
        /// </summary>
        public const string KDServer = "kd.vendor.example";

        /// <summary>
        /// File name of GlobalSign certificate needed for checking the server certificate.
        /// </summary>
        public const string GlobalSignCertFileName = "gsignsha1ca.cer";

        /// <summary>
        /// Name of the service that privides Minerva Functionality (Minerva platform)
        /// </summary>
        public const string AgentServiceName = "MinervaAgentSvc";
        /// <summary>
        /// Name of the service that provides Universal Agent Functionality
        /// </summary>
        public const string AgentProcessName = "rmmsvc";

        /// <summary>
        /// Name of the service that is executed following the update process and restarts the Agent
        /// </summary>
        public const string UpdaterServiceName = "MinervaUpdaterSvc";

        /// <summary>
        /// String representation of a MD5 with all zeroes
        /// </summary>
        public const string zeroesMD5String = "00000000000000000000000000000000";

        /// <summary>
        /// Location where EMET is defined, if installed.
        /// </summary>
        public const string EmetRegKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Image File Execution Options\EMET_Agent.exe";

        #region Command codes constants
        /// <summary>
        /// Command code to stop the service
        /// </summary>
        public const int CUSTOM_COMMAND_STOP = 128;

        /// <summary>
        /// Command code to force a cloud update
        /// </summary>
        public const int CUSTOM_COMMAND_FORCE_UPDATE = 169;

        /// <summary>
        /// Command code to clear Minerva cache
        /// </summary>
        public const int CUSTOM_COMMAND_CACHE_CLEAR = 170;

        /// <summary>
        /// Command code to save Minerva cache to disk
        /// </summary>
        public const int CUSTOM_COMMAND_CACHE_SAVE = 171;
        #endregion

    }

    /// <summary>
    /// Minerva event types. 
    /// </summary>
    public enum MinervaLogEventType
    {
        /// <summary>
        /// An event related to the Minerva service status
        /// </summary>
        ServiceStatus = 0,

        /// <summary>
        /// An intercepted process event
        /// </summary>
        InterceptedProcessOperation = 1,

        /// <summary>
        /// A download event
        /// </summary>
        FileDownload = 2,

        /// <summary>
        /// A process unandled exception
        /// </summary>
        ProcessUnandledException = 3,

        /// <summary>
        /// A file upload event
        /// </summary>
        FileUploaded = 4,

        /// <summary>
        /// A critical software information event
        /// </summary>
        CriticalSoftwareInfo = 5,

        /// <summary>
        /// A command completion event
        /// </summary>
        FileRequestCommandResult = 6,

        /// <summary>
        /// A secure boot event 
        /// </summary>
        SecureBoot = 7,

        /// <summary>
        /// A PUS activation process complete 
        /// </summary>
        PUSChangeCommandResult = 8,

        /// <summary>
        /// A cache status event 
        /// </summary>
        CacheStatus = 9,

        /// <summary>
        /// A cloud settings event 
        /// </summary>
        CloudSettings = 10,

        /// <summary>
        /// A service stop event
        /// </summary>
        ServiceError = 11,

        /// <summary>
        /// An intercepted software install event
        /// </summary>
        InstalledSoftwareInfo = 12,

        /// <summary>
        /// An intercepted software uninstall event
        /// </summary>
        UninstalledSoftwareInfo = 13,

        /// <summary>
        /// An intercepted download URL to file event
        /// </summary>
        URLDownloadToFile = 14,

        /// <summary>
        /// An intercepted hosts file modification. Blacklisted.
        /// </summary>
        HostsFileModification = 15,

        /// <summary>
        /// An intercepted operation for file age computation
        /// </summary>
        FileAge = 16,

        /// <summary>
        /// An intercepted operation to create a WINAPI service driver
        /// </summary>
        DriverSvcCreation = 17,

        /// <summary>
        /// An intercepted operation to open a WINAPI service driver
        /// </summary>
        DriverSvcOpen = 18,

        /// <summary>
        /// An intercepted SetWinHook operation
        /// </summary>
        SetWinHook = 20,

        /// <summary>
        /// An intercepted UnhookWindowsHook operation
        /// </summary>
        UnhookWinHook = 21,

        /// <summary>
        /// An intercepted socket usage
        /// </summary>
        SocketUsed = 22,

        /// <summary>
        /// An intercepted exploit download
        /// </summary>
        ExploitDownload = 23,

        /// <summary>
        /// A Toast Notification event with details on responses/timeouts
        /// </summary>
        EventToast = 24,

        /// <summary>
        /// A non blocked operation to a blacklisted file. Generally when the service is lockdown or detect
        /// </summary>
        EventNotBlocked = 25,

        /// <summary>
        /// A monitored operation event
        /// </summary>
        MonitoredOpen = 26,

        /// <summary>
        /// A monitored registry event
        /// </summary>
        MonitoredRegistry = 27,

        /// <summary>
        /// An intercepted file execution on master, for building up assets
        /// </summary>
        AssetDiscovered = 28,

        /// <summary>
        /// An intercepted PAPS event
        /// </summary>
        PAPSEvent = 29,

        /// <summary>
        /// An intercepted Full Audit Event
        /// </summary>
        FullAudit = 30,

        /// <summary>
        /// An intercepted Audit-Find Event
        /// </summary>
        AuditFindFiles = 31,

        /// <summary>
        /// An intercepted telemetry event
        /// </summary>
        Telemetry = 32,

        /// <summary>
        /// Signals the beginning of the self test event log, to be read by the event log browsing facility
        /// </summary>
        LogHeader = 100,

        /// <summary>
        /// Telemetry event for Mobile deployment
        /// </summary>
        MobileProductInstall = 1000,

        /// <summary>
        /// Telemetry event for Mobile deployment
        /// </summary>
        MobileProductUpgrade = 1001,

        /// <summary>
        /// Telemetry event for TelemetryBase in Mobile
        /// </summary>
        MobileAppInstall = 1003,

        /// <summary>
        /// Telemetry event for TelemetryBase in Mobile
        /// </summary>
        MobileAppUninstall = 1004,

        /// <summary>
        /// General UA command event
        /// </summary>
        MobileInstalledAppList = 1005,

        /// <summary>
        /// Read Socket buffer
        /// </summary>
        SocketData = 33,

        /// <summary>
        /// Intercepted Detect Event
        /// </summary>
        DetectEvent = 40
    }

    /// <summary>
    /// Asynchronous process operations Minerva reacts to.
    /// Some refer to EMET intercepted operations
    /// </summary>
    public enum MinervaInterceptedOperationType
    {
        /// <summary>
        /// Not specifyed
        /// </summary>
        NotSpecified = -1,
        /// <summary>
        /// A process start operation was intercepted
        /// </summary>
        ProcessCreated,

        /// <summary>
        /// A process intends to create a PE - Portable Executable [.exe, .dll, .ocx, .rll, .cpl]
        /// </summary>
        PECreated,

        /// <summary>
        /// A process intends to modify a PE
        /// </summary>
        PEModified,

        /// <summary>
        /// A process loads a library [.dll, .ocx, .rll, .cpl]
        /// </summary>
        LibraryLoaded,

        /// <summary>
        /// A process intends to install a service
        /// </summary>
        ServiceInstalled,

        /// <summary>
        /// A process intends to map a PE for writing
        /// </summary>
        PEMappedForWrite,

        /// <summary>
        /// A process intends to delete a PE
        /// </summary>
        PEDeleted,

        /// <summary>
        /// A process renamed a PE
        /// </summary>
        PERenamed,

        /// <summary>
        /// An operation to log a directory creation
        /// </summary>
        DirCreated,

        /// <summary>
        /// A process intends to create a compressed file [.zip, .cab, .7z, rar]
        /// </summary>
        CompressedFileCreated,

        /// <summary>
        /// A process intends to open a compressed file [.zip, .cab, .7z, rar]
        /// </summary>
        CompressedFileOpened,

        /// <summary>
        /// A registry key was created and its a PE path
        /// </summary>
        RegKeyWithExePathCreated,

        /// <summary>
        /// A registry key created in the past was modified; and the value is a PE path
        /// </summary>
        RegKeyWithExePathModified,

        /// <summary>
        /// A software install event
        /// </summary>
        SoftwareInstalled,

        /// <summary>
        /// A software uninstall event
        /// </summary>
        SoftwareUninstalled,

        /// <summary>
        /// A PE that never existed before is created or modified. LogOnly	
        /// </summary>
        PENeverSeenBefore,

        /// <summary>
        /// A PE is downloaded using the InternetOpenUrlA API. LogOnly
        /// </summary>
        PEURLDownloadToFile,

        /// <summary>
        /// A process intends to create remote thread in another process
        /// </summary>
        RemoteThreadCreated,

        /// <summary>
        /// A process intends to kill another process
        /// </summary>
        KillProcess,

        /// <summary>
        /// Hosts updated. Wont block, but will log only.
        /// </summary>
        HostsModified,

        /// <summary>
        /// SetWinHook exploit 
        /// </summary>
        SetWinHost,

        /// <summary>
        /// UnhookWindowsHook exploit
        /// </summary>
        UnhookWinHook,

        /// <summary>
        /// An operation to install a WINAPI service driver
        /// </summary>
        CreateServiceDrv,

        /// <summary>
        /// An operation to to open a WINAPI service driver
        /// </summary>
        OpenServiceDrv,

        /// <summary>
        /// An operation to log the event of a socket being used
        /// </summary>
        SocketUsed,

        /// <summary>
        /// An access to the SAM hive for forensics
        /// </summary>
        SamAccess,

        /// <summary>
        /// A file was opened or renamed
        /// </summary>
        MonitoredOpen,

        /// <summary>
        /// Exploit VBScript
        /// </summary>
        Exploit_VBS,

        /// <summary>
        /// Exploit Python
        /// </summary>
        Exploit_PYT,

        /// <summary>
        /// Exploit Ruby
        /// </summary>
        Exploit_RUB,

        /// <summary>
        /// Exploit Sniffer
        /// </summary>
        Exploit_Sniffer,

        /// <summary>
        /// Exploit WsaStartup
        /// </summary>
        Exploit_WsaStartup,

        /// <summary>
        /// Exploit InternetReadFile
        /// </summary>
        Exploit_InternetReadFile,

        /// <summary>
        /// Monitored Registry Read Event
        /// </summary>
        MonitoredRegistry,

        /// <summary>
        /// Exploit Cmd
        /// </summary>
        Exploit_Cmd,

        /// <summary>
        /// Deep Hardening File Opened By Monitored Process Event
        /// </summary>
        DeepHardeningFileOpenedByMonitoredProcess,

        /// <summary>
        /// Deep Hardening File From Outside Event
        /// </summary>
        DeepHardeningFileFromOutside
    }

    /// <summary>
    /// Intercepted operations result codes for notification processing from toast process
    /// </summary>
    /// <remarks>
    /// WARNING: MinervaToastMode enum has been implicitly connected to 
    /// MinervaInterceptedOperationType values to its integer conversion 
    /// and viceversa. It is done by making:
    /// 
    /// 1) (in C++)
    /// FARPROC startupProc;
    /// 
    /// startupProc = GetProcAddress(int(mode), (LPCSTR) "Start");
    /// 
    /// 2) (in C#)
    /// [DllImport(@"64\Minerva.dll",EntryPoint="#" + string(mode))]
    /// 
    /// So be careful when changing values on this enum
    /// </remarks>
    public enum MinervaToastMode
    {
        /// <summary>
        /// Intercepted operation not supported by the kernel driver
        /// </summary>
        NotEstablish = -1,

        /// <summary>
        /// A malware has been blocked
        /// </summary>
        InformMalwareBlocked = 0,

        /// <summary>
        /// Ask the user if allowing or blocking an operation
        /// </summary>
        AskBlock			    = 1,

        /// <summary>
        /// Ask the user for the opinion of an execution
        /// </summary>
        AskOpinion              = 2,

        /// <summary>
        /// A PUP has been blocked or deleted
        /// </summary>
        InformPUPBlocked        = 3,

        /// <summary>
        /// A process is considered compromised
        /// </summary>
        CompromisedProcess      = 4,

        /// <summary>
        /// Ask the user for the opinion of an operation on a File/Process that is Unwanted Goodware
        /// </summary>
        UnwantedGoodware        = 5,

        /// <summary>
        /// Ask the user if service is set to Desired State
        /// </summary>
        Restart        = 6
    }

    /// <summary>
    /// Represents the service operation modes.
    /// The constants are defined considering this logic
    /// Less is better
    /// </summary>
    public enum ServiceLevel
    {
        /// <summary>
        /// Learning: Everything allowed. No security levels
        /// </summary>
        Learning = 0,

        /// <summary>
        /// Hardening: The host is submitted to prior white lists
        /// </summary>
        Hardening = 1,

        /// <summary>
        /// Blocking: The host cannot execute nor download malware
        /// </summary>
        Blocking = 2,

        /// <summary>
        /// Deep Hardening: Maximum security. No defined roles or energy waste
        /// </summary>
        DeepHardening = 3,

        /// <summary>
        /// Lockdown: A redundant Deep hardening level
        /// </summary>
        Lockdown = 4
    }

    /// <summary>
    /// Represents the information sent from kernel to user-land service, and then to the cloud for file submission
    /// </summary>
    /// <remarks>
    /// WARNING!
    /// Do not change these enum values, they are persisted in the database
    /// </remarks>
    public enum ExploitDownloadType
    {
        /// <summary>
        /// Meterpreter 32bit dll
        /// </summary>
        Meterpreter32       = 0,

        /// <summary>
        /// Meterpreter 64bit dll
        /// </summary>
        Meterpreter64       = 1,

        /// <summary>
        /// Meterpreter Class
        /// </summary>
        MeterpreterClass    = 2,

        /// <summary>
        /// Metsrv dll
        /// </summary>
        Metsrv              = 3,

        /// <summary>
        /// MSF Abbreviation of metsrv
        /// </summary>
        MSF                 = 4,

        /// <summary>
        /// Bootstrap 32 bit executable payload detection buffer
        /// </summary>
        BOOTSTRAP32         = 5,

        /// <summary>
        /// Bootstrap 64 bit executable payload detection buffer
        /// </summary>
        BOOTSTRAP64         = 6,

        /// <summary>
        /// DLL Injection Payload
        /// </summary>
        DLLINJECTPAYLOAD    = 7,

        /// <summary>
        /// UPEXEC detection of VBScript
        /// </summary>
        UPEXEC              = 8
    }

    /// <summary>
    /// Indicates a type of critical software event
    /// </summary>
    public enum CriticalSoftEventType
    {
        /// <summary>
        /// Critical software is present
        /// </summary>
        Present,

        /// <summary>
        /// Critical software is absent
        /// </summary>
        Absent
    }

    /// <summary>
    /// Indicates de level of Data Hardening applied to an exception/critical software path.
    /// </summary>
    public enum DataHardeningLevel
    {
        /// <summary>
        /// Searches for the executable name in any of its subfolders.
        /// </summary>
        Low,

        /// <summary>
        /// Search for the folder recursively with the restriction of searching for the executable name in any of its subfolders.
        /// </summary>
        High
    }

    /// <summary>
    /// Indicates the file's platform
    /// </summary>
    public enum FilePlatform
    {
        /// <summary>
        /// Architecture-free code
        /// </summary>
        AnyCpu,

        /// <summary>
        /// 32 bit
        /// </summary>
        x86,

        /// <summary>
        /// 64 bit
        /// </summary>
        x64
    }

    /// <summary>
    /// Types of service error
    /// </summary>
    public enum MinervaServiceErrorType
    {
        /// <summary>
        /// A general error
        /// </summary>
        General,

        /// <summary>
        /// A problem with cloud settings download
        /// </summary>
        CloudSettingsDownload,

        /// <summary>
        /// The connection was lost
        /// </summary>
        ConnectionDown,

        /// <summary>
        /// The connection was established again
        /// </summary>
        ConnectionUp,

        /// <summary>
        /// Lockdown was enabled for any reason listed at 
        /// ServiceImplementation.cs - LockdownReason Enum
        /// </summary>
        Lockdown
    }

    /// <summary>
    /// code refering the safeboot status
    /// </summary>
    public enum SafeBootStatus
    {
        /// <summary>
        /// Kernel driver was correctly initialized
        /// </summary>
        Ok = 0,

        /// <summary>
        /// Driver ERROR_INVALID_FUNCTION
        /// </summary>
        DriverFailedToInitialize,

        /// <summary>
        /// Driver ERROR_NOT_SUPPORTED
        /// </summary>
        UnsuportedPlatform_X64,

        /// <summary>
        /// Driver ERROR_INVALID_PARAMETER
        /// </summary>
        DriverDisabled,

        /// <summary>
        /// Driver ERROR_REVISION_MISMATCH
        /// </summary>
        DriverFailed_RebootPending,

    }

    /// <summary>
    /// Online or offline user types
    /// </summary>
    public enum UserType
    {
        /// <summary>
        /// Basic users
        /// </summary>
        Basic         = 0,

        /// <summary>
        /// Advanced users
        /// </summary>
        Advanced      = 1
    }

    /// <summary>
    /// Full Audit operation modalities
    /// </summary>
    public enum AuditFindListEventType
    {
        /// <summary>
        /// Something went wrong during Full audit
        /// </summary>
        AuditFindListError = -1,

        /// <summary>
        /// A Full audit has been requested but not yet started
        /// </summary>
        AuditFindListRequested = 0,

        /// <summary>
        /// A Full Audit process has been started
        /// </summary>
        AuditFindListStart = 1,

        /// <summary>
        /// A Full Audit process has been resumed after blockage (PC shutdown, net cable pulled out, etc.)
        /// </summary>
        AuditFindListResume = 2,

        /// <summary>
        /// A Full Audit process is in progress (this value is temporal while searching for other values)
        /// </summary>
        AuditFindListInterrupted = 3,

        /// <summary>
        /// A Full Audit process is in progress, and it's finding files
        /// </summary>
        AuditFindListFound = 4,
        
        /// <summary>
        /// A Full Audit process has ended
        /// </summary>
        AuditFindListEnd = 5        
    }

    /// <summary>
    /// Exclusion operation types
    /// </summary>
    public enum ExclusionOperationType
    {
        /// <summary>
        /// Adds one or a set of exclusions
        /// </summary>
        Add = 1,

        /// <summary>
        /// Deletes ine or a set of exclusions
        /// </summary>
        Delete = 2,

        /// <summary>
        /// Clear all exclusions
        /// </summary>
        Clear = 3
    }

    /// <summary>
    /// Result of a toast notification
    /// </summary>
    /// <remarks>
    /// WARNING: DO NOT CHANGE THIS ENUM UNLESS ABSOLUTELY NECESSARY
    /// This value is persisted in the database
    /// </remarks>
    public enum MinervaToastResult
    {
        /// <summary>
        /// The notification was acknowledged
        /// </summary>
        Ok = 0,

        /// <summary>
        /// The notification timed out
        /// </summary>
        Timeout = 1,

        /// <summary>
        /// The user answered angrily to the notification
        /// </summary>
        Angry = 2,

        /// <summary>
        /// Block action was selected by the user
        /// </summary>
        Block = 3,

        /// <summary>
        /// Allow action was selected by the user
        /// </summary>
        Allow = 4,

        /// <summary>
        /// Bad call (mainly a developer error)
        /// </summary>
        BadCall = 5,

        /// <summary>
        /// Cancel request, as it is too late
        /// </summary>
        Cancel = 6

    }

    /// <summary>
    /// Actions taken
    /// </summary>
    public enum ResponseAction
    {
        /// <summary>
        /// Allowed
        /// </summary>
        Allow = 0,

        /// <summary>
        /// Blocked
        /// </summary>
        Block = 1,

        /// <summary>
        /// Blocked because a timeout in the notification
        /// </summary>
        BlockTimeout = 2,

        /// <summary>
        /// Allowed because of a whitelist file verdict 
        /// </summary>
        AllowWL = 3,

        /// <summary>
        /// Blocked because a malware file verdict 
        /// </summary>
        BlockBL = 4,

        /// <summary>
        /// Simply logged 
        /// </summary>
        Monitorize = 5
    }

    /// <summary>
    /// Copy mitigation response
    /// </summary>
    public enum ResponseCopy
    {
        /// <summary>
        /// Dont copy because software is critical, and so block and notify nothing
        /// </summary>
        DontCopy = 0,

        /// <summary>
        /// Should copy blocked file for forensic analysis
        /// </summary>
        DoCopy = 1
    }

    /// <summary>
    /// Telemetry origin of infection
    /// </summary>
    public enum MinervaToastOrigin
    {
        /// <summary>
        /// Unknown source
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// From a local executable disk
        /// </summary>
        Disk,

        /// <summary>
        /// From web browsing
        /// </summary>
        URL,

        /// <summary>
        /// From local network
        /// </summary>
        Network
    }
}
