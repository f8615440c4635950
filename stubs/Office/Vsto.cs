// Stand-in for the VSTO runtime (Microsoft.Office.Tools, .Tools.Outlook, .Tools.Ribbon, Microsoft.VisualStudio.Tools.Applications.Runtime): the add-in base class, factories and designer ribbon types the add-in uses.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute
    {
        private readonly int m_index;

        public StartupObjectAttribute(int index)
        {
            m_index = index;
        }

        public int Index
        {
            get { return m_index; }
        }
    }
}

namespace Microsoft.Office.Tools.Outlook.Extensions
{
    // Named by a using directive only.
    internal static class NamespaceAnchor
    {
    }
}

namespace Microsoft.Office.Tools
{
    public interface IHostItemProvider
    {
        object GetHostObject(Type primaryType, string primaryCookie);
    }

    public interface ICachedDataProvider
    {
        bool IsCacheInitialized { get; }

        void FillCachedData(object hostItem);

        bool IsCached(object obj, string memberName);

        bool NeedsFill(object obj, string memberName);

        void StartCaching(object obj, string memberName);

        void StopCaching(object obj, string memberName);
    }

    public interface CustomTaskPaneCollection : IDisposable
    {
        void BeginInit();

        void EndInit();
    }

    public interface Factory
    {
        CustomTaskPaneCollection CreateCustomTaskPaneCollection(IServiceProvider serviceProvider, IHostItemProvider hostItemProvider, string primaryCookie, string identifier, object containerComponent);

        Microsoft.Office.Tools.Ribbon.RibbonFactory GetRibbonFactory();
    }

    public abstract class AddInBase : Component, ISupportInitialize
    {
        private readonly Factory m_factory;
        private readonly IServiceProvider m_serviceProvider;
        private readonly string m_primaryCookie;
        private readonly string m_identifier;

        protected AddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            m_factory = factory;
            m_serviceProvider = serviceProvider;
            m_primaryCookie = primaryCookie;
            m_identifier = identifier;
        }

        public event EventHandler Startup;

        public event EventHandler Shutdown;

        protected ICachedDataProvider DataHost
        {
            get { return m_serviceProvider?.GetService(typeof(ICachedDataProvider)) as ICachedDataProvider; }
        }

        protected IHostItemProvider ItemProvider
        {
            get { return m_serviceProvider?.GetService(typeof(IHostItemProvider)) as IHostItemProvider; }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        protected virtual void Initialize()
        {
        }

        protected virtual void InitializeDataBindings()
        {
        }

        protected virtual void FinishInitialization()
        {
        }

        protected virtual void OnStartup()
        {
            Startup?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnShutdown()
        {
            Shutdown?.Invoke(this, EventArgs.Empty);
        }

        protected virtual Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return null;
        }

        protected T GetHostItem<T>(Type type, string cookie)
        {
            var provider = ItemProvider;
            if (provider == null)
            {
                throw new InvalidOperationException("The add-in was created without a host item provider.");
            }
            return (T)provider.GetHostObject(type, cookie);
        }

        internal void StandInInitialize()
        {
            Initialize();
        }

        internal void StandInInitializeDataBindings()
        {
            InitializeDataBindings();
        }

        internal void StandInFinishInitialization()
        {
            FinishInitialization();
        }

        internal void StandInShutdown()
        {
            OnShutdown();
        }

        internal Microsoft.Office.Core.IRibbonExtensibility StandInCreateRibbonExtensibilityObject()
        {
            return CreateRibbonExtensibilityObject();
        }
    }
}

namespace Microsoft.Office.Tools.Outlook
{
    public interface Factory : Microsoft.Office.Tools.Factory
    {
    }

    public interface IFormRegion
    {
    }

    public class FormRegionCollectionBase : ReadOnlyCollection<IFormRegion>
    {
        public FormRegionCollectionBase(IList<IFormRegion> list)
            : base(list)
        {
        }
    }

    public abstract class OutlookAddInBase : Microsoft.Office.Tools.AddInBase
    {
        protected OutlookAddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
            : base(factory, serviceProvider, primaryCookie, identifier)
        {
        }

        /// <summary>
        /// Always hands back a new empty list here, whereas in VSTO this overload returns the
        /// add-in's form regions that are currently open.
        /// </summary>
        public IList<IFormRegion> GetFormRegions()
        {
            return new List<IFormRegion>();
        }

