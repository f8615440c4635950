/*
 * Plays wave files through the Windows MCI string interface, keeping one device open under an
 * alias and reusing it while the same file is requested. PrepareFile closes the old device only
 * when a different file is asked for, so repeated Play calls on one file restart it from the
 * beginning. Play and Stop swallow every exception.
 */
using System;
using System.Runtime.InteropServices;

namespace Zaltavex.GarviTra.Other
{
	public class MediaInterfaceControl
	{
		public MediaInterfaceControl()
		{
			m_deviceAlias = string.Format("newmail{0}", DateTime.Now.Second);
		}

		private bool m_isInitialized;

		private string m_originalFile;

		private string m_deviceAlias;

		[DllImport("winmm.dll")]
		private static extern long mciSendString(string strCommand, string strReturn, int iReturnLength, IntPtr hwndCallback);

		private void OpenFile(string file)
		{
			mciSendString(string.Format("open \"{0}\" type waveaudio alias {1}", file, m_deviceAlias), null, 0, IntPtr.Zero);
		}

		private void PlayFile(IntPtr handle)
		{
			if (handle == IntPtr.Zero)
			{
				mciSendString(string.Format("play {0} from 0", m_deviceAlias), null, 0, IntPtr.Zero);
			}
			else
			{
				// With a window handle, the notify flag has MCI post a completion message to that
				// window when playback ends.
				mciSendString(string.Format("play {0} from 0 notify", m_deviceAlias), null, 0, handle);
			}
		}

		private void CloseFile()
		{
			mciSendString(string.Format("close {0}", m_deviceAlias), null, 0, IntPtr.Zero);
			// Clearing the name makes the next Play reopen the device after Stop.
			m_originalFile = null;
		}

		private void PrepareFile(string file)
		{
			if (m_originalFile != file)
			{
				if (m_isInitialized)
				{
					CloseFile();
				}
				OpenFile(file);
				m_isInitialized = true;
				m_originalFile = file;
			}
		}

		public void Play(string file)
		{
			Play(file, IntPtr.Zero);
		}

		public void Play(string file, IntPtr handle)
		{
			try
			{
				if (!string.IsNullOrEmpty(file))
				{
					PrepareFile(file);
					PlayFile(handle);
				}
			}
			catch (Exception)
			{
			}
		}

		public void Stop()
		{
			try
			{
				CloseFile();
			}
			catch (Exception)
			{
			}
		}
    }
}
