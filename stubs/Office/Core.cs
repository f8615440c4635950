// Stand-in for Office core (Microsoft.Office.Core: ribbon callbacks, command bars) and stdole.IPictureDisp: interfaces, plus plain working command-bar collections.
using System;
using System.Collections;
using System.Collections.Generic;

namespace stdole
{
    /// <summary>
    /// Declares no members here, unlike stdole's IPictureDisp, which exposes the picture's handle,
    /// palette, type, width and height and a Render method.
    /// </summary>
    public interface IPictureDisp
    {
    }
}

namespace Microsoft.Office.Core
{
    public enum MsoBarPosition
    {
        msoBarLeft = 0,
        msoBarTop = 1,
        msoBarRight = 2,
        msoBarBottom = 3,
        msoBarFloating = 4,
        msoBarPopup = 5,
        msoBarMenuBar = 6
    }

    /// <summary>
    /// Only three control types are declared here, with the same values Office gives them; Office
    /// also defines edit boxes, combo boxes, drop-downs and many other kinds.
    /// </summary>
    public enum MsoControlType
    {
        msoControlCustom = 0,
        msoControlButton = 1,
        msoControlPopup = 10
    }

    /// <summary>
    /// Only the first four button styles are declared here; Office also defines wrapped-caption and
    /// other styles.
    /// </summary>
    public enum MsoButtonStyle
    {
        msoButtonAutomatic = 0,
        msoButtonIcon = 1,
        msoButtonCaption = 2,
        msoButtonIconAndCaption = 3
    }

    public enum RibbonControlSize
    {
        RibbonControlSizeRegular = 0,
        RibbonControlSizeLarge = 1
    }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public interface IRibbonControl
    {
        string Id { get; }

        object Context { get; }
    }

    public interface IRibbonUI
    {
        void Invalidate();
    }

    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface CommandBars : IEnumerable
    {
        CommandBar this[object Index] { get; }

        CommandBar Add(object Name = null, object Position = null, object MenuBar = null, object Temporary = null);

        CommandBarControl FindControl(object Type = null, object Id = null, object Tag = null, object Visible = null);
    }

    public interface CommandBar
    {
        bool Visible { get; set; }

        CommandBarControls Controls { get; }
    }

    public interface CommandBarControls : IEnumerable
    {
        int Count { get; }

        CommandBarControl this[object Index] { get; }

        CommandBarControl Add(object Type = null, object Id = null, object Parameter = null, object Before = null, object Temporary = null);
    }

    public interface CommandBarControl
    {
        string Caption { get; set; }

        string Tag { get; set; }

        bool Enabled { get; set; }

        bool Visible { get; set; }

        bool BeginGroup { get; set; }
    }

    public interface CommandBarButton : CommandBarControl
    {
        int FaceId { get; set; }

        MsoButtonStyle Style { get; set; }

        stdole.IPictureDisp Picture { get; set; }

        stdole.IPictureDisp Mask { get; set; }

        event _CommandBarButtonEvents_ClickEventHandler Click;

        void Execute();
    }

    public interface CommandBarPopup : CommandBarControl
    {
        CommandBarControls Controls { get; }
    }
}

namespace OfficeStandIn.Office
{
    using Microsoft.Office.Core;

    internal sealed class StandInCommandBars : CommandBars
    {
        private readonly List<StandInCommandBar> m_bars = new List<StandInCommandBar>();

        public StandInCommandBars()
        {
            // The explorer's built-in bars and the Send/Receive controls the add-in looks up by id.
            var standard = new StandInCommandBar("Standard");
            standard.Controls.Add(MsoControlType.msoControlButton, 354);
            standard.Controls.Add(MsoControlType.msoControlButton, 355);
            standard.Controls.Add(MsoControlType.msoControlButton, 356);
            m_bars.Add(standard);
            m_bars.Add(new StandInCommandBar("Menu Bar"));
            m_bars.Add(new StandInCommandBar("Context Menu"));
        }

        public int Count
        {
            get { return m_bars.Count; }
        }

        public CommandBar this[object Index]
        {
            get
            {
                if (Index is string name)
                {
                    foreach (var bar in m_bars)
                    {
                        if (string.Equals(bar.Name, name, StringComparison.OrdinalIgnoreCase))
                        {
                            return bar;
                        }
                    }
                    throw new ArgumentException("No command bar named " + name);
                }
                return m_bars[Convert.ToInt32(Index) - 1];
            }
        }

        /// <summary>
        /// Position, MenuBar and Temporary are ignored here, so every new bar is a plain visible
        /// bar. Office places the new bar by Position and drops a Temporary bar when the
        /// application closes.
        /// </summary>
        public CommandBar Add(object Name = null, object Position = null, object MenuBar = null, object Temporary = null)
        {
            var bar = new StandInCommandBar(Name as string ?? "Custom " + (m_bars.Count + 1));
            m_bars.Add(bar);
            return bar;
        }