        public object GetFormRegions(object window, Type type)
        {
            // No form regions are registered: an empty collection of the requested type.
            return Activator.CreateInstance(type, new object[] { new List<IFormRegion>() });
        }
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public enum RibbonControlIdType
    {
        Custom = 0,
        Office = 1
    }

    public interface RibbonControlEventArgs
    {
    }

    public interface RibbonUIEventArgs
    {
    }

    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);

    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);

    public interface RibbonFactory
    {
        RibbonTab CreateRibbonTab();

        RibbonGroup CreateRibbonGroup();

        RibbonButton CreateRibbonButton();
    }

    public interface RibbonComponent : IDisposable
    {
        string Name { get; set; }

        void SuspendLayout();

        void ResumeLayout(bool performLayout);

        void PerformLayout();
    }

    public interface RibbonControl : RibbonComponent
    {
        bool Visible { get; set; }
    }

    public interface RibbonControlId
    {
        RibbonControlIdType ControlIdType { get; set; }

        string OfficeId { get; set; }
    }

    public interface RibbonTab : RibbonComponent
    {
        RibbonControlId ControlId { get; }

        IList<RibbonGroup> Groups { get; }

        string Label { get; set; }
    }

    public interface RibbonGroup : RibbonControl
    {
        IList<RibbonControl> Items { get; }

        string Label { get; set; }
    }

    public interface RibbonButton : RibbonControl
    {
        Microsoft.Office.Core.RibbonControlSize ControlSize { get; set; }

        string Label { get; set; }

        string OfficeImageId { get; set; }

        bool ShowImage { get; set; }

        event RibbonControlEventHandler Click;
    }

    public abstract class RibbonBase : Component
    {
        private readonly RibbonFactory m_factory;
        private readonly List<RibbonTab> m_tabs = new List<RibbonTab>();

        protected RibbonBase(RibbonFactory factory)
        {
            m_factory = factory;
        }

        /// <summary>
        /// Nothing in this stub ever raises Load, unlike the VSTO ribbon, which raises it when
        /// Office loads the ribbon, so handlers that the designer code attaches here never run.
        /// </summary>
        public event RibbonUIEventHandler Load;

        public RibbonFactory Factory
        {
            get { return m_factory; }
        }

        public string Name { get; set; }

        public string RibbonType { get; set; }

        public IList<RibbonTab> Tabs
        {
            get { return m_tabs; }
        }

        public void SuspendLayout()
        {
        }

        public void ResumeLayout(bool performLayout)
        {
        }
    }

    public abstract class RibbonCollectionBase
    {
        private readonly RibbonFactory m_factory;
        private readonly List<RibbonBase> m_ribbons = new List<RibbonBase>();
        private readonly Dictionary<object, RibbonCollectionBase> m_contextCollections = new Dictionary<object, RibbonCollectionBase>();

        protected RibbonCollectionBase(RibbonFactory factory)
        {
            m_factory = factory;
        }

        protected T GetRibbon<T>() where T : RibbonBase
        {
            foreach (var ribbon in m_ribbons)
            {
                if (ribbon is T found)
                {
                    return found;
                }
            }
            var created = (T)Activator.CreateInstance(typeof(T), true);
            m_ribbons.Add(created);
            return created;
        }

        protected T GetRibbonContextCollection<T>(object context) where T : RibbonCollectionBase
        {
            RibbonCollectionBase collection;
            if (!m_contextCollections.TryGetValue(context, out collection))
            {
                collection = (T)Activator.CreateInstance(typeof(T), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new object[] { m_factory }, null);
                m_contextCollections.Add(context, collection);
            }
            return (T)collection;
        }
    }
}

namespace OfficeStandIn.Vsto
{
    using Microsoft.Office.Tools;
    using Microsoft.Office.Tools.Ribbon;

    internal sealed class StandInFactory : Microsoft.Office.Tools.Outlook.Factory
    {
        private readonly StandInRibbonFactory m_ribbonFactory = new StandInRibbonFactory();

        public CustomTaskPaneCollection CreateCustomTaskPaneCollection(IServiceProvider serviceProvider, IHostItemProvider hostItemProvider, string primaryCookie, string identifier, object containerComponent)
        {
            return new StandInCustomTaskPaneCollection();
        }

