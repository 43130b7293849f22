// Stands in for NetOffice.OfficeApi (ribbon, custom task panes, command bars, COM add-ins, document properties) and its Enums/Tools namespaces.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NetOffice.OfficeApi.Enums;

namespace NetOffice.OfficeApi.Enums
{
    public enum MsoButtonStyle { msoButtonIconAndCaption = 3 }
    public enum MsoCTPDockPosition { msoCTPDockPositionLeft = 0, msoCTPDockPositionRight = 2 }
    public enum MsoCTPDockPositionRestrict { msoCTPDockPositionRestrictNone = 0 }
    public enum MsoControlType { msoControlButton = 1 }
    public enum MsoDocProperties { msoPropertyTypeNumber = 1, msoPropertyTypeBoolean = 2, msoPropertyTypeDate = 3, msoPropertyTypeString = 4, msoPropertyTypeFloat = 5 }
}

namespace NetOffice.OfficeApi.Behind
{
    /// <summary>Marker so that the namespace exists; nothing from it is used.</summary>
    public static class BehindInfo { }
}

namespace OfficeApi
{
    /// <summary>Marker so that `using OfficeApi;` resolves; nothing from it is used.</summary>
    public static class OfficeApiInfo { }
}

namespace NetOffice.OfficeApi
{
    // ------------------------------------------------------------------ ribbon

    /// <summary>The ribbon control a callback is about.</summary>
    public interface IRibbonControl
    {
        string Id { get; }
        object Context { get; }
        string Tag { get; }
    }

    /// <summary>A ribbon control the host hands to a callback (Id and Tag from the ribbon XML, Context = the active window).</summary>
    public class RibbonControl : IRibbonControl
    {
        public RibbonControl(string id, string tag = null, object context = null) { Id = id; Tag = tag ?? ""; Context = context; }
        public string Id { get; }
        public object Context { get; }
        public string Tag { get; }
    }

    /// <summary>The ribbon's refresh interface; the host reads what was asked.</summary>
    public class IRibbonUI
    {
        public List<string> InvalidatedControls { get; } = new List<string>();

        /// <summary>
        /// Unlike Office, where Invalidate makes the ribbon call every control's callbacks again,
        /// this stub does nothing and adds nothing to InvalidatedControls.
        /// </summary>
        public void Invalidate() { }
        public void InvalidateControl(string controlId) { InvalidatedControls.Add(controlId); }
        /// <summary>
        /// Empty here, while Office switches the ribbon to the named tab.
        /// </summary>
        public void ActivateTab(string controlId) { }
    }

    // ------------------------------------------------------------------ task panes

    public delegate void CustomTaskPane_VisibleStateChangeEventHandler(_CustomTaskPane customTaskPaneInst);

    /// <summary>A custom task pane: it holds the control it was created with.</summary>
    public class _CustomTaskPane : COMObject
    {
        private bool _visible;
        internal _CustomTaskPane(string title, object window, object contentControl)
        {
            Title = title; Window = window; ContentControl = contentControl;
        }