        /// <summary>
        /// Visible is ignored here, and a control matches only when an Id or a Tag is given. A
        /// search by Type alone therefore finds nothing, while Office returns the first control of
        /// that type and, with Visible true, only visible controls.
        /// </summary>
        public CommandBarControl FindControl(object Type = null, object Id = null, object Tag = null, object Visible = null)
        {
            foreach (var bar in m_bars)
            {
                var found = bar.ControlList.Find(Type, Id, Tag);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public IEnumerator GetEnumerator()
        {
            return m_bars.GetEnumerator();
        }
    }

    internal sealed class StandInCommandBar : CommandBar
    {
        private readonly string m_name;
        private readonly StandInCommandBarControls m_controls = new StandInCommandBarControls();

        public StandInCommandBar(string name)
        {
            m_name = name;
            Visible = true;
        }

        public string Name
        {
            get { return m_name; }
        }

        public bool Visible { get; set; }

        public CommandBarControls Controls
        {
            get { return m_controls; }
        }

        internal StandInCommandBarControls ControlList
        {
            get { return m_controls; }
        }
    }

    internal sealed class StandInCommandBarControls : CommandBarControls
    {
        private readonly List<StandInCommandBarControl> m_controls = new List<StandInCommandBarControl>();

        public int Count
        {
            get { return m_controls.Count; }
        }

        public CommandBarControl this[object Index]
        {
            get
            {
                if (Index is string caption)
                {
                    foreach (var control in m_controls)
                    {
                        if (string.Equals(control.Caption, caption, StringComparison.OrdinalIgnoreCase) || string.Equals(control.Tag, caption, StringComparison.OrdinalIgnoreCase))
                        {
                            return control;
                        }
                    }
                    throw new ArgumentException("No control named " + caption);
                }
                return m_controls[Convert.ToInt32(Index) - 1];
            }
        }

        /// <summary>
        /// Parameter and Temporary are ignored here, and every type but popup is built as a button.
        /// Office uses Parameter and Temporary, and it creates edit, combo and other control kinds
        /// for their types.
        /// </summary>
        public CommandBarControl Add(object Type = null, object Id = null, object Parameter = null, object Before = null, object Temporary = null)
        {
            var type = Type is MsoControlType t ? t : MsoControlType.msoControlButton;
            var id = Id is int i ? i : 1;
            StandInCommandBarControl control;
            if (type == MsoControlType.msoControlPopup)
            {
                control = new StandInCommandBarPopup(id);
            }
            else
            {
                control = new StandInCommandBarButton(type, id);
            }
            if (Before is int before && before >= 1 && before <= m_controls.Count)
            {
                m_controls.Insert(before - 1, control);
            }
            else
            {
                m_controls.Add(control);
            }
            return control;
        }

        internal CommandBarControl Find(object type, object id, object tag)
        {
            foreach (var control in m_controls)
            {
                var matches = true;
                if (type is MsoControlType t && control.Type != t)
                {
                    matches = false;
                }
                if (id is int i && control.Id != i)
                {
                    matches = false;
                }
                if (tag is string s && control.Tag != s)
                {
                    matches = false;
                }
                if (matches && (id is int || tag is string))
                {
                    return control;
                }
                if (control is StandInCommandBarPopup popup)
                {
                    var inner = popup.ControlList.Find(type, id, tag);
                    if (inner != null)
                    {
                        return inner;
                    }
                }
            }
            return null;
        }

        public IEnumerator GetEnumerator()
        {
            return m_controls.GetEnumerator();
        }
    }

    internal class StandInCommandBarControl : CommandBarControl
    {
        private readonly int m_id;
        private readonly MsoControlType m_type;

        public StandInCommandBarControl(MsoControlType type, int id)
        {
            m_type = type;
            m_id = id;
            Enabled = true;
            Visible = true;
        }

        public int Id
        {
            get { return m_id; }
        }

        public string Caption { get; set; }

        public string Tag { get; set; }

        public bool Enabled { get; set; }

        public bool Visible { get; set; }

        public bool BeginGroup { get; set; }

        public MsoControlType Type
        {
            get { return m_type; }
        }
    }

    internal sealed class StandInCommandBarButton : StandInCommandBarControl, CommandBarButton
    {
        public StandInCommandBarButton(MsoControlType type, int id)
            : base(type, id)
        {
        }

        public int FaceId { get; set; }

        public MsoButtonStyle Style { get; set; }

        public stdole.IPictureDisp Picture { get; set; }

        public stdole.IPictureDisp Mask { get; set; }

        public event _CommandBarButtonEvents_ClickEventHandler Click;

        /// <summary>
        /// Only the Click handlers run here, and the CancelDefault they set is discarded. In
        /// Office, executing a built-in control, such as those the StandInCommandBars constructor
        /// adds by id, also performs the control's own command.
        /// </summary>
        public void Execute()
        {
            var cancel = false;
            Click?.Invoke(this, ref cancel);
        }
    }

    internal sealed class StandInCommandBarPopup : StandInCommandBarControl, CommandBarPopup
    {
        private readonly StandInCommandBarControls m_controls = new StandInCommandBarControls();

        public StandInCommandBarPopup(int id)
            : base(MsoControlType.msoControlPopup, id)
        {
        }

        public CommandBarControls Controls
        {
            get { return m_controls; }
        }

        internal StandInCommandBarControls ControlList
        {
            get { return m_controls; }
        }
    }

    internal sealed class StandInRibbonControl : IRibbonControl
    {
        private readonly string m_id;
        private readonly object m_context;

        public StandInRibbonControl(string id, object context)
        {
            m_id = id;
            m_context = context;
        }

        public string Id
        {
            get { return m_id; }
        }

        public object Context
        {
            get { return m_context; }
        }
    }

    internal sealed class StandInRibbonUI : IRibbonUI
    {
        private readonly Action m_onInvalidate;

        public StandInRibbonUI(Action onInvalidate)
        {
            m_onInvalidate = onInvalidate;
        }

        public void Invalidate()
        {
            m_onInvalidate?.Invoke();
        }
    }
}
