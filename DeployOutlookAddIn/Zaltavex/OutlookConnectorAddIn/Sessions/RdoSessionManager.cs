/*
 * Holds one process-wide Redemption RDOSession for the add-in. Initialize creates the session and
 * attaches it to Outlook's MAPI session, GetSession hands it out, and Destroy logs it off and
 * releases it. Initialize and Destroy run under a lock, while GetSession reads the field without
 * locking and returns null before Initialize, after a failed Initialize and after Destroy.
 */
using System;
using System.Runtime.InteropServices;
using Redemption;
using Zaltavex.GarviTra.Log;

namespace Zaltavex.OutlookConnectorAddIn.Sessions
{
    /// <summary>
    /// Owns the single Redemption session, attached to the MAPI session of Outlook.
    /// </summary>
    public class RdoSessionManager
    {
        private readonly object m_locker = new object();
        private RDOSession m_session;

        private RdoSessionManager()
        {
        }

        public static RdoSessionManager Instance
        {
            get { return Nested.instance; }
        }

        /// <summary>
        /// Creates the RDO session and attaches it to Outlook's MAPI session.
        /// </summary>
        /// <param name="mapiObject">Outlook's NameSpace.MAPIOBJECT</param>
        /// <returns>true if the session is ready</returns>
        public bool Initialize(object mapiObject)
        {
            lock (m_locker)
            {
                try
                {
                    RDOSession session = RedemptionLoader.new_RDOSession();
                    // The session is stored only after MAPIOBJECT is assigned, so a failed attach
                    // leaves m_session null instead of a half-attached session.
                    session.MAPIOBJECT = mapiObject;
                    m_session = session;
                    Logger.Instance.WriteLog(LogLevel.SystemLevel, string.Format("RDO session attached to profile {0}", m_session.ProfileName));
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteException("Unable to create RDO session", ex);
                    m_session = null;
                    return false;
                }
            }
        }

        public RDOSession GetSession()
        {
            return m_session;
        }

        /// <summary>
        /// Releases the session (at shutdown).
        /// </summary>
        public void Destroy()
        {
            lock (m_locker)
            {
                if (m_session == null)
                {
                    return;
                }

                try
                {
                    // Logoff is attempted only while logged on; a failure is logged, and the
                    // finally block still releases the COM object and clears the field.
                    if (m_session.LoggedOn)
                    {
                        m_session.Logoff();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteException("Unable to log off RDO session", ex);
                }
                finally
                {
                    if (m_session != null && Marshal.IsComObject(m_session))
                    {
                        Marshal.ReleaseComObject(m_session);
                    }
                    m_session = null;
                }
            }
        }

        /// <summary>
        /// The explicit static constructor delays creating the instance until Instance is first
        /// read.
        /// </summary>
        private class Nested
        {
            static Nested()
            {
            }

            internal static readonly RdoSessionManager instance = new RdoSessionManager();
        }
    }
}
