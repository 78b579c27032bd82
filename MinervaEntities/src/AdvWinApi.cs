/*
 * Lets code impersonate the user logged on to the console session. ImpersonateAsExplorerUser turns
 * that session's user token into an impersonation context, and the caller must later pass that
 * context to RevertImpersonation to return the thread to its own identity.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace MinervaEntities
{
    /// <summary>
    /// Impersonation of the user of the interactive (console) session.
    /// </summary>
    public static class AdvWinApi
    {
        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Throws when no user is logged on the console session.
        /// </summary>
        public static WindowsImpersonationContext ImpersonateAsExplorerUser()
        {
            IntPtr token;
            // The token is valid only when the call succeeds, so the try that closes it starts
            // after this check. The Win32Exception carries the error code that WTSQueryUserToken
            // set.
            if (!WTSQueryUserToken(WTSGetActiveConsoleSessionId(), out token))
                throw new Win32Exception(Marshal.GetLastWin32Error());

            try
            {
                using (WindowsIdentity identity = new WindowsIdentity(token))
                    return identity.Impersonate();
            }
            finally
            {
                CloseHandle(token);
            }
        }

        public static void RevertImpersonation(WindowsImpersonationContext context)
        {
            // Undo puts the thread back on the identity it had before Impersonate; Dispose then
            // releases the context.
            context.Undo();
            context.Dispose();
        }
    }
}