        public RibbonFactory GetRibbonFactory()
        {
            return m_ribbonFactory;
        }
    }

    internal sealed class StandInCustomTaskPaneCollection : CustomTaskPaneCollection
    {
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void Dispose()
        {
        }
    }

    internal sealed class StandInServiceProvider : IServiceProvider
    {
        private readonly StandInHostItemProvider m_hostItemProvider;
        private readonly StandInCachedDataProvider m_cachedDataProvider = new StandInCachedDataProvider();

        public StandInServiceProvider(object application)
        {
            m_hostItemProvider = new StandInHostItemProvider(application);
        }

        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(IHostItemProvider))
            {
                return m_hostItemProvider;
            }
            if (serviceType == typeof(ICachedDataProvider))
            {
                return m_cachedDataProvider;
            }
            return null;
        }
    }

    internal sealed class StandInHostItemProvider : IHostItemProvider
    {
        // Read by name through reflection by the add-in (DetermineOutlookVersion), as VSTO's own provider has it.
        private uint _officeVersion = 16;
        private readonly object m_application;

        public StandInHostItemProvider(object application)
        {
            m_application = application;
            if (application is OfficeStandIn.Outlook.StandInApplication standIn)
            {
                _officeVersion = standIn.MajorVersion;
            }
        }

        public object GetHostObject(Type primaryType, string primaryCookie)
        {
            if (primaryCookie == "Application" && primaryType.IsInstanceOfType(m_application))
            {
                return m_application;
            }
            throw new ArgumentException("No host item " + primaryCookie + " of type " + primaryType);
        }
    }

    internal sealed class StandInCachedDataProvider : ICachedDataProvider
    {
        public bool IsCacheInitialized
        {
            get { return false; }
        }

        public void FillCachedData(object hostItem)
        {
        }

        public bool IsCached(object obj, string memberName)
        {
            return false;
        }

        public bool NeedsFill(object obj, string memberName)
        {
            return false;
        }

        public void StartCaching(object obj, string memberName)
        {
        }

        public void StopCaching(object obj, string memberName)
        {
        }
    }

    internal sealed class StandInRibbonFactory : RibbonFactory
    {
        public RibbonTab CreateRibbonTab()
        {
            return new StandInRibbonTab();
        }

        public RibbonGroup CreateRibbonGroup()
        {
            return new StandInRibbonGroup();
        }

        public RibbonButton CreateRibbonButton()
        {
            return new StandInRibbonButton();
        }
    }

    internal abstract class StandInRibbonComponent : RibbonComponent
    {
        public string Name { get; set; }

        public bool Visible { get; set; } = true;

        public void SuspendLayout()
        {
        }

        public void ResumeLayout(bool performLayout)
        {
        }

        public void PerformLayout()
        {
        }

        public void Dispose()
        {
        }
    }

    internal sealed class StandInRibbonControlId : RibbonControlId
    {
        public RibbonControlIdType ControlIdType { get; set; }

        public string OfficeId { get; set; }
    }

    internal sealed class StandInRibbonTab : StandInRibbonComponent, RibbonTab
    {
        private readonly StandInRibbonControlId m_controlId = new StandInRibbonControlId();
        private readonly List<RibbonGroup> m_groups = new List<RibbonGroup>();

        public RibbonControlId ControlId
        {
            get { return m_controlId; }
        }

        public IList<RibbonGroup> Groups
        {
            get { return m_groups; }
        }

        public string Label { get; set; }
    }

    internal sealed class StandInRibbonGroup : StandInRibbonComponent, RibbonGroup
    {
        private readonly List<RibbonControl> m_items = new List<RibbonControl>();

        public IList<RibbonControl> Items
        {
            get { return m_items; }
        }

        public string Label { get; set; }
    }

    internal sealed class StandInRibbonButton : StandInRibbonComponent, RibbonButton
    {
        public Microsoft.Office.Core.RibbonControlSize ControlSize { get; set; }

        public string Label { get; set; }

        public string OfficeImageId { get; set; }

        public bool ShowImage { get; set; }

        /// <summary>
        /// Click is declared, but nothing in this stub ever raises it, whereas a VSTO ribbon button
        /// raises Click each time the user clicks it, so no click handler attached to this button
        /// ever runs.
        /// </summary>
        public event RibbonControlEventHandler Click;
    }
}
