/*
 * Starts a command line in the active console session under the logged-on user's account. It gets
 * the console session id, queries that session's user token, duplicates it as a primary token,
 * builds the user's environment block and calls CreateProcessAsUser on the interactive desktop.
 * WTSQueryUserToken needs the privilege that the system account holds, and IsSystemAccount lets
 * callers check for that account first. Failures are logged with the Win32 error code and reported
 * as false, and exceptions are caught. Tokens and the environment block are released in finally,
 * also on the early returns.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Setup.Core
{
    /// <summary>
    /// Starts a program in the session of the logged-on user when the setup runs as the system account (Windows only)
    /// </summary>
    public static class ProcessAsUser
    {
        private const uint MAXIMUM_ALLOWED = 0x02000000;
        private const uint CREATE_UNICODE_ENVIRONMENT = 0x00000400;
        private const uint NORMAL_PRIORITY_CLASS = 0x00000020;
        private const uint CREATE_NEW_CONSOLE = 0x00000010;
        /// <summary>
        /// Value WTSGetActiveConsoleSessionId returns when no session is attached to the physical
        /// console.
        /// </summary>
        private const uint INVALID_SESSION_ID = 0xFFFFFFFF;

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(IntPtr existingToken, uint desiredAccess, ref SECURITY_ATTRIBUTES tokenAttributes,
            SECURITY_IMPERSONATION_LEVEL impersonationLevel, TOKEN_TYPE tokenType, out IntPtr newToken);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool DestroyEnvironmentBlock(IntPtr environment);

        // ANSI, like the STARTUPINFO strings
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
        private static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine,
            ref SECURITY_ATTRIBUTES processAttributes, ref SECURITY_ATTRIBUTES threadAttributes, bool inheritHandles,
            uint creationFlags, IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo,
            out PROCESS_INFORMATION processInformation);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        public static bool IsSystemAccount()
        {
            try
            {
                // The identity from GetCurrent is disposed. Any exception is logged and counts as
                // not the system account.
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    return identity.IsSystem;
                }
            }
            catch (Exception ex)
            {
                Log.Instance.WriteException("IsSystemAccount", ex);
                return false;
            }
        }

        /// <summary>
        /// Runs the command line with the token of the user of the active console session
        /// </summary>
        /// <returns>True when the process was started</returns>
        public static bool Launch(string cmdLine)
        {
            bool launched = false;
            IntPtr userToken = IntPtr.Zero;
            IntPtr primaryToken = IntPtr.Zero;
            IntPtr environment = IntPtr.Zero;

            try
            {
                uint sessionId = WTSGetActiveConsoleSessionId();
                if (sessionId == INVALID_SESSION_ID || !WTSQueryUserToken(sessionId, out userToken))
                {
                    Log.Instance.Write(string.Format("No user token for session {0}, error {1}", sessionId, Marshal.GetLastWin32Error()));
                    return false;
                }

                SECURITY_ATTRIBUTES attributes = new SECURITY_ATTRIBUTES();
                attributes.nLength = (uint)Marshal.SizeOf(attributes);
                // CreateProcessAsUser takes a primary token, so the copy is requested as
                // TokenPrimary with the most access the caller may get. The attributes carry only
                // their size, which gives default security.
                if (!DuplicateTokenEx(userToken, MAXIMUM_ALLOWED, ref attributes, SECURITY_IMPERSONATION_LEVEL.SecurityIdentification,
                    TOKEN_TYPE.TokenPrimary, out primaryToken))
                {
                    Log.Instance.Write(string.Format("DuplicateTokenEx failed, error {0}", Marshal.GetLastWin32Error()));
                    return false;
                }

                uint creationFlags = NORMAL_PRIORITY_CLASS | CREATE_NEW_CONSOLE;
                // Passing false builds the block from the user's own profile rather than from this
                // system process. The block is Unicode, hence the flag. On failure a null
                // environment is passed, and the child inherits the caller's environment.
                if (CreateEnvironmentBlock(out environment, primaryToken, false))
                {
                    creationFlags |= CREATE_UNICODE_ENVIRONMENT;
                }
                else
                {
                    environment = IntPtr.Zero;
                }

                STARTUPINFO startupInfo = new STARTUPINFO();
                startupInfo.cb = (uint)Marshal.SizeOf(startupInfo);
                // The interactive window station and desktop, so the started program appears on
                // the user's screen.
                startupInfo.lpDesktop = @"winsta0\default";

                PROCESS_INFORMATION processInformation;
                SECURITY_ATTRIBUTES processAttributes = new SECURITY_ATTRIBUTES();
                processAttributes.nLength = (uint)Marshal.SizeOf(processAttributes);
                SECURITY_ATTRIBUTES threadAttributes = new SECURITY_ATTRIBUTES();
                threadAttributes.nLength = (uint)Marshal.SizeOf(threadAttributes);

                // With a null application name, the program is the first token of cmdLine, so a
                // path with spaces must be quoted there. Handles are not inherited.
                launched = CreateProcessAsUser(primaryToken, null, cmdLine, ref processAttributes, ref threadAttributes, false,
                    creationFlags, environment, null, ref startupInfo, out processInformation);
                if (launched)
                {
                    // Both handles are closed at once; the process keeps running, and the caller
                    // neither waits for it nor gets its id.
                    CloseHandle(processInformation.hThread);
                    CloseHandle(processInformation.hProcess);
                }
                else
                {
                    Log.Instance.Write(string.Format("CreateProcessAsUser failed, error {0}", Marshal.GetLastWin32Error()));
                }
            }
            catch (Exception ex)
            {
                Log.Instance.WriteException("Launch as user", ex);
                launched = false;
            }
            finally
            {
                if (environment != IntPtr.Zero)
                {
                    DestroyEnvironmentBlock(environment);
                }
                if (primaryToken != IntPtr.Zero)
                {
                    CloseHandle(primaryToken);
                }
                if (userToken != IntPtr.Zero)
                {
                    CloseHandle(userToken);
                }
            }

            return launched;
        }
    }
}
