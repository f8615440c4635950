using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Zaltavex.GarviTra.Other
{
    /// <summary>
    /// class to handle console windows for applications.
    /// </summary>
    public static class ConsoleAttacher
    {
        private static bool m_started;

        /// <summary>
        /// used to allocate a console for your application. 
        /// If the application already has a console, this function fails.
        /// </summary>
        /// <returns>false if failed.</returns>
        [DllImport("kernel32", SetLastError = true)]
        private static extern bool AllocConsole();

        /// <summary>
        /// used to detach the application from its console. 
        /// If the application is not attached to a console, 
        /// the function fails. A process can be attached to 
        /// at most one console.
        /// </summary>
        /// <returns>false if failed</returns>
        [DllImport("kernel32", SetLastError = true)]
        private static extern bool FreeConsole();

        /// <summary>
        /// used to attach to the console of the parent process..
        /// </summary>
        /// <param name="dwProcessId">identifier of the process whose console 
        /// the calling process wants to use, or ATTACH_PARENT_PROCESS to use 
        /// the console of the parent of the current process. </param>
        /// <returns>false if the process does not have a console or if 
        /// the the console is already attached to a process.</returns>
        [DllImport("kernel32", SetLastError = true)]
        private static extern bool AttachConsole(Int32 dwProcessId);

        /// <summary>
        /// GetForegroundWindow
        /// </summary>
        [DllImport("user32", SetLastError = false)]
        private static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// GetWindowThreadProcessId
        /// </summary>
        [DllImport("user32", SetLastError = true)]
        private static extern UInt32 GetWindowThreadProcessId(IntPtr hWnd,
           out Int32 lpdwProcessId);
        
        private const Int32 ATTACH_PARENT_PROCESS = -1;

        /// <summary>
        /// Frees only a console this class started.
        /// </summary>
        public static void StopConsole()
        {
            if(m_started)
            {
                FreeConsole();
                m_started = false;
            }
        }

        public static void StartConsole()
        {
            if (!m_started)
            {
                // If the foreground window belongs to a "cmd" process (ProcessName omits ".exe"),
                // output goes to that console. Otherwise a new console window is allocated.
                IntPtr hWnd = GetForegroundWindow();

                Int32 processId;
                GetWindowThreadProcessId(hWnd, out processId);

                var process = Process.GetProcessById(processId);

                if (process.ProcessName == "cmd")
                {
                    AttachConsole(process.Id);
                    // Moves output to a fresh line after the shell prompt.
                    Console.WriteLine();
                }
                else
                {
                    AllocConsole();
                }

                // Set even if the attach or allocation call failed, so StartConsole does nothing
                // until StopConsole runs.
                m_started = true;
            }
        }
    }
}
