/*
 * Declares managed copies of Win32 process, security and token structures for platform invoke.
 * Fields are marshaled by position, so their order must match the native layouts.
 */
using System;
using System.Runtime.InteropServices;

namespace Setup.Core
{
    internal struct PROCESS_INFORMATION
    {
        public IntPtr hProcess;

        public IntPtr hThread;
        public uint dwProcessId;
        public uint dwThreadId;
    }
    internal struct SECURITY_ATTRIBUTES
    {
        public uint nLength;
        public IntPtr lpSecurityDescriptor;
        public bool bInheritHandle;
    }
    internal enum SECURITY_IMPERSONATION_LEVEL
    {
        SecurityAnonymous,
        SecurityIdentification,
        SecurityImpersonation,
        SecurityDelegation,
    }
    public struct STARTUPINFO
    {
        /// <summary>
        /// Native callers expect cb to hold this structure's marshaled size.
        /// </summary>
        public uint cb;

        public string lpReserved;

        public string lpDesktop;

        public string lpTitle;
        public uint dwX;
        public uint dwY;
        public uint dwXSize;

        public uint dwYSize;

        public uint dwXCountChars;

        public uint dwYCountChars;

        public uint dwFillAttribute;

        public uint dwFlags;

        public short wShowWindow;

        public short cbReserved2;

        public IntPtr lpReserved2;

        public IntPtr hStdInput;

        public IntPtr hStdOutput;

        public IntPtr hStdError;
    }
    internal enum TOKEN_TYPE
    {
        /// <summary>
        /// Starts at 1 to match the native values, so TokenImpersonation is 2.
        /// </summary>
        TokenPrimary = 1,
        TokenImpersonation
    }
    /// <summary>
    /// Pack = 1 removes padding: Count is at byte 0, Luid at byte 4 and Attr at byte 12, which
    /// gives 16 bytes and matches a one-entry TOKEN_PRIVILEGES.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct TokPriv1Luid
    {
        public int Count;
        public long Luid;
        public int Attr;
    }
}
