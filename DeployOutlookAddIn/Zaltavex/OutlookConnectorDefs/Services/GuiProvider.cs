/*
 * Keeps one shared registry that maps each Providers value to a registered IGuiProvider, so
 * callers register a GUI handler once and later look it up by kind. Registration and removal take
 * a shared lock, and lookups report whether a non-null handler exists.
 */
using System;
using System.Collections.Generic;
using Zaltavex.OutlookConnectorDefs.Interfaces.Core;
using System.Windows.Forms;

namespace Zaltavex.OutlookConnectorDefs.Services
{
#pragma warning disable
    public partial class GuiProvider
    {
        #region Construction/Destruction
        private GuiProvider() {}

        public static GuiProvider Instance
        {
            get { return Nested.instance; }
        }

        /// <summary>
        /// The static constructor runs on first access to Instance, so the single GuiProvider is
        /// created lazily and only once.
        /// </summary>
        private class Nested
        {
            internal static readonly GuiProvider instance;

            static Nested()
            {
                instance = new GuiProvider();
            }
        }
        #endregion

        #region Private Stuff
        private Dictionary<Providers, IGuiProvider> m_providers = new Dictionary<Providers, IGuiProvider>();
        private readonly object m_locker = new object();
        protected object Locker { get { return m_locker; } }
        #endregion

        #region Properties
        public ILoader LoaderProvider { get; set; }
        #endregion

        #region Declarations

        public enum Providers
        {
            IErrorProvider = 0,
            IPasswordProvider = 1,
            IProgressProvider = 2
        }
        #endregion
        public void RegisterAs(Providers providerType, IGuiProvider provider)
        {
            lock (Locker)
            {
                // Add throws ArgumentException if this kind is already registered, so deregister
                // first to replace a handler.
                m_providers.Add(providerType, provider);
            }
        }

        public void DeregisterAs(Providers providerType)
        {
            lock (Locker)
            {
                // Removing a kind that was never registered does nothing.
                m_providers.Remove(providerType);
            }
        }

        public bool TryGetProvider(Providers providerType, out IGuiProvider provider)
        {
            m_providers.TryGetValue(providerType, out provider);
            // A kind registered with a null provider also yields false.
            return provider != null;
        }
        public class ProgressEventArgs : EventArgs
        {
            public IProgress Progress { get; set; }
        }
    }
}
