namespace Setup.Core.InstallActions.Base
{
    /// <summary>
    /// Abstract that defines base variables for all installation actions
    /// </summary>
    public abstract class InstallAction
    {
        #region Member Variables
        /// <summary>
        /// Only m_initMessage is set by this class; the other fields keep their defaults (false or
        /// null) until a subclass assigns them, so the getters below report whatever the subclass
        /// last wrote.
        /// </summary>
        protected bool m_isAborted; // tells is the action was aborted
        protected bool m_isFinished; // tells if the action has finished executing
        /// <summary>
        /// Nothing in this class reads m_commit; each subclass decides how its work depends on it.
        /// </summary>
        protected bool m_commit; // <para> this variable tells if the set params/actions will be actually performed</para>
        protected string m_currentAction; // status message to show while running the installation
        protected string m_initMessage; // message to show when entering the action
        protected string m_lastError; // error that was returned when running this action
        #endregion

        #region Properties
        /// <summary>
        /// Property getter for m_isAborted
        /// </summary>
        public bool IsAborted
        {
            get
            {
                return m_isAborted;
            }
        }

        /// <summary>
        /// Property getter for m_initMessage
        /// </summary>
        public string InitMessage
        {
            get
            {
                return m_initMessage;
            }
        }

        /// <summary>
        /// Property getter for m_lastError
        /// </summary>
        public string LastError
        {
            get
            {
                return m_lastError;
            }
        }

        /// <summary>
        /// Property getter for m_isFinished
        /// </summary>
        public bool IsFinished
        {
            // IsFinished and IsAborted are separate flags, and neither is set here, so both read
            // false unless the subclass sets them.
            get
            {
                return m_isFinished;
            }
        }

        /// <summary>
        /// Property getter for m_currentAction
        /// </summary>
        public string CurrentAction
        {
            get
            {
                return m_currentAction;
            }
        }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="initMessage"></param>
        public InstallAction(string initMessage)
        {
            // set the init message
            m_initMessage = initMessage;
            // log it 
            Log.Instance.Write(m_initMessage);
        }

        #region Operations
        /// <summary>
        /// Abstract method 'Commit'
        /// <para>Use this to define here will be stuff that is actually runned when the installer applies the actions</para>
        /// </summary>
        public abstract void Commit();

        /// <summary>
        /// <para>Implement here the stuff that has to be reverted. If no implementation, silently it does nothing.</para>
        /// </summary>
        public virtual void Rollback()
        {

        }
        #endregion
    }
}
