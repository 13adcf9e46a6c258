// Stands in for Microsoft Excel's command bars (Microsoft.Office.Core): the menu bar and toolbars
// that the add-in adds its popup and buttons to. The stand-in's window draws them and a click on
// a button raises its Click event.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Office.Core
{
    public enum MsoControlType
    {
        msoControlButton = 1,
        msoControlPopup = 10
    }

    public enum MsoButtonStyle
    {
        msoButtonIcon = 1,
        msoButtonIconAndCaption = 3
    }

    public enum MsoBarPosition
    {
        msoBarTop = 1
    }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    /// <summary>
    /// The application's command bars; "Worksheet Menu Bar" is the main menu bar.
    /// </summary>
    public class CommandBars : IEnumerable
    {
        /// <summary>Counts changes to any bar or control, so the window knows to redraw them.</summary>
        internal static int Changes;
        internal static void Touch()
        {
            Interlocked.Increment(ref Changes);
        }

        private readonly List<CommandBar> bars = new List<CommandBar>();

        /// <summary>By name; a bar that doesn't exist throws, as in Office.</summary>
        public CommandBar this[object Index]
        {
            get
            {
                lock (bars)
                {
                    CommandBar bar = bars.Find(b => String.Equals(b.Name, Index as string, StringComparison.OrdinalIgnoreCase));
                    if (bar == null)
                        throw new ArgumentException("Invalid command bar: " + Index);
                    return bar;
                }
            }
        }

        /// <summary>Adds a toolbar (or, with MenuBar true, a menu bar); Position and Temporary are not used.</summary>
        public CommandBar Add(object Name, object Position = null, object MenuBar = null, object Temporary = null)
        {
            CommandBar bar = new CommandBar((string)Name, MenuBar is bool && (bool)MenuBar);
            lock (bars)
            {
                if (bars.Exists(b => String.Equals(b.Name, bar.Name, StringComparison.OrdinalIgnoreCase)))
                    throw new ArgumentException("A command bar named " + bar.Name + " already exists");
                bars.Add(bar);
            }
            Touch();
            return bar;
        }

        public IEnumerator GetEnumerator()
        {
            lock (bars) return bars.ToArray().GetEnumerator();
        }
    }

    public class CommandBar
    {
        private bool visible = true, enabled = true;

        internal CommandBar(string name, bool menuBar)
        {
            Name = name;
            IsMenuBar = menuBar;
            Controls = new CommandBarControls();
        }

        internal readonly bool IsMenuBar;

        public string Name { get; private set; }

        public CommandBarControls Controls { get; private set; }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; CommandBars.Touch(); }
        }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; CommandBars.Touch(); }
        }

        /// <summary>
        /// The first control matching the given type, Id (unused here), Tag and visibility, searching
        /// popups too when Recursive is true; null when none matches.
        /// </summary>
        public CommandBarControl FindControl(object Type = null, object Id = null, object Tag = null, object Visible = null, object Recursive = null)
        {
            return Controls.Find(Type is MsoControlType ? (MsoControlType?)Type : null, Tag as string,
                Visible is bool && (bool)Visible, Recursive is bool && (bool)Recursive);
        }
    }

    public class CommandBarControls : IEnumerable
    {
        private readonly List<CommandBarControl> controls = new List<CommandBarControl>();
        /// <summary>Adds a button or a popup at the end; the other arguments are not used.</summary>
        public CommandBarControl Add(object Type = null, object Id = null, object Parameter = null, object Before = null, object Temporary = null)
        {
            CommandBarControl control = Type is MsoControlType && (MsoControlType)Type == MsoControlType.msoControlPopup
                ? (CommandBarControl)new CommandBarPopup() : new CommandBarButton();
            lock (controls)
                controls.Add(control);
            CommandBars.Touch();
            return control;
        }

        internal CommandBarControl Find(MsoControlType? type, string tag, bool visibleOnly, bool recursive)
        {
            foreach (CommandBarControl control in this)
            {
                if ((type == null || control.Type == type) && (tag == null || control.Tag == tag) && (!visibleOnly || control.Visible))
                    return control;
                CommandBarPopup popup = control as CommandBarPopup;
                CommandBarControl found = recursive && popup != null ? popup.Controls.Find(type, tag, visibleOnly, true) : null;
                if (found != null)
                    return found;
            }
            return null;
        }

        public IEnumerator GetEnumerator()
        {
            lock (controls) return controls.ToArray().GetEnumerator();
        }
    }

    public class CommandBarControl
    {
        private string caption = "", tag = "", tooltip = "";
        private bool visible = true, enabled = true, beginGroup;

        internal CommandBarControl(MsoControlType type)
        {
            Type = type;
        }

        public MsoControlType Type { get; private set; }

        public string Caption
        {
            get { return caption; }
            set { caption = value ?? ""; CommandBars.Touch(); }
        }

        public string Tag
        {
            get { return tag; }
            set { tag = value ?? ""; CommandBars.Touch(); }
        }

        public string TooltipText
        {
            get { return tooltip; }
            set { tooltip = value ?? ""; CommandBars.Touch(); }
        }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; CommandBars.Touch(); }
        }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; CommandBars.Touch(); }
        }

        public bool BeginGroup
        {
            get { return beginGroup; }
            set { beginGroup = value; CommandBars.Touch(); }
        }
    }

    public class CommandBarButton : CommandBarControl
    {
        private MsoButtonStyle style;

        internal CommandBarButton() : base(MsoControlType.msoControlButton)
        {
        }

        public MsoButtonStyle Style
        {
            get { return style; }
            set { style = value; CommandBars.Touch(); }
        }

        /// <summary>Kept for the add-in; the window shows captions, as pictures can't be drawn here.</summary>
        public stdole.IPictureDisp Picture { get; set; }

        public stdole.IPictureDisp Mask { get; set; }

        public event _CommandBarButtonEvents_ClickEventHandler Click;

        /// <summary>Does what a click does: raises Click.</summary>
        public void Execute()
        {
            _CommandBarButtonEvents_ClickEventHandler handler = Click;
            bool cancel = false;
            if (handler != null)
                handler(this, ref cancel);
        }
    }

    public class CommandBarPopup : CommandBarControl
    {
        internal CommandBarPopup() : base(MsoControlType.msoControlPopup)
        {
            Controls = new CommandBarControls();
        }

        public CommandBarControls Controls { get; private set; }
    }
}
