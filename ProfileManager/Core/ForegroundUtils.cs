/*
 * Brings a given window to the front through user32 calls. If the window currently in front
 * belongs to another thread, ToForeground attaches that thread's input state to the thread owning
 * our window, calls SetForegroundWindow, then detaches. If our window is already in front it
 * returns at once, and any exception is ignored.
 */
using System;
using System.Runtime.InteropServices;

namespace Setup.Core
{
	public class ForegroundUtils
	{
		[DllImport("user32.dll")]
		private static extern bool SetForegroundWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		private static extern IntPtr GetForegroundWindow();

		[DllImport("user32.dll")]
		private static extern IntPtr GetWindowThreadProcessId(IntPtr hWnd, IntPtr ProcessId);

		[DllImport("user32.dll")]
		private static extern IntPtr AttachThreadInput(IntPtr idAttach, IntPtr idAttachTo, int fAttach);

		public static void ToForeground(IntPtr ourHwnd)
		{
			try
			{
				IntPtr foregroundhWnd = GetForegroundWindow();
				if (foregroundhWnd == ourHwnd)
				{
					return;
				}

				IntPtr currentThreadId = GetWindowThreadProcessId(foregroundhWnd, IntPtr.Zero);
				IntPtr appThreadId = GetWindowThreadProcessId(ourHwnd, IntPtr.Zero);
				if (currentThreadId != appThreadId)
				{
					// Attaching first lets SetForegroundWindow act for the other thread's
					// foreground state, and detaching with 0 afterwards stops the two threads from
					// sharing input.
					AttachThreadInput(appThreadId, currentThreadId, 1);
					SetForegroundWindow(ourHwnd);
					AttachThreadInput(appThreadId, currentThreadId, 0);
				}
				else
				{
					SetForegroundWindow(ourHwnd);
				}
			}
			catch (Exception)
			{
				//ignore
			}
		}
	}
}