        public string Title { get; }
        public object Window { get; }
        public object ContentControl { get; }
        public MsoCTPDockPosition DockPosition { get; set; } = MsoCTPDockPosition.msoCTPDockPositionRight;
        public int Width { get; set; } = 300;
        public int Height { get; set; } = 600;

        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (_visible == value) return;
                _visible = value;
                var c = ContentControl as System.Windows.Forms.Control;
                if (c != null) { try { c.Visible = value; } catch { } }
                RaiseVisibleStateChange();
            }
        }

        internal virtual void RaiseVisibleStateChange() { }

        public void Delete()
        {
            _visible = false;
            CustomTaskPaneRegistry.All.Remove(this as CustomTaskPane);
            var c = ContentControl as IDisposable;
            try { c?.Dispose(); } catch { }
        }
    }

    public class CustomTaskPane : _CustomTaskPane
    {
        internal CustomTaskPane(string title, object window, object contentControl) : base(title, window, contentControl) { }

        public event CustomTaskPane_VisibleStateChangeEventHandler VisibleStateChangeEvent;

        internal override void RaiseVisibleStateChange() { Ev.Each(VisibleStateChangeEvent, h => h(this)); }
    }

    /// <summary>Every pane created so far, for the host to look at.</summary>
    public static class CustomTaskPaneRegistry
    {
        public static readonly List<CustomTaskPane> All = new List<CustomTaskPane>();
    }

    /// <summary>Creates task panes: the control is made from its type name, looked up in the loaded assemblies.</summary>
    public class ICTPFactory : COMObject
    {
        public _CustomTaskPane CreateCTP(string cTPAxID, string cTPTitle) { return CreateCTP(cTPAxID, cTPTitle, null); }

        public _CustomTaskPane CreateCTP(string cTPAxID, string cTPTitle, object cTPParentWindow)
        {
            var type = FindType(cTPAxID);
            if (type == null) throw new System.Runtime.InteropServices.COMException("Cannot create ActiveX component " + cTPAxID);
            var control = Activator.CreateInstance(type);
            var pane = new CustomTaskPane(cTPTitle, cTPParentWindow ?? DefaultWindow?.Invoke(), control);
            CustomTaskPaneRegistry.All.Add(pane);
            return pane;
        }

        /// <summary>The window a pane goes to when none is given (set by the add-in host).</summary>
        internal Func<object> DefaultWindow;

        internal static Type FindType(string name)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = null;
                try { t = asm.GetType(name, false); } catch { }
                if (t != null) return t;
            }
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); } catch { continue; }
                foreach (var t in types)
                {
                    var prog = t.GetCustomAttributes(typeof(System.Runtime.InteropServices.ProgIdAttribute), false).OfType<System.Runtime.InteropServices.ProgIdAttribute>().FirstOrDefault();
                    if (prog != null && prog.Value == name) return t;
                }
            }
            return null;
        }
    }

    // ------------------------------------------------------------------ command bars (legacy)

    public class CommandBarControl : COMObject
    {
        internal CommandBarControls Owner;
        public string Caption { get; set; }
        public bool Enabled { get; set; } = true;
        public string Tag { get; set; }
        public void Delete() { Owner?.Items.Remove(this); }
    }

    public class CommandBarButton : CommandBarControl
    {
        public int FaceId { get; set; }
        public MsoButtonStyle Style { get; set; }
    }

    public class CommandBarControls : COMObject, IEnumerable<CommandBarControl>
    {
        internal readonly List<CommandBarControl> Items = new List<CommandBarControl>();

        /// <summary>
        /// Here type, id, parameter and temporary are ignored and a CommandBarButton is always
        /// made; Office creates a control of the type that is asked for.
        /// </summary>
        public CommandBarControl Add(object type = null, object id = null, object parameter = null, object before = null, object temporary = null)
        {
            var c = new CommandBarButton { Owner = this };
            int b;
            if (before != null && !(before is System.Reflection.Missing) && int.TryParse(before.ToString(), out b) && b >= 1 && b <= Items.Count) Items.Insert(b - 1, c);
            else Items.Add(c);
            return c;
        }

        public IEnumerator<CommandBarControl> GetEnumerator() { return Items.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class CommandBar : COMObject
    {
        internal CommandBar(string name) { Name = name; }
        public string Name { get; }
        public CommandBarControls Controls { get; } = new CommandBarControls();

        public CommandBarControl FindControl(object type = null, object id = null, object tag = null, object visible = null, object recursive = null)
        {
            var t = tag as string;
            // Only the tag is matched here. Type, id, visible and recursive are ignored, and with
            // no tag string the first control (or null) comes back, whereas Office also filters by
            // type and id.
            return Controls.Items.FirstOrDefault(c => t == null || c.Tag == t);
        }

        /// <summary>
        /// Empty here, so the bar stays in CommandBars and is handed out again; in Office this
        /// removes a custom bar.
        /// </summary>
        public void Delete() { }
    }

    public class CommandBars : COMObject
    {
        private readonly Dictionary<string, CommandBar> _bars = new Dictionary<string, CommandBar>(StringComparer.OrdinalIgnoreCase);

        public CommandBar this[object index]
        {
            get
            {
                var name = Convert.ToString(index);
                CommandBar b;
                // An unknown name makes and keeps a new empty bar here, where Office raises an
                // error for a bar that does not exist.
                if (!_bars.TryGetValue(name, out b)) _bars[name] = b = new CommandBar(name);
                return b;
            }
        }

        /// <summary>Built-in commands that are disabled (the host may add e.g. "Paste" when its clipboard is empty).</summary>
        public HashSet<string> DisabledMso { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reads only DisabledMso, not the state of the document or selection as Office does.
        /// </summary>
        public bool GetEnabledMso(string idMso) { return !DisabledMso.Contains(idMso); }

        /// <summary>Runs a built-in command; the host hooks the ones it plays.</summary>
        public void ExecuteMso(string idMso)
        {
            // Nothing runs here beyond raising MsoExecuted, unlike Office, which performs the
            // built-in command.
            MsoExecuted?.Invoke(idMso);
        }

        public event Action<string> MsoExecuted;
    }

    // ------------------------------------------------------------------ COM add-ins

    public class COMAddIn : COMObject
    {
        public COMAddIn(string progId, string description, object obj) { ProgId = progId; Description = description; Object = obj; }
        public string ProgId { get; }
        public string Description { get; set; }
        public bool Connect { get; set; } = true;
        public object Object { get; set; }
    }

    public class COMAddIns : COMObject, IEnumerable<COMAddIn>
    {
        internal readonly List<COMAddIn> Items = new List<COMAddIn>();
        /// <summary>Registers an add-in (called when a COMAddin connects).</summary>
        public COMAddIn Register(string progId, string description, object obj)
        {
            var a = Items.FirstOrDefault(x => x.ProgId == progId);
            if (a == null) { a = new COMAddIn(progId, description, obj); Items.Add(a); }
            else a.Object = obj;
            return a;
        }
        public IEnumerator<COMAddIn> GetEnumerator() { return Items.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    // ------------------------------------------------------------------ document properties

    public class DocumentProperty : COMObject
    {
        private readonly DocumentProperties _owner;
        internal DocumentProperty(DocumentProperties owner, string name) { _owner = owner; Name = name; }
        public string Name { get; }
        public object Value
        {
            get { return _owner.Store.Get(Name); }
            set { _owner.Store.Set(Name, value); }
        }
        public void Delete() { _owner.Store.Delete(Name); }
        public override object UnderlyingObject { get { return _owner.Store.Key + "|" + Name; } }
    }

    /// <summary>What a property collection reads and writes (built-in: core/extended properties; custom: custom.xml).</summary>
    internal interface IPropertyStore
    {
        object Key { get; }
        IEnumerable<string> Names { get; }
        object Get(string name);
        void Set(string name, object value);
        MsoDocProperties TypeOf(string name);
        void Add(string name, MsoDocProperties type, object value);
        void Delete(string name);
    }

    public class DocumentProperties : COMObject, IEnumerable<DocumentProperty>
    {
        internal readonly IPropertyStore Store;
        internal DocumentProperties(IPropertyStore store) { Store = store; }

        public DocumentProperty Add(string name, bool linkToContent, object type = null, object value = null, object linkSource = null)
        {
            // Here linkToContent and linkSource are ignored, so a property is never linked to
            // document content as Office allows.
            var t = type is MsoDocProperties ? (MsoDocProperties)type : type != null && !(type is Missing) ? (MsoDocProperties)Convert.ToInt32(type) : MsoDocProperties.msoPropertyTypeString;
            Store.Add(name, t, value);
            return new DocumentProperty(this, name);
        }

        public override object UnderlyingObject { get { return Store.Key; } }
        public IEnumerator<DocumentProperty> GetEnumerator() { return Store.Names.ToList().Select(n => new DocumentProperty(this, n)).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

namespace NetOffice.OfficeApi.Tools
{
    using NetOffice.OfficeApi;

    /// <summary>Describes one task pane an add-in declares.</summary>
    public class TaskPaneInfo
    {
        internal TaskPaneInfo(Type type, string title) { Type = type; Title = title; }
        public Type Type { get; }
        public string Title { get; set; }
        public bool Visible { get; set; }
        public MsoCTPDockPosition DockPosition { get; set; } = MsoCTPDockPosition.msoCTPDockPositionRight;
        public MsoCTPDockPositionRestrict DockPositionRestrict { get; set; }
        public object[] Arguments { get; set; }
        public bool IsLoaded { get; set; }
        public CustomTaskPane Pane { get; set; }

        /// <summary>Hooks the pane's events to the info (nothing to hook here but the visible flag).</summary>
        public void AssignEvents()
        {
            if (Pane == null) return;
            Pane.VisibleStateChangeEvent -= OnVisible;
            Pane.VisibleStateChangeEvent += OnVisible;
        }

        private void OnVisible(_CustomTaskPane p) { Visible = p.Visible; }
    }

    public class CustomTaskPaneCollection : List<TaskPaneInfo>
    {
        public TaskPaneInfo Add(Type taskPaneType, string title)
        {
            var info = new TaskPaneInfo(taskPaneType, title);
            base.Add(info);
            return info;
        }
    }
}
